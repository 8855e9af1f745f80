/*
 * MVC controller that only renders the default views for the project index and add-project pages.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace MVCMongo.Controllers
{
    public class ProjectController : Controller
    {
        // GET: /Project/

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult AddProject()
        {
            return View();
        }
    }
}
