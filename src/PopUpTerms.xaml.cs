/*
 * Shows a popup with the agency's data-protection terms for one contact and lets the user open the
 * website, accept or cancel. The constructor sets up the opening and closing animation and fills
 * in all the texts, and the button handlers then drive the flow. Accepting sends the contact's ID
 * to the web service and passes the reply to Varios.CheckResponse. Only when that call returns
 * false does the page close the popup and replace the app's main page with the menu. Every
 * override and handler catches exceptions and sends them to the same CheckResponse call, with
 * "exception" as the response and pageError as the page name.
 */
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace AppMobile
{
    public partial class PopUpTerms : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Page identifier sent with every CheckResponse call made from this popup.
        /// </summary>
        private string pageError = "popupTerms";
        private Contact contact;
        private ErrorResponse errMsg = new ErrorResponse();
        private Dictionary<string, object> paramsService = new Dictionary<string, object>();
        private ErrorMessageDAO errorMessageDAO;
        /// <summary>
        /// Holds the last CheckResponse result. Only btnAccept_Clicked reads it, and there a true
        /// value stops the move to the menu.
        /// </summary>
        private bool checkRes;
        /// <summary>
        /// Web service client supplied by the caller. It is also handed to each Varios instance and
        /// to the MenuPage created after acceptance.
        /// </summary>
        IRestWebApiService service;

        public PopUpTerms(Contact contact,IRestWebApiService service)
        {
            try
            {
                InitializeComponent();
                this.service = service;
                errorMessageDAO = ErrorMessageDAO.getInstance();
                this.contact = contact;

                // Animación
                var animation = new Rg.Plugins.Popup.Animations.ScaleAnimation
                {
                    PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                    PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                    ScaleIn = 1.2,
                    ScaleOut = 0.8,
                    DurationIn = 400,
                    DurationOut = 800,
                    EasingIn = Easing.BounceIn,
                    EasingOut = Easing.CubicOut,
                    HasBackgroundAnimation = false
                };
                // Assigning the page's Animation property applies the scale-and-move effect above
                // when the popup opens (400 ms) and when it closes (800 ms).
                Animation = animation;

                // Pone todos los textos
                lblTitle.Text = "At Sample Travel Agency we treat the information you provide us in order to provide them with a quality service and be able to perform billing. The data provided will be kept as long as the commercial relationship is maintained or during the years necessary to comply with the legal obligations. The data will not be transferred to third parties except in cases where there is a legal obligation. You have the right to access your personal data, correct inaccurate data or request its deletion when the data is no longer necessary. I also request your authorization to offer products and services related to those requested and to retain you as a customer." + Environment.NewLine +"You can check them on our website.";
                btnWebsite.Text = "Check Website";
                btnAccept.Text = "I Accept";
                btnNotAccept.Text = "Cancel";
            }
            catch (Exception e)
            {
                // Here service is the constructor parameter, so it is available even if
                // InitializeComponent threw before the field was set. In that case this.contact is
                // still null in the report.
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, this.contact);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The base result is returned unchanged. If it throws, the exception is reported
                // and false is returned.
                return base.OnBackButtonPressed();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
                return false;
            }
        }

        // ### Para que no se le pueda clickar fuera del popup
        protected override bool OnBackgroundClicked()
        {
            try
            {
                return false;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
                return false;
            }

        }

        /* #################### Botones #################### */
        private void btnWebsite_Clicked(object sender, EventArgs e)
        {
            try
            {
                Device.OpenUri(new Uri("https://www.sampletravel.example"));
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        private async void btnAccept_Clicked(object sender, EventArgs e)
        {
            try
            {
                paramsService.Clear();
                string wsName = "UpdateAcceptedTermsContact";
                // Web Service
                string response = await this.service.UpdateAcceptedTermsContact(contact.IDContact.ToString());

                checkRes = new Varios(service).CheckResponse(response, pageError, wsName, this, null, contact);

                // A true result from CheckResponse leaves the popup open on the terms, while false
                // is treated as success.
                if (checkRes == true) { return; }
                else
                {
                    // The popup is removed first, then the main page is replaced by a new
                    // NavigationPage rooted at MenuPage, which discards the previous navigation
                    // stack.
                    await Navigation.PopPopupAsync();
                    Application.Current.MainPage = new NavigationPage(new MenuPage(contact, service));
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        private void btnNotAccept_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Cancel only closes the popup. Nothing is sent to the service, and the user stays
                // on the page underneath.
                Navigation.PopPopupAsync();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }
    }
}
