/*
 * Runs a three-step OAuth 1.0 flow against a remote login service to collect a user's contact
 * email addresses. authorization asks for a request token with a PLAINTEXT signature, keeps the
 * returned token secret on this instance and returns the URL the user is sent to. Before
 * GetContacts, the caller must set OauthToken and OauthVerifier, because no method here sets them
 * from the first step. GetContacts exchanges them for an access token, then fetches the contacts
 * XML with an HMAC-SHA1 signature. State passes between steps only through this instance's
 * properties, and WebException ends a step quietly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace MVCMongo.Filters
{
    public class GetYahooContacts
    {
        #region private members
        private string _ouathVerifier = null;
        private string _oauthToken;
        private string _oauthTokenSecret;
        private string _oauthSessionHandle;
        private string _oauthYahooGuid;

        #endregion
        public string ConsumerKey
        {
            get
            {
                return "YOUR_YAHOO_CONSUMER_KEY";
            }
        }

        public string ConsumerSecret
        {
            get
            {
                return "YOUR_YAHOO_CONSUMER_SECRET";
            }
        }

        /// <summary>
        /// The getters of all these properties turn null into an empty string, so unset values
        /// reach URLs and signatures as "" rather than null.
        /// </summary>
        public string OauthVerifier
        {
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(_ouathVerifier))
                        return _ouathVerifier;
                    else
                        return string.Empty;
                }
                catch
                {

                    return string.Empty;
                }
            }
            set { _ouathVerifier = value; }
        }

        public string OauthToken
        {
            get
            {
                if (!string.IsNullOrEmpty(_oauthToken))
                    return _oauthToken;
                else
                    return string.Empty;
            }
            set { _oauthToken = value; }
        }

        public string OauthTokenSecret
        {
            get
            {
                if (!string.IsNullOrEmpty(_oauthTokenSecret))
                    return _oauthTokenSecret;
                else
                    return string.Empty;
            }
            set { _oauthTokenSecret = value; }
        }

        public string OauthSessionHandle
        {
            get
            {
                if (!string.IsNullOrEmpty(_oauthSessionHandle))
                    return _oauthSessionHandle;
                else
                    return string.Empty;
            }
            set { _oauthSessionHandle = value; }
        }

        public string OauthYahooGuid
        {
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(_oauthYahooGuid))
                        return _oauthYahooGuid;
                    else
                        return string.Empty;
                }
                catch
                {
                    return string.Empty;

                }
            }
            set { _oauthYahooGuid = value; }
        }

        #region Public Methods

        /// <summary>
        /// Returns an empty string when the request fails or the reply has fewer than four
        /// '&amp;'-separated fields.
        /// </summary>
        public string authorization(string returnUrl)
        {
            string redirectUrl = string.Empty;
            redirectUrl = GetRequestToken(returnUrl);
            return redirectUrl;
        }

        /// <summary>
        /// The exchange overwrites OauthToken and OauthTokenSecret with the access credentials that
        /// RetriveContacts signs with. If the exchange fails, the earlier values stay and are used
        /// as they are.
        /// </summary>
        public List<string> GetContacts()
        {
            GetAccessToken(this.OauthToken, this.OauthVerifier);
            return RetriveContacts();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// This method is for get request token
        /// </summary>
        private string GetRequestToken(string returnUrl)
        {
            string requestRedirectUrl = string.Empty;
            OAuthBase objOAuth = new OAuthBase();
            Uri uri = new Uri(@"https://api.login.yahoo.com/oauth/v2/get_request_token");
            // generating timestamp and nonce
            string nonce = objOAuth.GenerateNonce();
            string timeStamp = objOAuth.GenerateTimeStamp();
            string signatureBase, normalizedUri;
            // Generating signature
            string signature = objOAuth.GenerateSignature(uri, ConsumerKey, ConsumerSecret, string.Empty, string.Empty, "GET", timeStamp, nonce, OAuthBase.SignatureTypes.PLAINTEXT, out signatureBase, out normalizedUri);

            // Creating the request url.
            StringBuilder requestUrl = new StringBuilder(uri.ToString());
            requestUrl.AppendFormat("?oauth_nonce={0}&", nonce);
            requestUrl.AppendFormat("oauth_timestamp={0}&", timeStamp);
            requestUrl.AppendFormat("oauth_consumer_key={0}&", ConsumerKey);
            requestUrl.AppendFormat("oauth_signature_method={0}&", "PLAINTEXT");
            requestUrl.AppendFormat("oauth_signature={0}&", signature);
            requestUrl.AppendFormat("oauth_version={0}&", "1.0");
            // Only the callback is URL-encoded, so its own '?', '&' and '=' do not break this
            // query string; the other values are appended as they are.
            requestUrl.AppendFormat("oauth_callback={0}", HttpUtility.UrlEncode(returnUrl));

            try
            {
                string response = string.Empty;
                HttpWebRequest requestObject = (HttpWebRequest)HttpWebRequest.Create(requestUrl.ToString());
                using (HttpWebResponse webResp = (HttpWebResponse)requestObject.GetResponse())
                using (StreamReader objStream = new StreamReader(webResp.GetResponseStream()))
                    response = objStream.ReadToEnd();
                // The reply is split into '&'-separated name=value fields, and only their
                // positions are used: field 1 gives the token secret and field 3 the redirect URL,
                // which is URL-decoded. Each value is taken after the first '='; a field with no
                // '=' gives IndexOf -1, so the whole field is kept.
                string[] splitArray = response.Split('&');
                if (splitArray.Length > 3)
                {
                    int Position = splitArray[1].IndexOf("=");
                    string _token_secret = splitArray[1].Substring(Position + 1);

                    OauthTokenSecret = _token_secret;

                    Position = splitArray[3].IndexOf("=");
                    string _requestRedirectUrl = splitArray[3].Substring(Position + 1);

                    requestRedirectUrl = HttpUtility.UrlDecode(_requestRedirectUrl);

                }
            }
            catch (WebException)
            {

            }
            return requestRedirectUrl;
        }

        /// <summary>
        /// This method is for get access token
        /// </summary>
        /// <param name="oauth_token"></param>
        /// <param name="oauth_verifier"></param>
        private void GetAccessToken(string oauth_token, string oauth_verifier)
        {
            OAuthBase objOAuth = new OAuthBase();
            Uri uri = new Uri(@"https://api.login.yahoo.com/oauth/v2/get_token");

            string nonce = objOAuth.GenerateNonce();
            string timeStamp = objOAuth.GenerateTimeStamp();
            //signature = consumer secret + %26 + token secret.
            string sig = ConsumerSecret + @"%26" + OauthTokenSecret;
            // Creating the request url.
            StringBuilder objStrBuild = new StringBuilder(uri.ToString());
            objStrBuild.AppendFormat("?oauth_consumer_key={0}&", ConsumerKey);
            objStrBuild.AppendFormat("oauth_signature_method={0}&", "PLAINTEXT");
            objStrBuild.AppendFormat("oauth_signature={0}&", sig);
            objStrBuild.AppendFormat("oauth_timestamp={0}&", timeStamp);
            objStrBuild.AppendFormat("oauth_version={0}&", "1.0");
            objStrBuild.AppendFormat("oauth_token={0}&", oauth_token);
            objStrBuild.AppendFormat("oauth_nonce={0}&", nonce);
            objStrBuild.AppendFormat("oauth_verifier={0}", oauth_verifier);

            try
            {

                string response = string.Empty;
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(objStrBuild.ToString());
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    response = streamReader.ReadToEnd();
                string[] splitArray = response.Split('&');
                // At least six fields are required. Fields 0, 1, 3 and 5 become the access token,
                // its secret, the session handle and the guid; fields 2 and 4 are skipped. A
                // shorter reply leaves every property unchanged.
                if (splitArray.Length > 5)
                {
                    int Position = splitArray[0].IndexOf("=");
                    OauthToken = splitArray[0].Substring(Position + 1);
                    Position = splitArray[1].IndexOf("=");
                    string _oauth_token_secret = splitArray[1].Substring(Position + 1);

                    OauthTokenSecret = _oauth_token_secret;
                    Position = splitArray[3].IndexOf("=");
                    string _oauth_session_handle = splitArray[3].Substring(Position + 1);

                    OauthSessionHandle = _oauth_session_handle;

                    Position = splitArray[5].IndexOf("=");
                    string _xoauth_yahoo_guid = splitArray[5].Substring(Position + 1);

                    OauthYahooGuid = _xoauth_yahoo_guid;
                }
            }
            catch (WebException)
            {

            }
        }

        private List<string> RetriveContacts()
        {
            OAuthBase objOAuth = new OAuthBase();
            // The guid from the access step goes into the path; an empty guid yields
            // "/user//contacts".
            Uri uri = new Uri(@"https://social.yahooapis.com/v1/user/" + OauthYahooGuid + "/contacts?format=XML");
            string nonce = objOAuth.GenerateNonce();
            string timeStamp = objOAuth.GenerateTimeStamp();
            string signatureBase, normalizedUri;
            string signature = objOAuth.GenerateSignature(uri, ConsumerKey, ConsumerSecret, OauthToken, OauthTokenSecret, "GET", timeStamp, nonce, OAuthBase.SignatureTypes.HMACSHA1, out signatureBase, out normalizedUri);
            // The request URL is only the resource URI; the OAuth parameters travel in the
            // Authorization header built below.
            StringBuilder url = new StringBuilder(uri.ToString());
            try
            {
                string response = string.Empty;

                HttpWebRequest requestObject = (HttpWebRequest)HttpWebRequest.Create(url.ToString());

                requestObject.Method = "GET";
                // Headers.Add with one "Name: value" string splits it at the colon into header
                // name and value. The signature is URL-encoded inside its quotes.
                string headerValue = @"Authorization: OAuth realm=""yahooapis.com"",oauth_consumer_key=""" + ConsumerKey + @""",oauth_nonce=""" + nonce + @""",oauth_signature_method=""HMAC-SHA1"",oauth_timestamp=""" + timeStamp + @""",oauth_token=""" + OauthToken + @""",oauth_version=""1.0"",oauth_signature=""" + HttpUtility.UrlEncode(signature) + @"""";
                requestObject.Headers.Add(headerValue);
                using (HttpWebResponse webResp = (HttpWebResponse)requestObject.GetResponse())
                using (StreamReader objStream = new StreamReader(webResp.GetResponseStream()))
                    response = objStream.ReadToEnd();

                XmlDocument objDoc = new XmlDocument();
                objDoc.LoadXml(response);
                // For each "fields" element, a contact is added when the text of its second child
                // is "email", and the text of its third child is the value added. This assumes
                // each such element has at least three children.
                XmlNodeList objList = objDoc.DocumentElement.GetElementsByTagName("fields");
                List<string> objContacts = new List<string>();
                for (int i = 0; i < objList.Count; i++)
                {

                    if (objList[i].ChildNodes[1].InnerText == "email")
                        objContacts.Add(objList[i].ChildNodes[2].InnerText);

                }
                return objContacts;
            }
            catch (WebException)
            {
                // A network failure returns null, unlike the empty list returned when the XML
                // holds no email fields. Only WebException is caught, so an XML parse error
                // reaches the caller.
                return null;
            }
        }
        #endregion


    }



}
