/*
 * Lists companies and adds new ones to the Company collection. The add form's dropdown is filled
 * from the same collection, with a None entry valued 0 placed first. A new company gets the
 * largest stored CompanyId plus one.
 */
using DataMongo;
using DataMongo.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MVCMongo.Controllers
{
    public class CompanyController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Company()
        {
            var repo = new RepositoryBaseMongo("Company");
            var company = repo.GetAll<Company>();

            return View(company);
        }

        public ActionResult CompanyAdd()
        {
            var repo = new RepositoryBaseMongo("Company");
            Company com = new Company();
            var productServiceCategories = repo.GetAll<Company>();
            // Existing companies supply the choices, with CompanyId as each item's value and
            // CompanyName as its text.
            com.ProductServiceCategoryList = new SelectList(productServiceCategories, "CompanyId", "CompanyName").ToList();
            com.ProductServiceCategoryList.Insert(0, new SelectListItem { Text = "None", Value = "0" });
            return View(com);
        }

        [HttpPost]
        public ActionResult CompanyAdd(Company company)
        {
            if (ModelState.IsValid)
            {
                var repo = new RepositoryBaseMongo("Company");
                int companyId = 0;
                var comList = repo.GetAll<Company>().ToList();
                if (comList.Any())
                    companyId = comList.Max(x => x.CompanyId);
                companyId++;
                company.CompanyId = companyId;
                repo.InsertOrUpdate(company);
                return RedirectToAction("Company");
            }
            else
                return CompanyAdd();
        }
    }
}
