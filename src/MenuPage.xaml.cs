/*
 * Main menu for a contact. Each button handler pushes a new page built with the same contact and
 * web service. The constructor adjusts two button captions once the XAML has loaded. Every handler
 * catches exceptions from building or navigating to its page and passes them to
 * Varios.CheckResponse under the "Menu" page tag, keeping the result in checkRes. The bag-scanning
 * button leads to HotelsPage, whose menu button pushes a fresh MenuPage rather than returning to
 * this one.
 */
using AppMobile.Models;
using System;
using AppMobile.Models.dao;
using Xamarin.Forms;
using AppMobile.RestWebService;

namespace AppMobile
{
    public partial class MenuPage : ContentPage
    {
        ErrorMessageDAO errorMessageDAO;
        bool checkRes;
        Contact contact;
        IRestWebApiService service;
        /// <summary>
        /// Page tag passed to CheckResponse so it can tell which page reported the exception.
        /// </summary>
        private string pageError = "Menu";

        public MenuPage(Contact contact, IRestWebApiService service)
        {
            try
            {
                // Must run before the caption edits below, because it creates btVouchers and
                // btGuestsSellOptionals from the XAML.
                InitializeComponent();
                this.service = service;
                BackgroundImage = "background.png";
                this.contact = contact;

                errorMessageDAO = ErrorMessageDAO.getInstance();
                checkRes = false;

                // Turns every "And" in the XAML caption into "&"; a caption such as "Meals And
                // Vouchers" becomes "Meals & Vouchers".
                btVouchers.Text = btVouchers.Text.Replace("And", "&");

                // Adds a second caption line under the text set in XAML.
                btGuestsSellOptionals.Text = btGuestsSellOptionals.Text + "\n(SELL OPTIONALS)";
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        async void OnButtonGuestsClicked(object sender, EventArgs args)
        {
           try {
                // An empty string is passed as the guests page's second argument.
                await Navigation.PushAsync(new ReferencesGuestsByDatePage(contact, "", service));
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }
        async void OnButtonPendingPaymentsClicked(object sender, EventArgs args)
        {
            try
            {
                await Navigation.PushAsync(new PendingReferencesSelect(contact, service));
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }
        async void OnButtonGuideOptionalsClicked(object sender, EventArgs args)
        {
            try
            {
                await Navigation.PushAsync(new GuideOptionalsPage(contact, service));
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }
        async void OnButtonTransfersClicked(object sender, EventArgs args)
        {
            try
            {
                await Navigation.PushAsync(new TransfersPage(contact, service));
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        async void OnButtonOptionalsClicked(object sender, EventArgs args)
        {
            try
            {
                await Navigation.PushAsync(new OptionalsPage(contact, service));
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        async void OnButtonScanBagsClicked(object sender, EventArgs args)
        {
            try
            {
                // Opens the hotels page; its OnAppearing loads the hotel list for the date
                // currently in its picker.
                await Navigation.PushAsync(new HotelsPage(contact, service));
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        async void OnButtonMealsVouchersClicked(object sender, EventArgs args)
        {
            try
            {
                await Navigation.PushAsync(new VouchersMealsPage(contact, service));
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

    }
}
