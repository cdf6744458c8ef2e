/*
 * Implements a login screen that first asks the server whether the installed version may still be
 * used and then signs the user in. OnAppearing runs IsAppUpdated, which sends the platform name
 * and local version to GetConfiguration. If the reply contains "upgrade", it clears isUpdated,
 * keeps the reply as the message and opens a platform-specific download link. The login button
 * reads isUpdated and, while it is false, repeats that alert instead of calling login. Caught
 * exceptions and server error replies are handed to Varios.CheckResponse, and the TextChanged
 * handlers enable the button only when both fields hold non-blank text.
 */
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using static AppMobile.Models.dao.RolTypes;
using Acr.UserDialogs;

namespace AppMobile
{
    public partial class LoginPage : ContentPage
    {
        ErrorMessageDAO errorMessageDAO;
        /// <summary>
        /// Starts true, so login is allowed until a version check sees an "upgrade" reply. A reply
        /// flagged by CheckResponse leaves the previous value in place.
        /// </summary>
        bool isUpdated = true;
        string updateMessage = string.Empty;
        bool checkRes;
        IRestWebApiService service;
        /// <summary>
        /// Placeholder contact (IDContact -1, nickname "beforeLogin") passed to CheckResponse
        /// before any real contact exists; login later overwrites its NickName with the typed user
        /// name.
        /// </summary>
        Contact c = new Contact();
        ErrorResponse errMsg = new ErrorResponse();
        string pageError = "login";

        private const string iOS = "iOS";
        private const string Android = "Android";

        /// <summary>
        /// Default target for the update alert, replaced in IsAppUpdated on Android and iOS; on any
        /// other platform this value stays.
        /// </summary>
        Uri downloadLink = new Uri("https://www.travelapp.example/apps/");

        private List<Rol> rolesList = new List<Rol>();
        private List<RolType> accessRoles = new List<RolType>();

        string appLocalVersion = "";

        public LoginPage(IRestWebApiService service)
        {
            try
            {
                InitializeComponent();
                this.service = service;
                // Both fields start as empty strings rather than null, because each TextChanged
                // handler calls Trim on the other field's Text.
                UserName.Text = "";
                Password.Text = "";
                errorMessageDAO = ErrorMessageDAO.getInstance();
                checkRes = false;
                c.IDContact = -1;
                c.NickName = "beforeLogin";

                BackgroundImage = "background.png";

                // The version reported by the platform service is both shown on screen and sent to
                // the server in the update check.
                appLocalVersion = DependencyService.Get<ILocalVersion>().GetLocalVersion();

                VersionLocal.Text = "Version " + appLocalVersion;
            }
            catch (Exception exc)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, exc, c);
            }
        }

        /// <summary>
        /// Verifica la versión de la aplicación.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // The check runs on every appearance, so returning to this page re-evaluates
                // isUpdated.
                await IsAppUpdated();
            }
            catch (Exception exc)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, exc, c);
            }
        }

        /// <summary>
        /// Función login.
        /// </summary>
        /// <param name="sender">Objeto que manda llamar el evento.</param>
        /// <param name="args">Argumento que recibe el evento.</param>
        private async void OnButtonAccesClicked(object sender, EventArgs args)
        {
            try
            {
                // Login is blocked only after a check has set isUpdated to false.
                if (isUpdated)
                {
                    await login();
                }
                else
                {
                    await DisplayAlert("Update required!", updateMessage, "Download");
                    // The link opens after the user dismisses the alert.
                    Device.OpenUri(downloadLink);
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, c);
            }
        }

        private async Task IsAppUpdated()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Checking for updates", MaskType.Black);

                string error = String.Empty;
                string andVersion = String.Empty;
                string iOSVersion = String.Empty;

                // For example, on Android the server is asked with ("Android", local version) and
                // the download link becomes the .apk address.
                if (Device.RuntimePlatform == Android)
                {
                    andVersion = await service.GetConfiguration(Android, appLocalVersion);

                    // The same reply string serves as the error passed to CheckResponse and, if it
                    // asks for an upgrade, as the text shown to the user.
                    error = andVersion;

                    downloadLink = new Uri("https://travelapp.example/apps/app.apk");
                }
                else if (Device.RuntimePlatform == iOS)
                {
                    iOSVersion = await service.GetConfiguration(iOS, appLocalVersion);

                    error = iOSVersion;

                    downloadLink = new Uri("itms-services://?action=download-manifest&url=https://www.travelapp.example/apps/manifest.plist");
                }

                // If CheckResponse flags the reply, this returns after CheckResponse has hidden the
                // loading mask, and isUpdated keeps its previous value.
                checkRes = new Varios(service).CheckResponse(error, pageError, "GetConfiguration", this);
                if (checkRes)
                    return;

                UserDialogs.Instance.HideLoading();

                // Matching is case-insensitive through ToLower, so a reply such as "Please
                // UPGRADE" sets isUpdated to false.
                if (error.ToLower().Contains("upgrade"))
                {
                    isUpdated = false;
                    updateMessage = error;

                    await DisplayAlert("Update required!", updateMessage, "Download");

                    Device.OpenUri(downloadLink);
                }
                else
                {
                    // Any other reply that CheckResponse did not flag re-enables login.
                    isUpdated = true;
                }

            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, c);
            } // try-catch
        } // Método que verifica si la aplicación esta actualizada o necesita actualización (ejecutado cada vez que el login aparece)

        private async Task login()
        {
            c.NickName = UserName.Text;

            try
            {
                // The service returns a pair: an error string and the contact for this user.
                var resAndContact = await service.Login(UserName.Text, Password.Text);

                var res = resAndContact.Item1; //Empty string if login success else error
                // This local c shadows the field, so the field keeps only the typed nickname; the
                // catch below uses this.c for that reason.
                var c = resAndContact.Item2;

                checkRes = new Varios(service).CheckResponse(res, "login", null, this, null, c);
                if (checkRes)
                    return;

                // Users who have not accepted the terms get the terms popup instead of the menu.
                if (c.AcceptedTerms)
                {
                    // Replacing MainPage removes the login page from navigation, so Back cannot
                    // return to it.
                    Application.Current.MainPage = new NavigationPage(new MenuPage(c, service));
                }
                else
                {
                    await Navigation.PushPopupAsync(new PopUpTerms(c, service));
                }

            }
            catch(Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, this.c);
            }

        }

        private void UserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A field holding only spaces counts as empty; for example, "   " as the user name
            // disables the button.
            if(string.IsNullOrEmpty(((Entry)sender).Text.Trim()) || string.IsNullOrEmpty(Password.Text.Trim()))
            {
                btnLogin.IsEnabled = false;
            }
            else
            {
                btnLogin.IsEnabled = true;
            }
        }

        private void Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Mirrors the user name handler with the two fields swapped.
            if (string.IsNullOrEmpty(((Entry)sender).Text.Trim()) || string.IsNullOrEmpty(UserName.Text.Trim()))
            {
                btnLogin.IsEnabled = false;
            }
            else
            {
                btnLogin.IsEnabled = true;
            }
        }
    }
}
