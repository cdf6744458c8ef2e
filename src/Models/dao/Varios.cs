/*
 * Shared helpers for pages: accent stripping, role parsing from JSON, email format checks and the
 * central error path. CheckResponse asks ErrorMessageDAO to classify an error text for a page and
 * hides the loading dialog. When the result is not "ok", it fills in a keyword, emails a report
 * through the injected IRestWebApiService and shows an alert on the main thread. The public
 * CheckResponse overloads all funnel into the full one. ControledException and UnexpectedException
 * differ only in whether an exception object is passed on, and that choice sets the report's
 * subject and body.
 */
using AppMobile.RestWebService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;

namespace AppMobile.Models.dao
{
    public class Varios
    {
        /// <summary>
        /// Injected web API client; here it is used only to send error report emails.
        /// </summary>
        IRestWebApiService service;

        public Varios(IRestWebApiService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Replaces only lowercase acute and grave vowels with plain letters, so "canción" becomes
        /// "cancion" while "Á", "ñ" and "ü" pass through unchanged.
        /// </summary>
        public string specialCharsFormat(string goal)
        {
            if (goal.Contains("á"))
                goal = goal.Replace("á", "a");
            if (goal.Contains("à"))
                goal = goal.Replace("à", "a");
            if (goal.Contains("é"))
                goal = goal.Replace("é", "e");
            if (goal.Contains("è"))
                goal = goal.Replace("è", "e");
            if (goal.Contains("í"))
                goal = goal.Replace("í", "i");
            if (goal.Contains("ì"))
                goal = goal.Replace("ì", "i");
            if (goal.Contains("ó"))
                goal = goal.Replace("ó", "o");
            if (goal.Contains("ò"))
                goal = goal.Replace("ò", "o");
            if (goal.Contains("ú"))
                goal = goal.Replace("ú", "u");
            if (goal.Contains("ù"))
                goal = goal.Replace("ù", "u");
            return goal;

        }

        /// <summary>
        /// Report path for errors signalled by a message alone; with no exception object,
        /// LogExceptionEmail writes the controlled-error subject and body.
        /// </summary>
        private void ControledException(string error, string webServiceName, Contact c, string methodName, string filePath)
        {
            Exception ex = null;
            LogExceptionEmail(error, webServiceName, ex, c, methodName, filePath);
        }
        /// <summary>
        /// Report path with an exception; no web service name is passed, and the body lists the
        /// exception's message, stack trace and source instead.
        /// </summary>
        private void UnexpectedException(string error, Exception ex, Contact c, string methodName, string filePath)
        {
            LogExceptionEmail(error, null, ex, c, methodName, filePath);
        }
        private void LogExceptionEmail(string error, string webServiceName, Exception ex, Contact c, string methodName, string filePath)
        {
            //exception parameters for email subject and body
            string subject = "";
            string body = "";
            string aux1 = "";
            string nickName = c.IDContact.ToString();
            // IDContact -1 marks a call with no known contact, as made by the two-page
            // CheckResponse overload. The report then names the contact by NickName, which also
            // replaces the numeric ID as the nickName argument.
            if (c.IDContact != -1)
            {
                aux1 = "CONTACT: " + c.FirstName + " " + c.LastName + " (" + c.IDContact.ToString() + ")" + Environment.NewLine;
            }
            else
            {
                aux1 = "CONTACT NICKNAME: " + c.NickName + Environment.NewLine;
                nickName = c.NickName;
            }
            if (ex == null)
            {
                // Without a service name this stays a bare newline, leaving an empty line in the
                // body where the service line would be.
                string auxWs1 = Environment.NewLine ?? "";
                if (webServiceName != null)
                    auxWs1 = "WEBSERVICE CALLED: " + webServiceName + Environment.NewLine;

                subject = "APP CONTROLED ERROR";
                body = "ERROR: " + error + Environment.NewLine +
                        auxWs1 +
                        "METHOD: " + methodName + Environment.NewLine +
                        "CLASS: " + filePath + Environment.NewLine +
                        aux1;
            }
            else
            {
                subject = "APP UNEXPECTED ERROR";
                body = "ERROR: " + error + Environment.NewLine +
                        "ERROR MESSAGE: " + ex.Message + Environment.NewLine +
                        "ERROR STACKTRACE: " + ex.StackTrace + Environment.NewLine +
                        "ERROR SOURCE: " + ex.Source + Environment.NewLine +
                        "METHOD: " + methodName + Environment.NewLine +
                        "CLASS: " + filePath + Environment.NewLine +
                        aux1;
            }

            // The contact ID is sent as text, -1 included, next to the nickName chosen above.
            service.LogExceptionEmail(subject, body, c.IDContact.ToString(), nickName);
        }

        /// <summary>
        /// Shortcut with no web service name and no exception; keyWord still fills the message
        /// placeholder.
        /// </summary>
        public bool CheckResponse(string error, string page, Page invokerPage,
            Contact c, string keyWord)
        {
            return CheckResponse(error, page, null, invokerPage, null, c, keyWord);
        }

        /// <summary>
        /// Form for calls made without a contact at hand: errors are reported under IDContact -1.
        /// </summary>
        public bool CheckResponse(string error, string page, string webServiceName, Page invokerPage,
            [CallerMemberName] string methodName = null, [CallerFilePath] string filePath = null)
        {
            return CheckResponse(error, page, webServiceName, invokerPage, null, new Contact { IDContact = -1 }, null, methodName, filePath);
        }

        /// <summary>
        /// Returns true when an error was found and handled, and false when the classified message
        /// is "ok". ex is typed object and is cast to Exception, so a value of another type throws
        /// InvalidCastException.
        /// </summary>
        public bool CheckResponse(string error, string page, string webServiceName, Page invokerPage, object ex,
            Contact c, string keyWord = null,
            [CallerMemberName] string methodName = null, [CallerFilePath] string filePath = null)
        {
            // The result is read as three strings (title, message and button text), matching
            // DisplayAlert's title, message and cancel arguments below.
            string[] res = ErrorMessageDAO.getInstance().checkMessage(error, page);
            // The dialog is hidden before the ok test, so any loading indicator also closes on
            // success.
            UserDialogs.Instance.HideLoading();

            if (res[1].Equals("ok"))
                return false;

            // Swaps @NameOptional in the message for keyWord in place through the ref parameter;
            // for example, "Invalid @NameOptional" with keyWord "email" becomes "Invalid email".
            if (keyWord != null)
                CheckKeyWords(ref res[1], keyWord);

            // The report is emailed before the alert is queued, and it uses the final,
            // keyword-filled message.
            if (ex == null)
                ControledException(res[1], webServiceName, c, methodName, filePath);
            else
                UnexpectedException(res[1], (Exception)ex, c, methodName, filePath);

            //done in an async war due tu DisplayAlert must be called on the main thread
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Messages that contain "luggage" are reported by email but not shown to the user.
                if (!res[1].Contains("luggage"))
                    await invokerPage.DisplayAlert(res[0], res[1], res[2]);

            });

