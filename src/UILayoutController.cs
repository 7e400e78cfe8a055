/*
 * Renders one parameterless Index view, passing no model or data.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Web;

namespace IxdeTec.UI.Controllers
{
    public class UILayoutController : Controller
    {
        // GET: UILayout
        public IActionResult Index()
        {
            return View();
        }
    }
}
