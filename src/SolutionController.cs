/*
 * Serves a solution index page and a detail page; both parameterless actions render their
 * convention-named views without a model.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Web;

namespace IxdeTec.UI.Controllers
{
    public class SolutionController : Controller
    {
        // GET: Solution
        public IActionResult Index()
        {
            return View();
        }

        public IActionResult Detail()
        {
            return View();
        }
    }
}