            return true;
        }

        /// <summary>
        /// The return value mirrors the ref result; the caller above relies on the ref update.
        /// </summary>
        private string CheckKeyWords(ref string errorMsg, string keyWord)
        {
            if (errorMsg.Contains("@NameOptional"))
                errorMsg = errorMsg.Replace("@NameOptional", keyWord);

            return errorMsg;
        }

        /// <summary>
        /// Turns rolType integers from the first "Roles" property into enum values; for example,
        /// {"Roles":[{"rolType":2},{"rolType":5}]} yields [(RolType)2, (RolType)5]. A missing or
        /// empty Roles gives an empty list.
        /// </summary>
        public static List<RolTypes.RolType> GetRolTypesOfJson(JObject json) {
            List<RolTypes.RolType> rList = new List<RolTypes.RolType>();
            foreach (JProperty prop in json.Children().ToList())
            {
                if (prop.Name == "Roles")
                {
                    if (!prop.HasValues)
                        break;

                    // A JProperty's only child is its value, here the roles array; the inner loop
                    // then walks each object in it.
                    foreach (JToken children in prop.Children().ToList())
                    {
                        foreach (var child in children)
                        {
                            //pasarlo a ese listado Enum
                            List<JProperty> rolist = child.Children<JProperty>().ToList();
                            JProperty r = rolist.FirstOrDefault(x => x.Name == "rolType");
                            // int.Parse throws FormatException if rolType is not an integer, while
                            // any integer casts to the enum without a range check.
                            int roltype = int.Parse(r.Value.ToString());
                            rList.Add((RolTypes.RolType)roltype);
                        }
                    }
                    break;
                }
            }
            return rList;
        }

        public bool IsValidEmail(string email)
        {
            // Blank or whitespace input counts as valid.
            if (string.IsNullOrWhiteSpace(email))
                return true;

            Match match = Regex.Match(email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
            bool isValid = false;
            if (match.Success)
                isValid = true;

            return isValid;
        }
    }
}
