using System;
using System.Linq;
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace AppMobile.Tests
{
    /// <summary>The client's jobs as a user does them: the real App and pages on the phone stand-in, against BackendApi.</summary>
    [Collection("phone")]
    public class ClientJobs
    {
        /// <summary>
        /// Injected by xUnit as the collection fixture, so every test here talks to the same server
        /// URL.
        /// </summary>
        readonly Backend backend;

        public ClientJobs(Backend backend) { this.backend = backend; }

        /// <summary>
        /// Fails the test unless the current dialog is an alert, so callers can read its fields
        /// directly.
        /// </summary>
        static AlertArguments Alert(Phone.Phone phone) => Assert.IsType<AlertArguments>(phone.Dialog);

        [Fact]
        public void VersionCheck_outdated_blocks_login_current_lets_it_go_on()
        {
            // 0.9.0 is below the required version, so the update alert appears as soon as the app
            // starts.
            var phone = backend.Launch("0.9.0");
            Assert.Equal("Update required!", Alert(phone).Title);
            phone.Do("Download");
            Assert.Contains(phone.Opened, u => u.EndsWith("app.apk"));
            // A login attempt while outdated brings the same alert back instead of reaching the
            // menu.
            Backend.LogIn(phone, "lmartin", "guide1");
            Assert.Equal("Update required!", Alert(phone).Title);
            phone.Do("Download");
            Assert.IsType<LoginPage>(phone.Page);

            phone = backend.Launch("1.0");   // the minimum 1.0.0, its last part left out
            Assert.Null(phone.Dialog);
            Backend.LogIn(phone, "lmartin", "guide1");
            Assert.IsType<MenuPage>(phone.Page);
        }

        [Fact]
        public void LogIn_needs_both_fields_rejects_a_wrong_password_and_opens_the_menu()
        {
            var phone = backend.Launch();
            var login = phone.Find<Button>("btnLogin");
            phone.Do("type UserName lmartin");
            // A password of only spaces keeps Login disabled, so blank-looking input counts as
            // missing.
            phone.Do("type Password    ");
            Assert.False(login.IsEnabled);

            phone.Do("type Password nope");
            phone.Do("tap btnLogin");
            // The alert text is the backend's reply to the wrong password.
            Assert.Equal("Incorrect password.", Alert(phone).Message);
            phone.Do("Ok");
            Assert.IsType<LoginPage>(phone.Page);

            phone.Do("type Password guide1");
            phone.Do("tap btnLogin");
            Assert.Null(phone.Dialog);
            Assert.Empty(phone.Popups);
            Assert.IsType<MenuPage>(phone.Page);
        }

        [Fact]
        public void Terms_cancel_returns_to_login_accept_is_recorded_and_opens_the_menu()
        {
            // pgirard has not yet accepted the terms, so logging in stops at the terms popup.
            var phone = backend.LogIn("pgirard", "guide2");
            Assert.IsType<PopUpTerms>(Assert.Single(phone.Popups));
            phone.Do("tap btnNotAccept");
            Assert.Empty(phone.Popups);
            Assert.IsType<LoginPage>(phone.Page);

            // The login fields keep their values after the cancel, so tapping Login again shows
            // the terms once more.
            phone.Do("tap btnLogin");
            phone.Do("tap btnAccept");
            Assert.Null(phone.Dialog);
            Assert.Empty(phone.Popups);
            Assert.IsType<MenuPage>(phone.Page);

            // On a fresh launch there is no popup, which shows the acceptance was stored on the
            // backend and not in the phone.
            phone = backend.LogIn("pgirard", "guide2");
            Assert.Empty(phone.Popups);
            Assert.IsType<MenuPage>(phone.Page);
        }

        [Fact]
        public void Menu_each_button_opens_its_page()
        {
            var phone = backend.LogIn("lmartin", "guide1");
            var pages = new (string button, Type page)[]
            {
                ("btGuestsSellOptionals", typeof(ReferencesGuestsByDatePage)), ("PENDING PAYMENTS", typeof(PendingReferencesSelect)),
                ("GUIDE OPTIONALS", typeof(GuideOptionalsPage)), ("TRANSFERS", typeof(TransfersPage)), ("OPTIONALS", typeof(OptionalsPage)),
                ("SCAN BAGS", typeof(HotelsPage)), ("btVouchers", typeof(VouchersMealsPage)),
            };
            foreach (var (button, page) in pages)
            {
                phone.Do("tap " + button);
                Assert.IsType(page, phone.Page);
                while (phone.Dialog is AlertArguments a) phone.Do(a.Cancel ?? a.Accept);
                phone.Do("back");
                Assert.IsType<MenuPage>(phone.Page);
            }
        }

        /// <summary>Varios.CheckResponse over ErrorMessageDAO: a page's error keyword is alerted and reported,
        /// any other reply is success; hidden (luggage) messages still count as errors.</summary>
        [Fact]
        public void CheckResponse_alerts_error_keywords_and_passes_other_replies()
        {
            var phone = backend.Launch();
            var page = phone.Page;
            var varios = new Varios(new RestWebApiService(backend.Url));
            var contact = new Contact { IDContact = -1, NickName = "tester" };
            // The starting values are the opposite of the expected results, so each assert proves
            // CheckResponse actually returned that value.
            bool error = false, upgrade = true, luggage = false;

            // The call goes through `phone.Run`, so the alert it raises is captured as the phone's
            // dialog.
            phone.Run(() => error = varios.CheckResponse("{\"Message\":\"Incorrect password.\"}", "login", "Login", page, null, contact));
            Assert.True(error);
            Assert.Equal(("Error", "Incorrect password."), (Alert(phone).Title, Alert(phone).Message));
            phone.Do("Ok");

            // An upgrade notice is not an error for GetConfiguration, so the call returns false
            // and shows nothing.
            phone.Run(() => upgrade = varios.CheckResponse("Please upgrade the app to version 1.0.0.", "login", "GetConfiguration", page, null, contact));
            phone.Run(() => luggage = varios.CheckResponse("formatException", "main", null, page, new FormatException(), contact));
            Assert.False(upgrade);
            Assert.True(luggage);
            // The luggage error returned true without showing anything, so no dialog is left open.
            Assert.Null(phone.Dialog);
        }
    }
}
