/*
 * Serves a people-search page: a plain view, a partial search form, a POST that filters users by
 * age range, gender and optionally country and city, and a partial listing every user. The POST
 * splits the age range, queries the Users collection, joins it with UserDetails on UserId when a
 * location is given, and renders matches into the same list partial that SearchResult uses.
 */
using DataMongo;
using DataMongo.Entities;
using MVCMongo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MVCMongo.Controllers
{
    public class PeopleSearchController : Controller
    {
        public ActionResult Search()
        {
            return View();
        }

        public ActionResult SearchParameters()
        {
            SearchParameter modelParameter = new SearchParameter();
            return PartialView("_PartialSearchParameter", modelParameter);
        }

        [HttpPost]
        public ActionResult SearchParameters(SearchParameter modelParameter)
        {
            // AgeFrom arrives as one "from-to" string, e.g. "20-30" leaves AgeFrom "20" and AgeTo
            // "30" for the Convert.ToInt32 calls below; parts after a second hyphen are ignored,
            // and a value with no hyphen makes ageSplit[1] throw IndexOutOfRangeException.
            string[] ageSplit = modelParameter.AgeFrom.Split('-');
            modelParameter.AgeFrom = ageSplit[0];
            modelParameter.AgeTo = ageSplit[1];

            RepositoryBaseMongo userContext = new RepositoryBaseMongo("Users");
            RepositoryBaseMongo userDetailsContext = new RepositoryBaseMongo("UserDetails");
            List<Users> users = new List<Users>();

            // A null CountryName or CityName means that filter is skipped; an empty string is not
            // null, so it is still compared.
            if (modelParameter.CountryName != null && modelParameter.CityName != null)
            {
                // Age is whole years since BirthDay, counted by the calendar, so a 25-year-old
                // passes AgeTo 25 all through that year.
                var query =
                    from f in userContext.GetAll<Users>()
                    where (UtilityService.GetAge(f.BirthDay) >= Convert.ToInt32(modelParameter.AgeFrom) &&
                           UtilityService.GetAge(f.BirthDay) <= Convert.ToInt32(modelParameter.AgeTo) &&
                            f.Gender == modelParameter.Gender)

                    join userdetailss in userDetailsContext.GetAll<UserDetails>()
                    on f.UserId equals userdetailss.UserId
                    where userdetailss.Country.ToLower() == modelParameter.CountryName.ToLower() &&
                            userdetailss.City.ToLower() == modelParameter.CityName.ToLower()
                    select f;

                // Results are materialised here, so the partial view receives a finished list
                // rather than a deferred query.
                users = query.ToList();
            }
            else if (modelParameter.CountryName == null && modelParameter.CityName != null)
            {
                var query =
                    from f in userContext.GetAll<Users>()
                    where (UtilityService.GetAge(f.BirthDay) >= Convert.ToInt32(modelParameter.AgeFrom) &&
                           UtilityService.GetAge(f.BirthDay) <= Convert.ToInt32(modelParameter.AgeTo) &&
                            f.Gender == modelParameter.Gender)

                    join userdetailss in userDetailsContext.GetAll<UserDetails>()
                    on f.UserId equals userdetailss.UserId
                    where userdetailss.City.ToLower() == modelParameter.CityName.ToLower()
                    select f;

                users = query.ToList();
            }
            else if (modelParameter.CountryName != null && modelParameter.CityName == null)
            {
                var query =
                    from f in userContext.GetAll<Users>()
                    where (UtilityService.GetAge(f.BirthDay) >= Convert.ToInt32(modelParameter.AgeFrom) &&
                           UtilityService.GetAge(f.BirthDay) <= Convert.ToInt32(modelParameter.AgeTo) &&
                            f.Gender == modelParameter.Gender)

                    join userdetailss in userDetailsContext.GetAll<UserDetails>()
                    on f.UserId equals userdetailss.UserId
                    where userdetailss.Country.ToLower() == modelParameter.CountryName.ToLower()
                    select f;

                users = query.ToList();
            }
            else
            {
                // With no location filter there is no join, so users without any UserDetails
                // record are also returned.
                var query =
                    from f in userContext.GetAll<Users>()
                    where (UtilityService.GetAge(f.BirthDay) >= Convert.ToInt32(modelParameter.AgeFrom) &&
                           UtilityService.GetAge(f.BirthDay) <= Convert.ToInt32(modelParameter.AgeTo) &&
                            f.Gender == modelParameter.Gender)
                    select f;

                users = query.ToList();
            }

            return PartialView("_PartialUsersSearchList", users);
        }

        /// <summary>
        /// Lists every user with no filtering, rendered through the same partial as the filtered
        /// search.
        /// </summary>
        public ActionResult SearchResult()
        {
            RepositoryBaseMongo userContext = new RepositoryBaseMongo("Users");
            var query = userContext.GetAll<Users>();

            return PartialView("_PartialUsersSearchList", query);
        }
    }
}
