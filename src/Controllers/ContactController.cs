/*
 * Exposes two actions that return URLs for starting a contact import: one from the
 * GetYahooContacts helper with the ReturnUrl app setting, and one a Windows Live consent URL for
 * the Contacts.View offer.
 */
using MVCMongo.Filters;
using System.Configuration;
using System.Web.Mvc;
using WebMatrix.WebData;
using WindowsLive;
using MVCMongo.Services;
using DataMongo;
using DataMongo.Entities;

namespace MVCMongo.Controllers
{
    public class ContactController : Controller
    {
        private const string Offers = "Contacts.View";

        protected string ConsentUrl = wll.GetConsentUrl(ContactController.Offers);
        protected WindowsLiveLogin.ConsentToken Token;
        /// <summary>
        /// Static, so it is built once and exists before the instance field ConsentUrl is
        /// initialized from it.
        /// </summary>
        private static WindowsLiveLogin wll = new WindowsLiveLogin(true);

        private const string AuthCookie = "delauthtoken";

        [System.Web.Services.WebMethod]
        public string YahooAPI()
        {
            MVCMongo.Filters.GetYahooContacts yahooAPI = new MVCMongo.Filters.GetYahooContacts();
            string appUrl = System.Configuration.ConfigurationManager.AppSettings["ReturnUrl"];
            return yahooAPI.authorization(appUrl);
        }


        public string GetHotmailContacts()
        {
            return wll.GetConsentUrl(Offers);
        }
    }
}
