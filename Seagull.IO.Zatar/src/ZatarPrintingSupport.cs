/*
 * Wraps a JSON REST service for signing in, listing worlds, listing printer avatars, sending print
 * code and polling job status. An instance becomes usable only through the two factory methods,
 * which set IsValid, and every public operation checks that flag first. Successful
 * email-and-password logins go into a static cache keyed by the email and a keyed hash of the
 * password, so later instances for the same account skip the network until the token nears expiry.
 * Every HTTP call goes through GetData or SendData, which turn any failure into a status code plus
 * body instead of throwing. Print records queued jobs in a static history keyed by job ID, and
 * GetJobStatusHistory extends it by polling until the last entry is a final event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Seagull.IO.Zatar.Parsing;

namespace Seagull.IO.Zatar
{
    /// <summary>
    /// Instance state (IsValid, ErrorMessage, AuthenticationInformation) belongs to one object and
    /// is changed by its own calls, while the token cache and the job history are static and seen
    /// by every instance in the process.
    /// </summary>
    public class ZatarPrintingSupport
    {
        #region Public properties

        /// <summary>
        /// Only FromEmailAndPassword and FromAuthenticationCode assign this; calling Authenticate
        /// on a directly constructed instance returns a result but leaves the flag false, so
        /// GetWorlds, GetPrinters and Print still refuse to run.
        /// </summary>
        public bool IsValid { get; private set; }
        /// <summary>
        /// Overwritten by each failing step and never cleared on success, so it can still hold the
        /// text of an earlier failure after a later call succeeds.
        /// </summary>
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// May be the very object stored in the static token cache, because the cached path assigns
        /// the cached reference, so a later Authenticate on another instance with the same key can
        /// replace what this points to in the cache but not this reference.
        /// </summary>
        public ZatarAuthenticationInformation AuthenticationInformation { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ZatarPrintingSupport()
        {
            IsValid = false;
            ErrorMessage = string.Empty;
            // Starts with empty strings and an expiry of the current local time, so a fresh
            // instance counts as already expired until Authenticate or the token check fills it
            // in.
            AuthenticationInformation = new ZatarAuthenticationInformation();
        }

        /// <summary>
        /// Factory method
        /// </summary>
        /// <param name="emailAddress">Email address</param>
        /// <param name="password">Zatar password</param>
        /// <returns></returns>
        public static ZatarPrintingSupport FromEmailAndPassword(string emailAddress, string password)
        {
            Log.Trace("Initializing from account {0}", emailAddress);
            ZatarPrintingSupport zatarPrintingSupport = new ZatarPrintingSupport();
            // A changed password yields a different key, so it misses the cache and goes to the
            // server instead of reusing the old token.
            if (_cachedAuthenticationTokens.TryGetValue(AuthenticationCacheKey(emailAddress, password), out var authenticationInformation) && authenticationInformation != null)
            {
                // Keeps a two-hour margin: with an expiry of 15:00 UTC, a call at 12:30 gives
                // 12:30 < 13:00 and reuses the token, while a call at 13:30 forces a new login.
                bool authenticationCredentialsWillNotExpireSoon =
                    DateTime.UtcNow < authenticationInformation.AuthenticationExpireTime.Subtract(new TimeSpan(2, 0, 0));
                Log.Trace("Authentication credentials for {0} have been cached. WillExpireSoon={1}", emailAddress, !authenticationCredentialsWillNotExpireSoon);
                if (authenticationCredentialsWillNotExpireSoon)
                {
                    // No request is made on this path, so the cached token is trusted as long as
                    // its stored expiry allows it, even if the server has since revoked it.
                    zatarPrintingSupport.AuthenticationInformation = authenticationInformation;
                    zatarPrintingSupport.IsValid = true;
                }
                else
                {
                    // A fresh login fills this instance's own information object and then
                    // overwrites the cache entry for the same key with it.
                    zatarPrintingSupport.IsValid = zatarPrintingSupport.Authenticate(emailAddress, password);
                }
            }
            else
            {
                zatarPrintingSupport.IsValid = zatarPrintingSupport.Authenticate(emailAddress, password);
            }
            Log.Trace("Initialized from account {0}. IsValid={1}", emailAddress, zatarPrintingSupport.IsValid);
            return zatarPrintingSupport;
        }

        /// <summary>
        /// Construct using existing authentication information.
        /// </summary>
        /// <param name="authenticationCode"></param>
        /// <param name="authenticationResourceID"></param>
        /// <returns></returns>
        public static ZatarPrintingSupport FromAuthenticationCode(string authenticationCode, string authenticationResourceID)
        {
            // The token is stored as given and only the resource ID is checked with the server;
            // the result is not added to the email-and-password cache, and the email and password
            // stay empty.
            ZatarPrintingSupport printingSupport = new ZatarPrintingSupport();
            printingSupport.AuthenticationInformation.AuthenticationToken = authenticationCode;
            printingSupport.AuthenticationInformation.AuthenticationTokenResourceID = authenticationResourceID;
            printingSupport.IsValid = printingSupport.IsAuthenticationTokenValid(authenticationResourceID);
            return printingSupport;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Authenticate using email address and password.  Use this to get valid tokens that grent the other methods.
        /// </summary>
        /// <param name="emailAddress">Email address</param>
        /// <param name="password">Zatar password</param>
        /// <returns></returns>
        public bool Authenticate(string emailAddress, string password)
        {
            Log.Trace("Authenticating email account {0}", emailAddress);

            StringBuilder builder = new StringBuilder("{\"email\":");
            builder.Append(
                JsonConvert.ToString(emailAddress) + ",\"password\":" + JsonConvert.ToString(password) + "}");

            string responseString = null;
            // The headers are kept because the token resource ID comes from the Location header
            // further down.
            var httpStatusCode = SendData(AUTHENTICATE_URL, "POST", builder.ToString(), out responseString, out var responseHeaders);

            // Only 201 Created counts; any other status, including 200, takes the error-message
            // branch below.
            bool success = httpStatusCode == HttpStatusCode.Created;

            // An empty body ends the call even when the status was Created, because token and
            // expiry come only from the body; SendData also returns an empty body when no response
            // arrived at all.
            if (string.IsNullOrEmpty(responseString))
            {
                Log.Error("Did not receive a response");
                ErrorMessage = Properties.Resources.ZatarAuthenticationError;
                return false;
            }
            try
            {
                // The body must be a flat JSON object; a nested object or array value, or an
                // unparseable body, throws here and is handled by the catch, which turns the
                // result into failure.
                Dictionary<string, string> responseDictionary =
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(responseString);
                if (success)
                {
                    if (responseDictionary.ContainsKey("token")
                        && responseDictionary.ContainsKey("expires"))
                    {
                        AuthenticationInformation.AuthenticationToken = responseDictionary["token"];
                        // The expires value is read as a count of milliseconds since the Unix
                        // epoch; a value that does not parse as a long falls back to one hour from
                        // now.
                        long zatarExpireTime = 0;
                        if (long.TryParse(responseDictionary["expires"], out zatarExpireTime))
                        {
                            AuthenticationInformation.AuthenticationExpireTime =
                                ZatarTimestampToDateTime(zatarExpireTime);
                        }
                        else
                        {
                            AuthenticationInformation.AuthenticationExpireTime = DateTime.UtcNow.AddHours(1);
                        }
                    }
                    else
                    {
                        // A Created response that lacks either the token or the expires field is
                        // still treated as failure.
                        success = false;
                        ErrorMessage = Properties.Resources.ZatarAuthenticationError;
                    }
                }
                else
                {
                    // The service's message field becomes the user-facing error when present;
                    // developerMessage goes only to the log.
                    ErrorMessage = responseDictionary.ContainsKey("message") ? responseDictionary["message"] : Properties.Resources.ZatarAuthenticationError;
                    Log.Error("ErrorMessage={0}", ErrorMessage);
                    if (responseDictionary.ContainsKey("developerMessage"))
                    {
                        Log.Error("Error occurred while authenticating with Zatar. Message: {0}", responseDictionary["developerMessage"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to deserialize Zatar Json data.");
                ErrorMessage = ex.Message;
                success = false;
            }
            // The resource ID is the last path segment of Location, so ".../authentokens/abc123"
            // gives "abc123"; a missing or slash-free Location fails the login even though the
            // token and expiry may already have been written above.
            if (success && responseHeaders.ContainsKey("Location"))
            {
                string authenticationResourceLocationValue = responseHeaders["Location"];
                if (!string.IsNullOrEmpty(authenticationResourceLocationValue) && authenticationResourceLocationValue.Contains("/"))
                {
                    AuthenticationInformation.AuthenticationTokenResourceID = authenticationResourceLocationValue.Substring(
                        authenticationResourceLocationValue.LastIndexOf("/") + 1);
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }

            if (success)
            {
                // Only a fully successful login is cached, and an existing entry for the same key
                // is replaced by this instance's information object.
                _cachedAuthenticationTokens.AddOrUpdate(AuthenticationCacheKey(emailAddress, password), AuthenticationInformation,
                    (key, value) => value = AuthenticationInformation);
            }

            return success;
        }

        /// <summary>
        /// Determines if a given authenticiaton resource ID is still valid.
        /// </summary>
        /// <param name="authenticationTokenResourceId">Authentication resource ID</param>
        /// <returns>True if the authentication resource ID is still valid</returns>
        private bool IsAuthenticationTokenValid(string authenticationTokenResourceId)
        {
            Log.Trace("Testing authentication resource ID {0}", authenticationTokenResourceId);
            // The resource ID goes in the path and no token query string is added, so validity is
            // judged purely by whether this resource still exists.
            string url = $"{AUTHENTICATE_URL}/{authenticationTokenResourceId}";
            string responseString = null;

            var httpStatusCode = GetData(url, out responseString, out var responseHeaders);
            // Only 200 OK means valid; on success ErrorMessage is left as it was.
            bool success = httpStatusCode == HttpStatusCode.OK;

            if (success)
            {
                Log.Trace("Authentication resource ID {0} is valid", authenticationTokenResourceId);
                // The expiry comes from the HTTP Expires header rather than the body; without it
                // the token is assumed to last one more hour.
                if (responseHeaders.ContainsKey("Expires"))
                {
                    AuthenticationInformation.AuthenticationExpireTime = HttpHeaderTimeToDotNetDateTime(responseHeaders["Expires"]);
                }
                else
                {
                    Log.Error("Did not get an expiration time.");
                    AuthenticationInformation.AuthenticationExpireTime = DateTime.UtcNow.AddHours(1);
                }
                return true;
            }

            Log.Error("Authentication resource ID {0} is not valid. Response={1}", authenticationTokenResourceId, responseString);
            // No body means nothing to parse, so a generic message is used; this is also what a
            // connection failure looks like, since GetData returns BadRequest with an empty body
            // then.
            if (string.IsNullOrEmpty(responseString))
            {
                ErrorMessage = Properties.Resources.ZatarAuthenticationError;
                return false;
            }
            try
            {
                var responseDictionary =
                    JsonConvert.DeserializeObject<Dictionary<string, string>>(responseString);
                ErrorMessage = responseDictionary.ContainsKey("message") ? responseDictionary["message"] : Properties.Resources.ZatarAuthenticationError;
                if (responseDictionary.ContainsKey("developerMessage"))
                {
                    Log.Error("Error occurred while authenticating with Zatar. Message: {0}", responseDictionary["developerMessage"]);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to deserialize Zatar Json data.");
                ErrorMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Reads the available worlds from Zatar.
        /// </summary>
        /// <param name="worlds">List of worlds, which will be empty if this method returns false</param>
        /// <returns></returns>
        public bool GetWorlds(out List<ZatarWorld> worlds)
        {
            // Each call starts a new empty list, so on any failure the caller gets an empty list
            // or, if parsing failed partway, the worlds added before the failure.
            Log.Trace($"Getting Zatar Worlds now");
            worlds = new List<ZatarWorld>();

            // Without a valid sign-in no request is made and the generic worlds error is reported.
            if (!IsValid)
            {
                Log.Error($"Authentication state is not valid. Bailing.");
                ErrorMessage = Properties.Resources.ZatarWorldsError;
                Log.Error(ErrorMessage);
                return false;
            }

            bool success;
            // The token travels in the query string; GetData logs URLs through UrlWithoutQuery so
            // it is not written to the log.
            string url = string.Format(GET_WORLDS_URL, AuthenticationInformation.AuthenticationToken);
            string responseString = null;
            var httpStatusCode = GetData(url, out responseString, out var responseHeaders);
            success = httpStatusCode == HttpStatusCode.OK;
            try
            {
                if (success)
                {
                    Log.Trace($"Successfully retrieved response and it is OK");
                    // A successful body must be a JSON array; each element becomes one ZatarWorld
                    // in the order received.
                    var avatars = JsonConvert.DeserializeObject<RawZatarWorld[]>(responseString);
                    foreach (var worldAvatar in avatars)
                    {
                        worlds.Add(new ZatarWorld(worldAvatar));
                    }
                }
                else
                {
                    // A non-200 body is read as a flat error object; if it is empty or not such an
                    // object, the exception is caught below and false is returned without updating
                    // ErrorMessage.
                    var responseDictionary =
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(responseString);
                    ErrorMessage = responseDictionary.ContainsKey("message") ? responseDictionary["message"] : Properties.Resources.ZatarWorldsError;
                    Log.Error("Successfully retrieved response and it is not OK. Error={0}", ErrorMessage);
                    if (responseDictionary.ContainsKey("developerMessage"))
                    {
                        Log.Error("Error occurred while getting worlds with Zatar. Message: {0}", responseDictionary["developerMessage"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to get Worlds from Zatar.");
                // The catch logs and fails but leaves ErrorMessage untouched.
                return false;
            }
            return success;
        }

        /// <summary>
        /// Get printers for a given ZatarWorld
        /// </summary>
        /// <param name="worldID">World ID of ZatarWorld</param>
        /// <param name="printers">The list of printers for that ZatarWorld, or an empty list if this method returns false.</param>
        /// <returns></returns>
        public bool GetPrinters(string worldID, out List<ZatarPrinter> printers)
        {
            Log.Trace("Getting printers for world ID {0}", worldID);
            printers = new List<ZatarPrinter>();

            if (!IsValid)
            {
                ErrorMessage = Properties.Resources.ZatarPrintersError;
                Log.Error(ErrorMessage);
                return false;
            }

            bool success;
            // The world ID is inserted into the path as given, and the fields list asks the
            // service for the attributes that the printer filter and ZatarPrinter read.
            string url = string.Format(GET_AVATARS_URL, worldID, AuthenticationInformation.AuthenticationToken);
            string responseString = null;
            var httpStatusCode = GetData(url, out responseString, out var responseHeaders);

            success = httpStatusCode == HttpStatusCode.OK;
            try
            {
                if (success)
                {
                    Log.Trace($"Successfully retrieved response, and it is OK");

                    var avatars = JsonConvert.DeserializeObject<RawZatarAvatar[]>(responseString);
                    foreach (var avatar in avatars)
                    {
                        // Only avatars whose Type is "printer" in any letter case are kept, so
                        // "Printer" and "PRINTER" match; null entries and those without attributes
                        // or Type are skipped.
                        if (avatar != null && avatar.attributes != null && avatar.attributes.Type != null && avatar.attributes.Type.ToLowerInvariant() == "printer")
                        {
                            // The world ID is passed along because the avatar data does not carry
                            // it, and Print needs it to build the avatar URL.
                            printers.Add(new ZatarPrinter(avatar, worldID));
                        }
                    }
                }
                else
                {
                    var responseDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseString);
                    ErrorMessage = responseDictionary.ContainsKey("message") ? responseDictionary["message"] : Properties.Resources.ZatarPrintersError;
                    Log.Error("ErrorMessage={0}", ErrorMessage);
                    if (responseDictionary.ContainsKey("developerMessage"))
                    {
                        Log.Error("Error occurred while getting printers with Zatar. Message: {0}", responseDictionary["developerMessage"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to get Worlds from Zatar.");
                return false;
            }
            return success;
        }

        /// <summary>
        /// Send Zatar print command.
        /// </summary>
        /// <param name="printer">ZatarPrinter avatar object</param>
        /// <param name="btPrintJobGuid">The internal BarTender print job ID</param>
        /// <param name="printCode">The code to print</param>
        /// <returns></returns>
        public ZatarPrintResponse Print(ZatarPrinter printer, Guid btPrintJobGuid, string printCode)
        {
            // The response starts with its defaults, so callers must read Success from it rather
            // than assume one.
            var printResponse = new ZatarPrintResponse();
            if (!IsValid)
            {
                ErrorMessage = Properties.Resources.ZatarPrintError;
                Log.Error(ErrorMessage);
                printResponse.Success = false;
                return printResponse;
            }

            // With a command name "p1.act.send.zpl" and code "abc", the body becomes
            // {"attributes":{"p1.act.send.zpl":"abc"}}; both parts are escaped by
            // JsonConvert.ToString.
            StringBuilder sb = new StringBuilder("{\"attributes\":{");
            sb.Append(JsonConvert.ToString(printer.SendZPLCommandName) + ":");
            sb.Append(JsonConvert.ToString(printCode));
            sb.Append("}}");

            // The world ID and avatar ID come from the printer, so a printer built with the
            // parameterless constructor yields empty path segments.
            string url = string.Format(PUT_AVATAR_URL, printer.WorldID, printer.AvatarID, AuthenticationInformation.AuthenticationToken);
            string responseString = null;
            var httpStatusCode = SendData(url, "PUT", sb.ToString(), out responseString, out var responseHeaders);

            // Both 204 No Content and 202 Accepted count as success; any other status is a
            // failure.
            bool success = httpStatusCode == HttpStatusCode.NoContent || httpStatusCode == HttpStatusCode.Accepted;
            // Only a 202 with a body is treated as a queued job; a 204, or a 202 without a body,
            // succeeds without any job status.
            bool queued = (httpStatusCode == HttpStatusCode.Accepted && !String.IsNullOrEmpty(responseString));
            try
            {
                // Success is set before parsing, but if parsing the queued job throws, the catch
                // resets it to false even though the server accepted the print.
                printResponse.Success = success;
                if (!success)
                {
                    var responseDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseString);
                    ErrorMessage = responseDictionary.ContainsKey("message") ? responseDictionary["message"] : Properties.Resources.ZatarPrintError;

                    if (responseDictionary.ContainsKey("developerMessage"))
                    {
                        Log.Error("Error occurred while printing to Zatar printer {0}. Message: {1}", printer.Name, responseDictionary["developerMessage"]);
                    }
                }
                else if (queued)
                {
                    // The queued response is expected as an array; only an array with exactly one
                    // job records a status, and any other length leaves LastJobStatus unset.
                    var jobs = JsonConvert.DeserializeObject<RawZatarPrintResponse[]>(responseString);
                    
                    if (jobs != null && jobs.Length == 1)
                    {
                        var printJobStatus = new ZatarPrintJobStatus(jobs[0], btPrintJobGuid);
                        printResponse.LastJobStatus = printJobStatus;

                        List<ZatarPrintJobStatus> printJobStatuses = null;
                        // An existing history for the job ID is extended in place, since the list
                        // in the dictionary is the same object; a missing one leaves the out value
                        // null, so a new list is made.
                        if (!_zatarPrintJobStatusHistory.TryGetValue(printJobStatus.ZatarPrintJobID,
                            out printJobStatuses))
                        {
                            printJobStatuses = new List<ZatarPrintJobStatus>();
                        }
                        printJobStatuses.Add(printJobStatus);

                        // Stores the list under the job ID, whether newly made or already present,
                        // so later GetJobStatusHistory calls start from it.
                        _zatarPrintJobStatusHistory.AddOrUpdate(printJobStatus.ZatarPrintJobID, printJobStatuses,
                            (key, value) => value = printJobStatuses);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to print to Zatar printer.");
                printResponse.Success = false;
            }

            return printResponse;
        }

        /// <summary>
        /// Gets lost print job status collection from cache and then asks Zatar for the latest status.
        /// </summary>
        /// <param name="printer">ZatarPriner</param>
        /// <param name="btPrintJobGuid">BarTender print job internal GUID created during print operation</param>
        /// <param name="zatarPrintJobID">Zatar print job ID</param>
        /// <returns>Updated print job status collection</returns>
        public List<ZatarPrintJobStatus> GetJobStatusHistory(ZatarPrinter printer, Guid btPrintJobGuid, string zatarPrintJobID)
        {
            var printJobStatuses = new List<ZatarPrintJobStatus>();
            // TryGetValue sets the out value to null on a miss, so the list must be created again
            // here.
            if (!_zatarPrintJobStatusHistory.TryGetValue(zatarPrintJobID, out printJobStatuses))
            {
                printJobStatuses = new List<ZatarPrintJobStatus>();
            }

            // Without a valid sign-in only the cached history is returned and no request is made.
            if (!IsValid)
            {
                return printJobStatuses;
            }

            // Polling stops once the newest entry is a final event; an empty history always polls.
            bool pollingRequired = (printJobStatuses.Count == 0 || !printJobStatuses[printJobStatuses.Count - 1].IsFinalEvent);
            if (pollingRequired)
            {
                string url = string.Format(GET_JOBSTATUS_URL, printer.WorldID, printer.AvatarID, zatarPrintJobID, AuthenticationInformation.AuthenticationToken);
                string responseString = null;
                var httpStatusCode = GetData(url, out responseString, out var responseHeaders);
                // A 200 with an empty body counts as failure and goes to the else branch below.
                bool success = httpStatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(responseString);
                if (success)
                {
                    // Unlike Print, the status endpoint returns a single object rather than an
                    // array.
                    RawZatarPrintResponse response = JsonConvert.DeserializeObject<RawZatarPrintResponse>(responseString);
                    if (response != null)
                    {
                        var jobStatus = new ZatarPrintJobStatus(response, btPrintJobGuid);
                        
                        // add if the history is empty or if the latest event is different, which would indicate a status change event occurred
                        bool isNewStatusHistoryEvent = (printJobStatuses.Count == 0 || !printJobStatuses[printJobStatuses.Count - 1].Equals(jobStatus));
                        if (isNewStatusHistoryEvent)
                        {
                            // The status is appended to the list obtained above, and the entry is
                            // stored under the job ID from the response rather than the one passed
                            // in.
                            printJobStatuses.Add(jobStatus);
                            _zatarPrintJobStatusHistory.AddOrUpdate(jobStatus.ZatarPrintJobID, printJobStatuses,
                                (key, value) => value = printJobStatuses);
                        }
                    }
                }
                else
                {
                    // On failure the history for this job ID is replaced by a one-entry list built
                    // from the two IDs alone, and earlier entries are no longer kept in the cache.
                    var printJobStatus = new ZatarPrintJobStatus(btPrintJobGuid, zatarPrintJobID);
                    printJobStatuses = new List<ZatarPrintJobStatus>() { printJobStatus };
                    _zatarPrintJobStatusHistory.AddOrUpdate(zatarPrintJobID, printJobStatuses,
                        (key, value) => value = printJobStatuses);
                }
            }
            return printJobStatuses;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Get raw data
        /// </summary>
        /// <param name="url">URL with complete query string</param>
        /// <param name="result">Result string, or empty string if the call fails</param>
        /// <returns>HTTP status code of the response, or BadRequest if no response was received</returns>
        private HttpStatusCode GetData(string url, out string result)
        {
            // Drops the response headers for callers that need only the status and body.
            return GetData(url, out result, out var responseHeaders);
        }

        /// <summary>
        /// Get raw data
        /// </summary>
        /// <param name="url">URL with complete query string</param>
        /// <param name="result">Result string, or empty string if the call fails</param>
        /// <param name="responseHeaders"></param>
        /// <returns>HTTP status code of the response, or BadRequest if no response was received</returns>
        private HttpStatusCode GetData(string url, out string result, out Dictionary<string, string> responseHeaders)
        {
            // Logging only the part before the query string keeps the token out of the log.
            Log.Trace("GetData URL={0}", UrlWithoutQuery(url));
            // Both out values are set first so that every return path, including the fallback at
            // the end, hands back a defined body and header map.
            result = string.Empty;
            responseHeaders = new Dictionary<string, string>();
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Accept = ACCEPT_HEADER_VALUE;
                webRequest.ContentType = CONTENT_TYPE_HEADER_VALUE;
                webRequest.Method = "GET";
                // HttpWebRequest throws WebException for error statuses, so non-success responses
                // arrive in the catch below rather than here.
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                using (var stream = new System.IO.StreamReader(webResponse.GetResponseStream()))
                {
                    result = stream.ReadToEnd();
                }

                // Headers are copied into a dictionary with the default case-sensitive comparer,
                // so lookups such as "Location" and "Expires" match only those exact spellings.
                foreach (var key in webResponse.Headers.Keys)
                {
                    responseHeaders[(string)key] = webResponse.Headers[(string)key];
                }
                Log.Trace("GetData completed for URL={0}. StatusCode={1}", UrlWithoutQuery(url), webResponse.StatusCode.ToString());
                return webResponse.StatusCode;
            }
            catch (WebException webEx)
            {
                Log.Exception(webEx, "Failed to get data from Zatar");
                // A WebException without a response, such as a failed connection or a timeout, is
                // reported as BadRequest with an empty body.
                if (webEx.Response == null)
                {
                    Log.Error("WebException did not return a response");
                    result = string.Empty;
                    return HttpStatusCode.BadRequest;
                }
                // For an error response the body, status and headers are passed back, so callers
                // can read the service's JSON error, for example with a 401.
                using (var responseStream = webEx.Response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        try
                        {
                            using (var reader = new System.IO.StreamReader(responseStream))
                            {
                                result = reader.ReadToEnd();
                                var httpWebResponse = webEx.Response as HttpWebResponse;
                                if (httpWebResponse != null)
                                {
                                    var statusCode = httpWebResponse.StatusCode;
                                    foreach (var key in httpWebResponse.Headers.Keys)
                                    {
                                        responseHeaders[(string)key] = httpWebResponse.Headers[(string)key];
                                    }
                                    Log.Error("Failed to get data from Zatar. StatusCode={0}, ResponseText={1}", statusCode, result);
                                    return statusCode;
                                }
                                else
                                {
                                    // A response that is not an HTTP response falls through to the
                                    // BadRequest fallback at the end.
                                    Log.Error("Did not receive a response from the WebException");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex, "Failed to read HTTP Response error");
                        }
                    }
                    else
                    {
                        Log.Error("Did not receive a response stream from the WebException");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception, such as a malformed URL, also ends in the BadRequest
                // fallback.
                Log.Exception(ex, "Failed to get data from Zatar, and did not receive a WebException");
            }
            result = string.Empty;
            return HttpStatusCode.BadRequest;
        }

        /// <summary>
        /// Send raw POST or PUT data.
        /// </summary>
        /// <param name="url">URL with complete query string</param>
        /// <param name="method">Method: POST or PUT</param>
        /// <param name="data">Data to send</param>
        /// <param name="httpResponseString">Response text from Zatar, or empty string if the call fails</param>
        /// <returns>HTTP status code of the response, or BadRequest if no response was received</returns>
        private HttpStatusCode SendData(string url, string method, string data, out string httpResponseString)
        {
            // Drops the response headers for callers that need only the status and body.
            return SendData(url, method, data, out httpResponseString, out var responseHeaders);
        }

        /// <summary>
        /// Send raw POST or PUT data.
        /// </summary>
        /// <param name="url">URL with complete query string</param>
        /// <param name="method">Method: POST or PUT</param>
        /// <param name="data">Data to send</param>
        /// <param name="httpResponseString">Response text from Zatar, or empty string if the call fails</param>
        /// <param name="responseHeaders"></param>
        /// <returns>HTTP status code of the response, or BadRequest if no response was received</returns>
        private HttpStatusCode SendData(string url, string method, string data, out string httpResponseString, out Dictionary<string, string> responseHeaders)
        {
            Log.Trace("SendData URL={0}, METHOD={1}", UrlWithoutQuery(url), method);
            httpResponseString = string.Empty;
            responseHeaders = new Dictionary<string, string>();

            // The payload is sent as UTF-8 bytes to match the charset declared in the content type
            // header.
            byte[] bytePayload = Encoding.UTF8.GetBytes(data);

            Log.Trace("SendData byte length={0}", bytePayload.Length);
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Accept = ACCEPT_HEADER_VALUE;
                webRequest.ContentType = CONTENT_TYPE_HEADER_VALUE;
                webRequest.Method = method;
                // The body must be written and the request stream closed before GetResponse is
                // called, or the request cannot be sent.
                using (var writer = new System.IO.BinaryWriter(webRequest.GetRequestStream()))
                {
                    writer.Write(bytePayload);
                    writer.Flush();
                    writer.Close();
                }

                var webResponse = (HttpWebResponse)webRequest.GetResponse();
                if (webResponse != null)
                {
                    Log.Trace("Got a response");
                    using (var stream = new System.IO.StreamReader(webResponse.GetResponseStream()))
                    {
                        httpResponseString = stream.ReadToEnd();
                    }

                    foreach (var key in webResponse.Headers.Keys)
                    {
                        responseHeaders[(string)key] = webResponse.Headers[(string)key];
                    }
                    return webResponse.StatusCode;
                }
                else
                {
                    Log.Error("Did not receive a response");
                }
            }
            catch (WebException webEx)
            {
                Log.Exception(webEx, "Failed to send data to Zatar");
                if (webEx.Response == null)
                {
                    Log.Error("WebException did not return a response");
                    httpResponseString = string.Empty;
                    return HttpStatusCode.BadRequest;
                }
                using (var responseStream = webEx.Response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        try
                        {
                            using (var reader = new System.IO.StreamReader(responseStream))
                            {
                                httpResponseString = reader.ReadToEnd();
                                // Here the response is cast directly; a response that is not HTTP
                                // throws inside the inner try and ends in the BadRequest fallback.
                                var webResponse = (HttpWebResponse)webEx.Response;
                                var statusCode = webResponse.StatusCode;
                                foreach (var key in webResponse.Headers.Keys)
                                {
                                    responseHeaders[(string)key] = webResponse.Headers[(string)key];
                                }
                                Log.Error("Failed to post data to Zatar. StatusCode={0}, ResponseText={1}", statusCode, httpResponseString);
                                return statusCode;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex, "Failed to read HTTP Response error");
                        }
                    }
                    else
                    {
                        Log.Error("Did not get a response stream");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to post data to Zatar, and did not receive a WebException");
            }
            // Reached after any handled failure, so callers see an empty body and BadRequest
            // whenever no usable HTTP response was read.
            httpResponseString = string.Empty;
            return HttpStatusCode.BadRequest;
        }

        #endregion

        #region Private static helper methods

        /// <summary>
        /// Builds the key under which authentication information is cached for an account and its password.
        /// </summary>
        /// <param name="emailAddress">Email address</param>
        /// <param name="password">Zatar password</param>
        /// <returns></returns>
        private static string AuthenticationCacheKey(string emailAddress, string password)
        {
            // The password is hashed with HMAC-SHA256 under a random per-process secret, so the
            // cache key never holds the password itself; a null password is hashed as empty.
            using (var hmac = new HMACSHA256(_authenticationCacheKeySecret))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty));
                // The key is the email as given, a newline and the 44-character Base64 of the
                // 32-byte hash, so emails differing only in letter case give separate entries.
                return emailAddress + "\n" + Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Creates the per-process secret used to derive authentication cache keys.
        /// </summary>
        /// <returns></returns>
        private static byte[] CreateAuthenticationCacheKeySecret()
        {
            // 32 random bytes from the cryptographic generator; a new secret is drawn each time
            // the process starts, so keys are comparable only within one process.
            byte[] secret = new byte[32];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(secret);
            }
            return secret;
        }

        /// <summary>
        /// Returns the URL without its query string, so that tokens are not written to the log.
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns></returns>
        private static string UrlWithoutQuery(string url)
        {
            if (string.IsNullOrEmpty(url) || url.IndexOf('?') < 0)
            {
                return url;
            }
            return url.Substring(0, url.IndexOf('?'));
        }

        /// <summary>
        /// Converts Zatar time to .NET DateTime.
        /// Zatar returns UTC time.
        /// </summary>
        /// <param name="zatarTime">Zatar timestamp</param>
        /// <returns></returns>
        private static DateTime ZatarTimestampToDateTime(long zatarTime)
        {
            try
            {
                DateTime convertedDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // .Net interprets a tick differently than Java
                // 1 .Net tick = 100 nanoseconds
                // 1 Java tick = 1 millisecond
                long dotNetTicks = zatarTime * 10000;
                // A value of 1000 adds 10,000,000 ticks, one second after the epoch; the DateTime
                // built from raw ticks has an unspecified kind even though its value is UTC.
                convertedDateTime = new DateTime(convertedDateTime.Ticks + dotNetTicks);
                Log.Trace("ZatarTime={0}, DateTime={1}", zatarTime, convertedDateTime.ToString());
                return convertedDateTime;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to convert {0} to valid DateTime", zatarTime);
            }
            // Tick counts outside the DateTime range throw, and the caller then gets one hour from
            // now instead.
            return DateTime.UtcNow.AddHours(1);
        }

        /// <summary>
        /// Converts an HTTP header time into a .Net DateTime object
        /// </summary>
        /// <param name="headerValue"></param>
        /// <returns></returns>
        private static DateTime HttpHeaderTimeToDotNetDateTime(string headerValue)
        {
            // The initial value is overwritten by TryParseExact in both outcomes.
            DateTime d1 = DateTime.Now;
            // "R" is the RFC 1123 pattern used by HTTP headers, with a day name, day, month, year,
            // time and GMT; AssumeUniversal plus ToUniversalTime yields a UTC result.
            if (DateTime.TryParseExact(headerValue, "R",
                CultureInfo.InvariantCulture.DateTimeFormat,
                DateTimeStyles.AssumeUniversal, out d1))
            {
                return d1.ToUniversalTime();
            }
            else
            {
                Log.Error("Failed to convert {0} into valid DateTime.", headerValue);
                // An unparseable header gives one hour from now, the same fallback used elsewhere
                // when no expiry is known.
                return DateTime.UtcNow.AddHours(1);
            }
        }

        #endregion

        #region Private static constants

        /// <summary>
        /// Requests and responses are both declared as UTF-8 JSON, matching how SendData encodes
        /// the payload.
        /// </summary>
        private const string ACCEPT_HEADER_VALUE = "application/json;charset=utf-8";
        private const string CONTENT_TYPE_HEADER_VALUE = "application/json;charset=utf-8";
        /// <summary>
        /// The service address; the app setting ZatarApiUrl replaces it.
        /// </summary>
        private static readonly string API_URL = ConfigurationManager.AppSettings["ZatarApiUrl"] ?? "https://api.zatar.com/v1";
        /// <summary>
        /// The resource IDs used by IsAuthenticationTokenValid are appended to this address as an
        /// extra path segment.
        /// </summary>
        private static readonly string AUTHENTICATE_URL = API_URL + "/authentokens";
        /// <summary>
        /// In each template the token is the last placeholder, so UrlWithoutQuery strips it along
        /// with the rest of the query string.
        /// </summary>
        private static readonly string GET_WORLDS_URL = API_URL + "/worlds?token={0}";
        private static readonly string PUT_AVATAR_URL = API_URL + "/worlds/{0}/avatars/{1}?token={2}";
        private static readonly string GET_JOBSTATUS_URL = API_URL + "/worlds/{0}/avatars/{1}/jobs/{2}?token={3}";
        /// <summary>
        /// Placeholders are the world ID and then the token; the fields list limits the returned
        /// attributes to those the printer code reads.
        /// </summary>
        private static readonly string GET_AVATARS_URL = API_URL + "/worlds/{0}/avatars?token={1}&fields=Model,Type,Name,Location,Manufacturer";

        #endregion

        #region Private static members

        /// <summary>
        /// Created once when the static fields are initialized and used for every cache key
        /// afterwards.
        /// </summary>
        private static readonly byte[] _authenticationCacheKeySecret = CreateAuthenticationCacheKeySecret();
        /// <summary>
        /// Shared by all instances in the process; this class only adds or replaces entries, keyed
        /// by AuthenticationCacheKey.
        /// </summary>
        private static ConcurrentDictionary<string, ZatarAuthenticationInformation> _cachedAuthenticationTokens = new ConcurrentDictionary<string, ZatarAuthenticationInformation>();
        /// <summary>
        /// Keyed by the service's job ID and shared across instances and accounts, so any instance
        /// that polls a job ID sees and extends the same history.
        /// </summary>
        private static ConcurrentDictionary<string, List<ZatarPrintJobStatus>> _zatarPrintJobStatusHistory = new ConcurrentDictionary<string, List<ZatarPrintJobStatus>>();

        #endregion
    }
}
