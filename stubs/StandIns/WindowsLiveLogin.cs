// Stand-in for WindowsLive.WindowsLiveLogin, the Windows Live sign-in helper: a sign-in service is not rebuilt.
// It only builds the consent address from the app settings wll_consenturl, wll_appid and wll_returnurl.
using System.Configuration;
using System.Web;

namespace WindowsLive
{
    public class WindowsLiveLogin
    {
        public class ConsentToken
        {
        }

        private readonly string consentUrl;
        private readonly string appId;
        private readonly string returnUrl;

        public WindowsLiveLogin(bool loadAppSettings)
        {
            if (loadAppSettings)
            {
                consentUrl = ConfigurationManager.AppSettings["wll_consenturl"];
                appId = ConfigurationManager.AppSettings["wll_appid"];
                returnUrl = ConfigurationManager.AppSettings["wll_returnurl"];
            }
        }

        public string GetConsentUrl(string offers)
        {
            return consentUrl + "?ps=" + HttpUtility.UrlEncode(offers) + "&ru=" + HttpUtility.UrlEncode(returnUrl)
                + "&app=" + HttpUtility.UrlEncode(appId);
        }
    }
}
