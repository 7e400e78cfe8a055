/*
 * Serves three static policy pages: privacy policy, terms of use and cookie policy. Each action
 * returns its convention-named view with no model or data.
 */
using Microsoft.AspNetCore.Mvc;
using System.Web;

namespace IxdeTec.UI.Controllers
{
    public class PolicyController : Controller
    {
        // GET: PrivacyPolicy
        public IActionResult PrivacyPolicy()
        {
            return View();
        }

        // GET: TermsOfUse
        public IActionResult TermsOfUse()
        {
            return View();
        }

        public IActionResult CookiePolicy()
        {
            return View();
        }
    }
}
