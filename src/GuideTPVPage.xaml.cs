/*
 * Collects payment details for a sale reference and submits it as a sale. The constructor starts
 * filling the pickers: the adult list comes from the caller, while countries and credit card types
 * come from the web service. When Pay is tapped, checkViews validates the entries and has
 * GetInfoUI copy the selections and text into refSale, which is then sent with MakeSale. Every
 * failure is routed through Varios.CheckResponse, whose boolean result is kept in the shared
 * checkRes field and decides whether each step stops early.
 */
using Acr.UserDialogs;
using AppMobile.Models;
using AppMobile.Models.dao;
using static AppMobile.Models.dao.CreditCardTypes;
using AppMobile.RestWebService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GuideTPVPage : ContentPage
	{
        /// <summary>
        /// Filled in by GetInfoUI and the pay handler, then passed whole to MakeSale, so the
        /// caller's object is changed in place.
        /// </summary>
        private ReferenceSales refSale;
        /// <summary>
        /// Page key passed to every CheckResponse call, so reported errors can be traced to this
        /// page.
        /// </summary>
        private string pageError = "GuideTPV";
        List<AppMobile.Models.Clients> adults;
        List<AppMobile.Models.Country> countries;
        List<AppMobile.Models.CreditCard> creditCards;
        AppMobile.Models.Contact contact;
        ErrorResponse errMsg = new ErrorResponse();
        ErrorMessageDAO errorMessageDAO;
        /// <summary>
        /// Shared result of the latest CheckResponse call. When it is true, each caller returns
        /// instead of continuing.
        /// </summary>
        bool checkRes;
        Dictionary<string, object> paramsService = new Dictionary<string, object>();
        IRestWebApiService service;

        public GuideTPVPage (ReferenceSales refSale, List<AppMobile.Models.Clients> adults, AppMobile.Models.Contact contact, IRestWebApiService service)
		{
            try
            {
                InitializeComponent();
                this.refSale = refSale;
                this.service = service;

                this.adultLabel.Text = this.adultLabel.Text = "Select adult";
                this.countryLabel.Text = this.countryLabel.Text = "Select country";
                this.creditCardTypeLabel.Text = "Select credit card type";

                this.adults = adults;
                this.contact = contact;

                errorMessageDAO = ErrorMessageDAO.getInstance();
                checkRes = false;

                // fillPickers is async void and not awaited, so the constructor finishes and
                // clears the entries below while countries and card types are still loading.
                fillPickers();

                this.emailEntry.Text = "";
                this.addressEntry.Text = "";
                this.cityEntry.Text = "";
                this.postalCodeEntry.Text = "";
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MenuPage(contact, service));
        }

        /// <summary>
        /// Validation runs on the UI thread; checkViews reads entry and picker state and returns a
        /// status key such as "emailWrong" or "ok".
        /// </summary>
        async void OnButtonPayClicked(object sender, EventArgs args)
        {
            try
            {
                string res = "";
                UserDialogs.Instance.ShowLoading("Checking fields", MaskType.Black);
                res = checkViews();
                if (res == "") { return; }
                // CheckResponse receives the status key from checkViews, such as "emailWrong".
                // Only a false result lets the flow go on to the confirmation dialog.
                checkRes = new Varios(service).CheckResponse(res, pageError, null, this, null, contact, null);
                if (checkRes) { return; }
                UserDialogs.Instance.HideLoading();
                bool isToConfirm = await DisplayAlert("It's almost done!", "Are you sure to proceed with payment?", "Yes", "No");
                if (isToConfirm)
                {
                    UserDialogs.Instance.ShowLoading("Confirming optionals", MaskType.Black);
                    string wsName = "MakeSale";
                    // The staff id is stamped onto the reference just before sending, so it always
                    // matches the logged-in contact.
                    this.refSale.idStaff = contact.IDContact;
                    string buildSale = await service.MakeSale(contact.IDContact.ToString(), this.refSale);
                    checkRes = new Varios(service).CheckResponse(buildSale, pageError, wsName, this, null, contact, null);
                    if (checkRes) { return; }
                    UserDialogs.Instance.HideLoading();
                    await DisplayAlert("Info", "Successful confirmation!", "Ok");
                    // An empty date sends the user to the pending references list, and any other
                    // value opens the guests-by-date page for that date. A null date would throw
                    // here and reach the catch below.
                    if (refSale.date.Equals(""))
                    {
                        await Navigation.PushAsync(new PendingReferencesSelect(contact, this.service));
                    }
                    else
                    {
                        await Navigation.PushAsync(new ReferencesGuestsByDatePage(contact, refSale.date, this.service));
                    }
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Builds the display list in the same order as adults, so GetInfoUI can map a chosen name
        /// back to its guest. The first adult is preselected.
        /// </summary>
        private void fillAdultsPicker()
        {
            try
            {
                List<string> names = new List<string>();
                foreach (var adult in this.adults)
                {
                    names.Add(adult.Names);
                }
                adultPicker.ItemsSource = names;
                adultPicker.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Opens the loading indicator that fillCreditCardTypePicker later hides, because the two
        /// run back to back from fillPickers.
        /// </summary>
        private async Task fillCountriesPicker()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Loading data", MaskType.Black);
                List<string> names = new List<string>();
                string wsName = "GetCountries";
                
                String res = await service.GetCountries();
                checkRes = new Varios(service).CheckResponse(res, pageError, wsName, this, null, contact, null);
                // If the country call failed, the picker keeps a null ItemsSource, and checkViews
                // later reports this as "emptyCountry".
                if (checkRes) { return; }

                this.countries = JsonConvert.DeserializeObject<List<Country>>(res);
                foreach (Country country in this.countries)
                {
                    names.Add(country.CountryDesc);
                }
                this.countryPicker.ItemsSource = names;

                wsName = "GetReference";
                // idReferenceParent is nullable, and .Value throws when it has no value. That
                // exception ends up in the catch below.
                string jsonCoutry = await service.GetReference(this.refSale.idReferenceParent.Value);
                checkRes = new Varios(service).CheckResponse(jsonCoutry, pageError, wsName, this, null, contact, null);
                if (checkRes) { return; }

                JObject jObject = JObject.Parse(jsonCoutry);
                List<JToken> childrens = jObject.Children().ToList();
                int idCountry = -1;
                string countryDesc = "";

                idCountry = int.Parse(jObject["IDCountry"].ToString());
                countryDesc = jObject["CountryDesc"].ToString();

                Country paxCountry = new Country();
                paxCountry.IDCountry = idCountry;
                paxCountry.CountryDesc = countryDesc;
                // The default country is chosen by its description string, because the picker
                // holds strings, not Country objects. It takes effect only if that text appears in
                // the list just loaded.
                countryPicker.SelectedItem = paxCountry.CountryDesc;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Card types are loaded after countries, and the list is kept in creditCards so GetInfoUI
        /// can turn the chosen description back into an id.
        /// </summary>
        private async Task fillCreditCardTypePicker()
        {
            try
            {
                List<string> names = new List<string>();
                string wsName = "GetCreditCardTypes";

                string res = await service.GetCreditCardTypes();
                checkRes = new Varios(service).CheckResponse(res, pageError, wsName, this, null, contact, null);
                if (checkRes) { return; }

                this.creditCards = JsonConvert.DeserializeObject<List<CreditCard>>(res);
                foreach (CreditCard creditCard in this.creditCards)
                {
                    names.Add(creditCard.Card_Type_Desc);
                }
                this.creditCardTypePicker.ItemsSource = names;
                // Preselecting index 0 means a card type is always chosen once the list loads.
                this.creditCardTypePicker.SelectedIndex = 0;
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Runs the adult fill first, then awaits countries and then card types one after the
        /// other, so the loading indicator opens and closes around both service calls.
        /// </summary>
        private async void fillPickers()
        {
            try
            {
                this.fillAdultsPicker();
                await this.fillCountriesPicker();
                await this.fillCreditCardTypePicker();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Maps each picker's display text back to an id by matching it against the loaded lists.
        /// With duplicate names, Find returns the first match. With no match, Find returns null and
        /// the property access throws, which is caught below.
        /// </summary>
        private void GetInfoUI()
        {
            try
            {
                int? indiceActor = adults.Find(
                                item => item.Names == adultPicker.SelectedItem.ToString()).IdGuest;
                this.refSale.idGuest = indiceActor;

                int? idCountry;
                Country country = countries.Find(
                                item => item.CountryDesc == countryPicker.SelectedItem.ToString());
                idCountry = country.IDCountry;
                this.refSale.idCountry = idCountry;

                // First() throws when no card description matches. The matched ID_Card_Type is
                // cast to the CreditCards enum stored on the reference.
                this.refSale.creditCard = (CreditCards)(from item in this.creditCards
                                                        where item.Card_Type_Desc == this.creditCardTypePicker.SelectedItem.ToString()
                                                        select item).First().ID_Card_Type;
                // Text is trimmed before storing. The constructor sets these entries to "", so
                // Trim has a value to work on.
                this.refSale.email = emailEntry.Text.Trim();
                this.refSale.address = addressEntry.Text.Trim();
                this.refSale.city = cityEntry.Text.Trim();
                this.refSale.postalCode = postalCodeEntry.Text.Trim();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first problem. For example, a bad email
        /// returns "emailWrong" even if both pickers are empty.
        /// </summary>
        private string checkViews()
        {
            try
            {
                if (!new Varios(service).IsValidEmail(this.emailEntry.Text.Trim()))
                {
                    return "emailWrong";
                }
                // A null ItemsSource means the country fill never reached its assignment because
                // of an early return or an exception.
                if (this.countryPicker.ItemsSource == null)
                {
                    return "emptyCountry";
                }
                if (this.creditCardTypePicker.ItemsSource == null)
                {
                    return "emptyCreditCardType";
                }
                // GetInfoUI reports its own exceptions and sets checkRes, so "" is returned when
                // copying the fields into refSale failed partway.
                checkRes = false;
                GetInfoUI();
                if (checkRes) { return ""; }
                return "ok";
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
            // Reached only after an exception, and the empty result makes the pay handler return
            // at once.
            return "";
        }
    }
}
