/*
 * Wraps one shared HttpClient to make blocking JSON calls to the application's server and turn the
 * replies into Result<T> objects. Each verb method follows the same path: return a synthetic
 * timeout result if the network is flagged as down, expand a relative path through MakeUrl, send
 * the request and wait for it, deserialize the body, record the success, and on code
 * "login.000000" hand off to DoLoginWhenSessionTimeout. That method logs the employee back in and
 * replays the call once with token checking turned off. The token is a default header on the
 * shared client, so ResetToken, RemoveToken and a token header returned to Post change it for
 * every later call. HandleErrorMessage maps result codes to dialogs or window actions.
 */
using System;
using System.Data.SQLite;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using RenlaDex.result;
using RenlaDex.system.model;
using RenlaDex.confirm.window;
using RenlaDex.login.model;
using RenlaDex.app;
using RenlaDex.login.window;
using RenlaDex.shift.service;
using RenlaDex.employee.model;
using RenlaDex.common.cache;
using RenlaDex.common.interval;

namespace RenlaDex.common {
    internal static class ByHttpClient {
        /// <summary>
        /// The one client used by every call; headers put in DefaultRequestHeaders, including the
        /// token, go out with every request from every method here.
        /// </summary>
        private static readonly HttpClient HttpClient;
        /// <summary>
        /// Code used when a body cannot be parsed or parses to null, so callers can tell it apart
        /// from the "RequestTimeout" code that TimeoutResult produces.
        /// </summary>
        private static string UnknownErrorCode;

        /// <summary>
        /// Runs once, before first use of the class. After the 10-second timeout the send task ends
        /// canceled, and the verb methods treat that the same as a network failure.
        /// </summary>
        static ByHttpClient() {
            HttpClient = new HttpClient();
            UnknownErrorCode = "0000";
            
            HttpClient.Timeout = TimeSpan.FromSeconds(10);
            HttpClient.DefaultRequestHeaders.Add("sc", "7");
			HttpClient.DefaultRequestHeaders.Add("v", "P132");
		}

