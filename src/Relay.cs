/*
 * Signs a user in through a remote challenge service and fetches their profile. Challenge posts
 * the customer ID, email and password as JSON with an API key header, reads an IdToken from the
 * reply, and passes that token to UserInfo. UserInfo sends a GET to the user-info endpoint and
 * builds a RelayUser from the returned email, customer_id and cloud_rostering_enabled fields.
 * Challenge then checks the returned customer ID against the entered one. Both methods close each
 * response before parsing it, and they wrap failures in new exceptions that keep the original as
 * the inner exception.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Net.Security;
using Newtonsoft.Json.Linq;

namespace RDS
{
    class Relay
    {
        /// <summary>
        /// The token goes into the Authorization header exactly as given, so the caller supplies
        /// any scheme prefix it needs.
        /// </summary>
        public RelayUser UserInfo(string idToken)
        {
            
            var request = (HttpWebRequest)WebRequest.Create(Program.UserInfoURL);
            request.Method = "GET";
            request.Headers.Add("X-API-Key", Program.ChallengeKey);
            request.Headers.Add("Authorization", idToken);
            

            HttpWebResponse httpResponse;
            try
            {
                httpResponse = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception e)
            {
                // An error response attached to the exception is closed before rethrowing, so its
                // connection is released as well.
                if (e is WebException we && we.Response != null)
                    we.Response.Close();
                throw new Exception("Failed to send challenge request: " + e.Message, e);
            }

            string results = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
            // Closed, so the connection goes back to the pool; two unclosed responses block the
            // next request until it times out.
            httpResponse.Close();
            

            try
            {
                // A JSON syntax error, or a property that cannot convert to its RelayUser type, is
                // caught below and rethrown with the extraction message.
                dynamic resultsObj = JObject.Parse(results);
                return new RelayUser()
                {
                    Email = resultsObj.email,
                    CustomerID = resultsObj.customer_id,
                    CloudRostering = resultsObj.cloud_rostering_enabled
                };
            }
            catch (Exception e)
            {
                throw new Exception("Failed to extract data from challenge response: " + e.Message, e);
            }
        }
        /// <summary>
        /// Returns the profile only when the credentials pass and the service reports the same
        /// customer ID that was entered; every other outcome throws.
        /// </summary>
        public RelayUser Challenge(string customerID_Entered, string email, string password)
        {
            var request = (HttpWebRequest)WebRequest.Create(Program.ChallengeURL);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("X-API-Key", Program.ChallengeKey);

            dynamic data = new JObject();

            data.Add("customerID", customerID_Entered);
            data.Add("email", email);
            data.Add("password", password);

            var byteData = Encoding.UTF8.GetBytes(data.ToString());

             // ContentLength is set from the UTF-8 byte count, not the string length, so it still
             // matches the body when a value has non-ASCII characters.
             request.ContentLength = byteData.Length;
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(byteData, 0, byteData.Length);
            }

            HttpWebResponse httpResponse;
            try
            {
                httpResponse = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException we)
            {
                // GetResponse throws WebException for non-success status codes, and the status
                // code can only be read from the response carried on that exception.
                httpResponse = (HttpWebResponse)we.Response;
                if (httpResponse != null)
                {
                    HttpStatusCode status = httpResponse.StatusCode;
                    httpResponse.Close();
                    // A 403 becomes the license error for the entered customer ID, and a 401 logs
                    // the email as a credential failure. Any other status falls through to the
                    // generic message below.
                    if (HttpStatusCode.Forbidden == status)
                    {
                        throw new Exception(string.Format(Program.LicenseError, customerID_Entered));
                    }
                    else if (status == HttpStatusCode.Unauthorized)
                    {
                        Program.Logger.Error(Program.EmailAuthError, email);
                        throw new Exception("Failed Email: & Password: authentication.");
                    }
                }
                throw new Exception("Failed to send challenge request: " + we.Message, we);
            }
            catch (Exception e)
            {
                // This catch only sees failures other than WebException, because an exception
                // thrown inside the catch block above is not caught by this sibling clause.
                throw new Exception("Failed to send challenge request: " + e.Message, e);
            }

            string results = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
            // Closed, so the connection goes back to the pool; two unclosed responses block the
            // next request until it times out.
            httpResponse.Close();

            try
            {
                data = JObject.Parse(results);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to extract data from challenge response: " + e.Message, e);
            }

            // A missing token and an empty token are both rejected before the second request is
            // made.
            if (data.IdToken == null || data.IdToken == "")
            {
                throw new Exception("Missing IdToken in challenge response");
            }

            RelayUser relayUser = UserInfo((string)data.IdToken);

            // The comparison ignores case, so an entered "ab-1234-5678" matches a returned
            // "AB-1234-5678".
            if (relayUser.CustomerID.ToUpperInvariant() != customerID_Entered.ToUpperInvariant())
            {
                Program.Logger.Error(Program.CustomerIdError, customerID_Entered);
                throw new Exception("\nThe customer ID that you Entered on the settings page, does not match the customer ID returned from your authentication.\n\nYour customer ID may be found in Ralrevio Filter by going to Settings->General and looking for the customer ID field.\n\nYour customer ID is going to be in the format of nn-nnnn-nnnn.");
            }

            return relayUser;
        }
    }
}
