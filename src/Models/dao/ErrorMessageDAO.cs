/*
 * Translates a raw error text into the title, message and image that a page shows in its error
 * dialog. One shared instance is reached through getInstance. checkMessage lower-cases the input,
 * chooses a rule set by page name, and tests known substrings in a fixed order, so the first match
 * wins. Each constant below is either already lower case or lowered at the point of comparison. A
 * message of "ok" means no known error matched; an unknown page name returns three empty strings.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;

namespace AppMobile.Models.dao
{
    class ErrorMessageDAO
    {
        /// <summary>
        /// Matched inside the lowered text. Because "formatexception" also contains this word, the
        /// more specific test must come first.
        /// </summary>
        public const string exceptionError = "exception";
        /// <summary>
        /// Written in mixed case, so it is lowered where it is compared.
        /// </summary>
        public const string formatException = "formatException";
        public const string noPrice = "no_price";
        /// <summary>
        /// Compared against the lowered text, so "TimeOut" or "TIMEOUT" in the raw error also
        /// match.
        /// </summary>
        public const string timeOut = "timeout";
        /// <summary>
        /// The whole sentence, including the final period, must appear for this rule to match.
        /// </summary>
        public const string emptyFields = "please do not leave empty fields.";
        /// <summary>
        /// Lowered for the comparison but returned in its original casing as the dialog text.
        /// </summary>
        public const string incorrectUserName = "Incorrect username.";
        /// <summary>
        /// Already lower case with its period, so it is compared as it is.
        /// </summary>
        public const string incorrectPassword = "incorrect password.";
        /// <summary>
        /// Lowered to "idprovider:-1" before the substring test on the login page.
        /// </summary>
        public const string idProvider = "idProvider:-1";
        /// <summary>
        /// The underscore is literal; "connection error" with a space does not match.
        /// </summary>
        public const string connectionError = "connection_error";
        public const string incorrectPermissions = "incorrect permissions";
        public const string couldNotBe = "could not be";
        public const string contactAdministrator = "contact with an administrator";
        /// <summary>
        /// This constant and the next two are one-word markers tested only on the GuideTPV and Cash
        /// pages.
        /// </summary>
        public const string emailWrong = "emailwrong";
        public const string emptyCountry = "emptycountry";
        public const string emptyCreditCard = "emptycreditcardtype";
        /// <summary>
        /// Triggers the branch that pulls an optional's name out of the comma-separated original
        /// text.
        /// </summary>
        public const string quotationTypeAge = "does not have the quotation type by age";
        /// <summary>
        /// Matches any text containing these letters, for example "Password is wrong", which the
        /// login page then shows verbatim.
        /// </summary>
        public const string wrong = "wrong";
        /// <summary>
        /// On the login page, text containing this phrase is shown verbatim.
        /// </summary>
        public const string accessForbidden = "can not access";

        /// <summary>
        /// Holds the one shared instance, created on the first getInstance call.
        /// </summary>
        private static ErrorMessageDAO instance;


        /// <summary>
        /// Private, so instances come only from getInstance.
        /// </summary>
        private ErrorMessageDAO() { }

        /// <summary>
        /// Creates the instance lazily on the first call and returns the same object on every later
        /// call.
        /// </summary>
        public static ErrorMessageDAO getInstance()
        {
            if (instance == null)
            {
                instance = new ErrorMessageDAO();
            }
            return instance;
        }

        /// <summary>
        /// Returns an array holding title, message and image name, in that order. errorMessage must
        /// not be null, because it is lowered first. The page name is matched exactly and
        /// case-sensitively, so "Main" matches no case and leaves all three entries empty.
        /// </summary>
        public string[] checkMessage(string errorMessage, string page)
        {
            string title = "";
            string message = "";
            string image = "";
            // Result returned when the page name matches no case below.
            string[] toRet = { "", "", "" };
            // Lowered copy used for every substring test; branches that echo errorMessage return
            // its original casing.
            string toCompare = errorMessage.ToLower();
            switch (page)
            {
                // Login has the longest chain, and order decides the result: a text containing
                // both "timeout" and "wrong" reports a time out.
                case "login":
                    title = "Error";
                    // The image slot is "Ok" for every rule except the format-exception rule of
                    // the main page, which uses "error.png".
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(emptyFields))
                    {
                        message = "Please do not leave empty fields.";
                    }
                    else if (toCompare.Contains(wrong))
                    {
                        message = errorMessage;
                    }
                    else if (toCompare.Contains(incorrectUserName.ToLower()))
                    {
                        message = incorrectUserName;

                    }
                    else if (toCompare.Contains(incorrectPassword))
                    {
                        message = "Incorrect password.";
                    }
                    else if (toCompare.Contains(accessForbidden))
                    {
                        message = errorMessage;
                    }
                    else if (toCompare.Contains(idProvider.ToLower()))
                    {
                        message = "You are not authorized to use this application.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(incorrectPermissions))
                    {
                        message = "You do not have permission to access the app.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // The terms popup recognises only time out, connection error and the generic
                // exception.
                case "popupTerms":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Menu recognises only the generic exception, so even a time out text yields "ok".
                case "Menu":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Hotels uses the common three-rule chain: time out, then connection error, then
                // exception.
                case "hotels":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Main adds a format-exception rule that has its own image.
                case "main":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(formatException.ToLower()))
                    {
                        message = "This luggage does not correspond with the selected hotel.";
                        image = "error.png";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Same three-rule chain as hotels.
                case "ReferencesGuestsByDate":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Adds two price rules after the common three. A price text that also contains
                // "exception" therefore reports an unexpected error instead.
                case "ReferenceGuestsOptionals":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else if(toCompare.Contains(noPrice))
                    {
                        // The returned text keeps the "@NameOptional" token unchanged.
                        message = "The price of the optional @NameOptional could not be recovered. Please, contact an administrator.";
                    }
                    else if (toCompare.Contains(quotationTypeAge))
                    {
                        // The optional's name is the second comma-separated part of the original
                        // text, left untrimmed, so the text needs at least one comma. For example,
                        // "x, Tour A, y" gives " Tour A", which puts a double space after
                        // "optional".
                        string[] words = errorMessage.Split(',');
                        message = "The price of the optional " + words[1] + " could not be recovered. Please, contact an administrator.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // The guest summary uses the common three-rule chain.
                case "OptionalsByGuestSummary":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // GuideTPV tests the e-mail syntax and the empty country and card type selectors
                // between the time out and connection error tests.
                case "GuideTPV":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(emailWrong))
                    {
                        message = "Email syntax is wrong.";
                    }
                    else if (toCompare.Contains(emptyCountry))
                    {
                        message = "Country selector is empty because we could not fill it out. Please connect to a network and reload this screen.";
                    }
                    else if (toCompare.Contains(emptyCreditCard))
                    {
                        message = "Credit card type selector is empty because we could not fill it out. Please connect to a network and reload this screen.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Cash uses the same rules and wording as GuideTPV.
                case "Cash":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(emailWrong))
                    {
                        message = "Email syntax is wrong.";
                    }
                    else if (toCompare.Contains(emptyCountry))
                    {
                        message = "Country selector is empty because we could not fill it out. Please connect to a network and reload this screen.";
                    }
                    else if (toCompare.Contains(emptyCreditCard))
                    {
                        message = "Credit card type selector is empty because we could not fill it out. Please connect to a network and reload this screen.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Same three-rule chain as hotels.
                case "guideOptionals":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Transfers use the same three-rule chain.
                case "transfers":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Same three-rule chain again.
                case "optionalsPage":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Meal vouchers add a rule that passes through any text asking the user to contact
                // an administrator.
                case "vouchersMeals":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else if(toCompare.Contains(contactAdministrator))
                    {
                        // Returned verbatim, in its original casing.
                        message = errorMessage;
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // The selection step has rules identical to vouchersMeals.
                case "vouchersMealsSelect":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else if(toCompare.Contains(contactAdministrator))
                    {
                        message = errorMessage;
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // The view step keeps only the common three rules.
                case "vouchersMealsView":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // The send step also passes through texts containing "could not be" unchanged;
                // they are tested after the generic exception rule.
                case "vouchersMealsSend":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else if(toCompare.Contains(couldNotBe))
                    {
                        message = errorMessage;
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
                // Pending references use the common three-rule chain.
                case "pendingReferencesSelect":
                    title = "Error";
                    image = "Ok";
                    if (toCompare.Contains(timeOut))
                    {
                        message = "Time Out exceeded.";
                    }
                    else if (toCompare.Contains(connectionError))
                    {
                        message = "There was an error connecting to the system. Make sure you are connected to the network or try again later.";
                    }
                    else if (toCompare.Contains(exceptionError))
                    {
                        message = "Unexpected error.";
                    }
                    else
                        message = "ok";
                    toRet[0] = title;
                    toRet[1] = message;
                    toRet[2] = image;
                    break;
            }
            // Each matched case has filled all three slots before its break.
            return toRet;
        }


    }
}