        /// <summary>
        /// Remove comes first because Add on an existing name appends a second value instead of
        /// replacing it. Exceptions, such as an invalid header value, are only logged. If Remove
        /// succeeded and Add threw, the client is left with no token at all.
        /// </summary>
        public static void ResetToken(string token) {
            try {
                HttpClient.DefaultRequestHeaders.Remove("token");
                HttpClient.DefaultRequestHeaders.Add("token", token);
            }
            catch (Exception ex) {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds per-request headers on top of the client defaults; a null or empty dictionary adds
        /// nothing. The values go into request.Headers, so a content header name such as
        /// Content-Type would throw here instead of being applied.
        /// </summary>
        private static void SetDefaultHeader(HttpRequestMessage request ,Dictionary<string, string> headers) {
            if (headers != null && headers.Count > 0) {
                foreach (KeyValuePair<string, string> pair in headers) {
                    request.Headers.Add(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// True only for the three listed sync codes; a null result gives false.
        /// </summary>
        public static bool IsSyncError<T>(Result<T> result) {
            if (result != null && (result.Code == "sync.000000" || result.Code == "sync.000001" || result.Code == "sync.000002")) {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns silently when either result or owner is null. Codes are checked in the order
        /// shown. Any code not listed, including a success code, falls to the last branch and shows
        /// result.Message, so callers pass only failed results.
        /// </summary>
        public static void HandleErrorMessage<T>(Result<T> result, Window owner, bool shadowInOwner = false) {

            if (result == null || owner == null) {
                return;
            }

            if (result.Code == "RequestTimeout") {
                new MessageWindow("网络异常！", false, false, owner, MessageType.Info).ShowDialog(shadowInOwner, true);
            }
            else if (result.Code == "sync.000000") {
                new MessageWindow("操作失败  请重新操作！", false, false, owner, MessageType.Error).ShowDialog(shadowInOwner, true);
            }
            else if (result.Code == "session.000000") {
                try {
                    // This dialog always passes false for the shadow flag, whatever shadowInOwner
                    // says.
                    new MessageWindow("会话失效  请重新登录！", false, false, owner, MessageType.Info).ShowDialog(false, true);
                    new RenlaDex.login.window.LoginWindow().Show();
                    // The ClearUtils flags tell which main window is open; the Sh window is
                    // checked first, so it wins if both flags are set.
                    if (ClearUtils.IsShWindowOn) {
                        ShMainWindow.Current.DoLogoutAndClose();
                    }
                    else if (ClearUtils.IsGhWindowOn) {
                        GhMainWindow.Current.DoLogoutAndClose();
                    }
                }
                catch (Exception ex) {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            }
            else if (result.Code == "account_clear.000001") {
                // No dialog is shown for this code; the open window clears data itself, and on the
                // login window the user is sent back to tenant login.
                try {
                    if (ClearUtils.IsShWindowOn) {
                        ShMainWindow.Current.ClearDataAndRestart();
                    }
                    else if (ClearUtils.IsGhWindowOn) {
                        GhMainWindow.Current.ClearDataAndRestart();
                    }
                    else if (ClearUtils.IsLoginWindowOn) {
                        LoginWindow.Current.ClearAndShowTenantLogin();
                    }
                }
                catch (Exception ex) {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            }
            else {
                new MessageWindow(result.Message, false, false, owner, MessageType.Info).ShowDialog(shadowInOwner, true);
            }
        }

        /// <summary>
        /// Builds the "RequestTimeout" result that HandleErrorMessage answers with the network
        /// dialog. The shared NetWorkStatus flag is cleared only while a main window is open and
        /// the caller asks for it. The verb methods always ask when offline, but after a failed
        /// send they ask only for URLs on the configured server, so a failing absolute URL
        /// elsewhere does not mark the server unreachable.
        /// </summary>
        private static Result<T> TimeoutResult<T>(bool resetNetworkStatus) {
            Result<T> result = new Result<T>() { Code = "RequestTimeout", Message = "网络异常！" };

            if(((ClearUtils.IsShWindowOn || ClearUtils.IsGhWindowOn) && resetNetworkStatus)) {
                TimeInterval.GetInstance().NetWorkStatus = false;
            }

            return result;
        }

        /// <summary>
        /// Unlike Get, this method records no last_request_time, adds no per-request headers and
        /// does not re-login on "login.000000". It still sends whatever default headers the client
        /// holds.
        /// </summary>
        public static Result<T> GetWithoutToken<T>(string url) {

            // The connectivity check happens before any request is built; when offline, the
            // timeout result is returned and the status flag is cleared.
            if (!NetWorkStatus.IsConnect) {
                return TimeoutResult<T>(true);
            }

            url = MakeUrl(url);

            Task<HttpResponseMessage> response = HttpClient.GetAsync(url);
            // WaitAny blocks the calling thread until the task ends and does not throw for a
            // faulted or canceled task, which is why the task state is checked next instead of
            // catching an exception.
            Task.WaitAny(response);

            if (response.IsCanceled || response.IsFaulted) {
                return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
            }

            HttpResponseMessage result = response.Result;
            // The body is read whatever the HTTP status, so an error status with a JSON body still
            // becomes a normal Result. Reading also blocks through .Result.
            string resultString = result.Content.ReadAsStringAsync().Result;

            Result<T> obj;
            try {
                obj = JsonConvert.DeserializeObject<Result<T>>(resultString);
                // A successful parse marks the network as up again, undoing an earlier
                // TimeoutResult.
                TimeInterval.GetInstance().NetWorkStatus = true;
            }
            catch (Exception ex) {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
                obj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return obj;
            }

            // A body of "null" or an empty body deserializes to null without throwing, so it is
            // caught here instead of in the catch block.
            if (obj == null) {
                obj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return obj;
            }

            return obj;
        }

        /// <summary>
        /// Pass isCheckToken as false to stop the re-login step; DoLoginWhenSessionTimeout does
        /// this for its replay so a second "login.000000" is returned as is instead of looping.
        /// </summary>
        public static Result<T> Get<T>(string url, Dictionary<string, string> headers = null, bool isCheckToken = true) {

            if (!NetWorkStatus.IsConnect) {
                return TimeoutResult<T>(true);
            }

            url = MakeUrl(url);

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            SetDefaultHeader(request, headers);

            Task<HttpResponseMessage> response = HttpClient.SendAsync(request);
            Task.WaitAny(response);

            if (response.IsCanceled || response.IsFaulted) {
                return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
            }

            HttpResponseMessage result = response.Result;
            string resultString = result.Content.ReadAsStringAsync().Result;

            Result<T> obj;
            try {
                obj = JsonConvert.DeserializeObject<Result<T>>(resultString);
                TimeInterval.GetInstance().NetWorkStatus = true;
                // Stores the time of the last successful exchange, formatted from TimeInterval's
                // clock.
                SystemParam.Set("last_request_time", TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception ex) {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
                obj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return obj;
            }

            if (obj == null) {
                obj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return obj;
            }

            if (obj.Code == "login.000000" && isCheckToken) {
                // A GET has no body, so null is passed as the object to replay.
                return DoLoginWhenSessionTimeout<T>(url, null, headers, "GET");
            }

            return obj;
        }

        /// <summary>
        /// Later requests go out without a token until ResetToken is called again.
        /// </summary>
        public static void RemoveToken() {
            HttpClient.DefaultRequestHeaders.Remove("token");
        }

        /// <summary>
        /// Same flow as Get with a JSON body. Post also adopts a token header that the server
        /// returns.
        /// </summary>
        public static Result<T> Post<T>(string url, object obj, Dictionary<string, string> headers = null, bool isCheckToken = true) {

            if (!NetWorkStatus.IsConnect) {
                return TimeoutResult<T>(true);
            }

            url = MakeUrl(url);

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            // A null obj still produces an empty body with a JSON content type.
            request.Content = GenerateHttpContent(obj);

            SetDefaultHeader(request, headers);

            Task<HttpResponseMessage> response = HttpClient.SendAsync(request);
            Task.WaitAny(response);

            if (response.IsCanceled || response.IsFaulted) {
                return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
            }

            HttpResponseMessage httpResponse = response.Result;
            IEnumerable<string> headersSetByApi;
            bool hasLoginHeader = httpResponse.Headers.TryGetValues("token", out headersSetByApi);

            // When the reply carries a token header, a logout POST is started without waiting for
            // it, and then the returned value replaces the client's default token.
            if (hasLoginHeader) {
                string logoutUrl = "/tenant/logout";
                SendWithoutResponse(logoutUrl, null, "POST");
                foreach (string value in headersSetByApi) {
                    try {
                        HttpClient.DefaultRequestHeaders.Remove("token");
                        HttpClient.DefaultRequestHeaders.Add("token", value);
                    }
                    catch (Exception ex) {
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }
                    // Only the first value of the header is used.
                    break;
                }
            }

            string resultString = httpResponse.Content.ReadAsStringAsync().Result;

            Result<T> httpObj;
            try {
                // With NullValueHandling.Ignore, JSON nulls leave the Result's properties at their
                // initial values instead of overwriting them.
                httpObj = JsonConvert.DeserializeObject<Result<T>>(resultString, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                TimeInterval.GetInstance().NetWorkStatus = true;
                SystemParam.Set("last_request_time", TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception ex) {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
                httpObj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return httpObj;
            }

            if (httpObj == null) {
                httpObj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return httpObj;
            }

            if (httpObj.Code == "login.000000" && isCheckToken) {
                return DoLoginWhenSessionTimeout<T>(url, obj, headers, "POST");
            }

            return httpObj;
        }

        /// <summary>
        /// Same as Post, but a token header in the response is ignored.
        /// </summary>
        public static Result<T> Put<T>(string url, object obj, Dictionary<string, string> headers = null, bool isCheckToken = true) {

            if (!NetWorkStatus.IsConnect) {
                return TimeoutResult<T>(true);
            }

            url = MakeUrl(url);

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, url);
            request.Content = GenerateHttpContent(obj);

            SetDefaultHeader(request, headers);

            Task<HttpResponseMessage> response = HttpClient.SendAsync(request);
            Task.WaitAny(response);

            if (response.IsCanceled || response.IsFaulted) {
                return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
            }

            HttpResponseMessage result = response.Result;
            string resultString = result.Content.ReadAsStringAsync().Result;

            Result<T> httpObj;
            try {
                httpObj = JsonConvert.DeserializeObject<Result<T>>(resultString, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                TimeInterval.GetInstance().NetWorkStatus = true;
                SystemParam.Set("last_request_time", TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception ex) {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
                httpObj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return httpObj;
            }

            if (httpObj == null) {
                httpObj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return httpObj;
            }

            if (httpObj.Code == "login.000000" && isCheckToken) {
                return DoLoginWhenSessionTimeout<T>(url, obj, headers, "PUT");
            }

            return httpObj;
        }

        public static Result<T> Patch<T>(string url, object obj, Dictionary<string, string> headers = null, bool isCheckToken = true) {

            if (!NetWorkStatus.IsConnect) {
                return TimeoutResult<T>(true);
            }

            url = MakeUrl(url);

            // The method is built from its name string and then sent like the other verbs.
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), url);
            request.Content = GenerateHttpContent(obj);

            SetDefaultHeader(request, headers);

            Task<HttpResponseMessage> response = HttpClient.SendAsync(request);
            Task.WaitAny(response);

            if (response.IsCanceled || response.IsFaulted) {
                return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
            }

            HttpResponseMessage result = response.Result;
            string resultString = result.Content.ReadAsStringAsync().Result;

            Result<T> httpObj;
            try {
                httpObj = JsonConvert.DeserializeObject<Result<T>>(resultString, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                TimeInterval.GetInstance().NetWorkStatus = true;
                SystemParam.Set("last_request_time", TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception ex) {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
                httpObj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return httpObj;
            }

            if (httpObj == null) {
                httpObj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return httpObj;
            }

            if (httpObj.Code == "login.000000" && isCheckToken) {
                return DoLoginWhenSessionTimeout<T>(url, obj, headers, "PATCH");
            }

            return httpObj;
        }

        /// <summary>
        /// Unlike most clients, this sends a JSON body with DELETE; a null obj gives an empty body.
        /// </summary>
        public static Result<T> Delete<T>(string url, object obj, Dictionary<string, string> headers = null, bool isCheckToken = true) {

            if (!NetWorkStatus.IsConnect) {
                return TimeoutResult<T>(true);
            }

            url = MakeUrl(url);

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, url);
            request.Content = GenerateHttpContent(obj);

            SetDefaultHeader(request, headers);

            Task<HttpResponseMessage> response = HttpClient.SendAsync(request);
            Task.WaitAny(response);

            if (response.IsCanceled || response.IsFaulted) {
                return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
            }

            string resultString = response.Result.Content.ReadAsStringAsync().Result;

            Result<T> httpObj;
            try {
                httpObj = JsonConvert.DeserializeObject<Result<T>>(resultString, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                TimeInterval.GetInstance().NetWorkStatus = true;
                SystemParam.Set("last_request_time", TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception ex) {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
                httpObj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return httpObj;
            }

            if (httpObj == null) {
                httpObj = new Result<T>() { Code = UnknownErrorCode, Message = "连接异常！" };
                return httpObj;
            }

            if (httpObj.Code == "login.000000" && isCheckToken) {
                return DoLoginWhenSessionTimeout<T>(url, obj, headers, "DELETE");
            }

            return httpObj;
        }

        /// <summary>
        /// Sends and forgets. There is no connectivity check, the tasks are never awaited, and the
        /// reply and any errors are dropped. Methods other than the four listed, such as "PUT",
        /// send nothing.
        /// </summary>
        public static void SendWithoutResponse(string url, object obj = null, string method = "POST") {

            url = MakeUrl(url);

            switch (method) {
                case "POST":
                    HttpClient.PostAsync(url, GenerateHttpContent(obj));
                    break;
                case "GET":
                    HttpClient.GetAsync(url);
                    break;
                case "PATCH":
                    HttpRequestMessage patchMessage = new HttpRequestMessage(new HttpMethod("PATCH") , url);
                    patchMessage.Content = GenerateHttpContent(obj);
                    HttpClient.SendAsync(patchMessage);
                    break;
                case "DELETE":
                    HttpRequestMessage delMessage = new HttpRequestMessage(new HttpMethod("DELETE"), url);
                    delMessage.Content = GenerateHttpContent(obj);
                    HttpClient.SendAsync(delMessage);
                    break;
            }
        }

        /// <summary>
        /// Example: "shift/upload" becomes GetUrl() + "/api/shift/upload". A URL starting with
        /// "http" in any case, which covers "https", is returned unchanged. A null url throws.
        /// </summary>
        private static string MakeUrl(string url) {

            if (url.ToLower().StartsWith("http")) {
                return url;
            }
            else {
                if (!url.StartsWith("/")) {
                    url = "/" + url;
                }
                return SystemParam.GetUrl() + "/api" + url;
            }
        }

        /// <summary>
        /// Same expansion as MakeUrl, but against the base from GetCommonUrl.
        /// </summary>
        public static string MakeClientLoginUrl(string url) {
            if (url.ToLower().StartsWith("http")) {
                return url;
            }
            else {
                if (!url.StartsWith("/")) {
                    url = "/" + url;
                }
                return SystemParam.GetCommonUrl() + "/api" + url;
            }
        }

        /// <summary>
        /// A string is sent as it is and taken to be JSON already. Other objects are serialized
        /// with camelCase names, indentation, null properties left out and dates as year-month-day
        /// plus 24-hour time with no zone.
        /// </summary>
        private static HttpContent GenerateHttpContent(object obj) {
            string content = "";
            if (obj != null) {
                if (obj is string) {
                    content = (string)obj;
                }
                else {
                    content = JsonConvert.SerializeObject(obj, Formatting.Indented,
                         new JsonSerializerSettings {
                             ContractResolver = new CamelCasePropertyNamesContractResolver(),
                             DateFormatString = "yyyy'-'MM'-'dd' 'HH':'mm':'ss",
                             NullValueHandling = NullValueHandling.Ignore
                         });
                }
            }

            // StringContent would be labeled text/plain, so the content type is replaced with
            // application/json and charset utf-8.
            HttpContent httpContent = new StringContent(content);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
            return httpContent;
        }


        /// <summary>
        /// Logs in again with the stored tenant credentials and the employee of the current mode,
        /// then replays the original call once. Any failure is turned into a code that
        /// HandleErrorMessage knows.
        /// </summary>
        private static Result<T> DoLoginWhenSessionTimeout<T>(string url, object obj,  Dictionary<string, string> headers , string method) {


            TenantAuth tenantAuth = new TenantAuth();
            string employeeCode;


            // The login mode selects which cached employee code is used; with neither mode set,
            // the call fails with code "2" without contacting the server.
            if(LoginWindow.CurrentMode == Constants.ShMode) {
                employeeCode = ParamCacheUtils.Get("sh_employee_code", "t_system_param");
            }
            else if(LoginWindow.CurrentMode == Constants.GhMode) {
                employeeCode = ParamCacheUtils.Get("gh_employee_code", "t_system_param");
            }
            else {
                return new Result<T>() { Code = "2", Message = "未登录！" };
            }

            // The employee's password is read from the local SQLite table; only the first matching
            // row is used, and no match ends with code "2".
            List<Employee> employees = SqliteHelper.Instance.Query<Employee>(Constants.AutoMode, "select * from t_employee where employee_code = @employeeCode", new SQLiteParameter[] { new SQLiteParameter("@employeeCode", employeeCode) });
            if (employees == null || employees.Count == 0) {
                return new Result<T>() { Code = "2", Message = "账户异常  请重新登录！" };
            }
            Employee employee = employees[0];

            tenantAuth.Username = SystemParam.Get("username");
            tenantAuth.Password = SystemParam.Get("password");
            tenantAuth.EmployeeCode = employeeCode;
            tenantAuth.EmployeePassword = employee.Password;
            // The device value is "P@" followed by the stored mac parameter.
            tenantAuth.Device ="P@" + SystemParam.Get("mac");

            // isCheckToken is false so a "login.000000" from the login call itself cannot recurse.
            // Because this goes through Post, a token header on the login reply is installed
            // before the replay below.
            Result<TenantLoginRes> matchLoginResult = ByHttpClient.Post<TenantLoginRes>("/tenant/client/employee/login", tenantAuth, null, false);
            // "1" is treated as a successful login.
            if (matchLoginResult.Code == "1") {

                Action action = () => {
                    ShiftService.UploadShift();
                };
                // The shift upload runs on the thread pool and is not awaited, so the replay does
                // not wait for it.
                Task.Run(action);
                TenantLoginRes res = matchLoginResult.Data;

                // login_time is set only when it is empty; the login response's time is used
                // first, otherwise the server's SysTime.
                string loginTime = SystemParam.Get("login_time");
                if (string.IsNullOrWhiteSpace(loginTime)) {
					SystemParam.Set("login_time", (res != null && !string.IsNullOrWhiteSpace(res.LoginTime)) ? res.LoginTime : matchLoginResult.SysTime);
				}

				// The replay passes false for isCheckToken, so at most one re-login happens per
				// original call.
				switch (method) {
                    case "GET":
                        return Get<T>(url, headers, false);
                    case "POST":
                        return Post<T>(url, obj, headers ,false );
                    case "PATCH":
                        return Patch<T>(url , obj , headers, false);
                    case "DELETE":
                        return Delete<T>(url , obj ,headers, false);
                    case "PUT":
                        return Put<T>(url , obj , headers ,false);
                }

                // Reached only for a method name not in the switch; the caller gets a Result with
                // no code or message set.
                return new Result<T>();

            }
            else if (matchLoginResult.Code == "account_clear.000001") {
                // Passed on so HandleErrorMessage runs the clear-data path.
                return new Result<T>() { Code = "account_clear.000001", Message = "账户已清空  请重新登录！" };
            }
            else {
                // Any other login failure is reported as an expired session, which
                // HandleErrorMessage answers by sending the user back to the login window.
                return new Result<T>() { Code = "session.000000", Message = "会话失效  请重新登录！" };
            }
        }

    }
}
