using System.Web.Mvc;
using System.Web.Security;
using DataMongo;
using DataMongo.Entities;
using MVCMongo.Models;
using WebMatrix.WebData;

namespace MVCMongo.Controllers
{
    public class AccountController : Controller
    {
        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        public ActionResult Login(LoginModel model, string returnUrl)
        {
            if (ModelState.IsValid && WebSecurity.Login(model.UserName, model.Password))
            {
                if (Url.IsLocalUrl(returnUrl))
                    return Redirect(returnUrl);
                return RedirectToAction("Index", "Home");
            }

            ModelState.AddModelError("", "The email or password provided is incorrect.");
            ViewBag.ReturnUrl = returnUrl;
            return View(model);
        }

        public ActionResult LogOff()
        {
            WebSecurity.Logout();
            return RedirectToAction("Index", "Home");
        }

        public ActionResult Register()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Register(RegisterModel model)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    WebSecurity.CreateUserAndAccount(model.UserName, model.Password);
                    RepositoryBaseMongo repo = new RepositoryBaseMongo("Users");
                    repo.InsertOrUpdate(new Users
                    {
                        UserId = WebSecurity.GetUserId(model.UserName),
                        UserName = model.UserName,
                        FirstName = model.FirstName,
                        LastName = model.LastName
                    });
                    WebSecurity.Login(model.UserName, model.Password);
                    return RedirectToAction("Index", "Home");
                }
                catch (MembershipCreateUserException)
                {
                    ModelState.AddModelError("", "This email is already registered.");
                }
            }

            return View(model);
        }
    }
}
