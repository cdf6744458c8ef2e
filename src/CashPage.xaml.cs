/*
 * A payment page that collects a guest, a country, an email and an address for a reference sale,
 * then submits the sale through the web service. The constructor fills the adult picker from the
 * given list and starts loading the country list and the parent reference's current country
 * without waiting for them. On Pay, checkViews validates the fields and then copies them into
 * refSale through GetInfoUI; after the user confirms, MakeSale is called and the page navigates
 * on. Most steps report failures through Varios.CheckResponse and store its result in the shared
 * checkRes field; a true value makes the current flow stop.
 */
using Acr.UserDialogs;
using AppMobile.Models;
using AppMobile.Models.dao;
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
	public partial class CashPage : ContentPage
	{
        private string pageError = "Cash";
        private ReferenceSales refSale;
        private List<Clients> adults;
        private List<Country> countries;
        private Contact contact;
        private ErrorResponse errMsg = new ErrorResponse();
        private ErrorMessageDAO errorMessageDAO;
        /// <summary>
        /// Holds the last CheckResponse result, where true means an error was already reported.
        /// checkViews resets it before GetInfoUI so that it can tell whether that call failed.
        /// </summary>
        private bool checkRes;
        private Dictionary<string, object> paramsService = new Dictionary<string, object>();
        IRestWebApiService service;

        public CashPage (ReferenceSales refSale, List<Clients> adults, Contact contact, IRestWebApiService service)
		{
			try
			{
                InitializeComponent();
                this.refSale = refSale;
                this.service = service;
                adultLabel.Text = adultLabel.Text = "Select adult";
                countryLabel.Text = countryLabel.Text = "Select country";
                this.adults = adults;
                this.contact = contact;
                this.errorMessageDAO = ErrorMessageDAO.getInstance();
                checkRes = false;
                // fillPickers is async void, so the constructor continues before the countries
                // arrive. countries can still be null when Pay is pressed, and checkViews allows
                // for that.
                fillPickers();
                // Entries start as empty strings so that the Trim calls in checkViews and
                // GetInfoUI never run on a null Text.
                emailEntry.Text = "";
                addressEntry.Text = "";
                cityEntry.Text = "";
                postalCodeEntry.Text = "";
            }
			catch (Exception e)
			{
                // Construction errors are reported with the "exception" code and no web service
                // name.
                checkRes = new AppMobile.Models.dao.Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }
        /// <summary>
        /// Click event of the menu button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event arguments</param>
        private void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MenuPage(contact, service));
        }

        private async void OnButtonPayClicked(object sender, EventArgs args)
        {
            try
            {
                string res = "";
                UserDialogs.Instance.ShowLoading("Checking fields", MaskType.Black);
                // checkViews gives "" once it has reported an exception itself.
                res = checkViews();
                // An empty result means checkViews already reported an exception, so it is not
                // reported a second time.
                if (res == "") { return; }
                // res is one of "emailWrong", "emptyCountry" or "ok" and is passed on as a
                // response code. Only a true result stops the payment.
                checkRes = new Varios(service).CheckResponse(res, pageError, null, this, null, contact, null);

                if (checkRes)
                {
                    return;
                }
                UserDialogs.Instance.HideLoading();
                var userResponse = await DisplayAlert("It's almost done!", "Are you sure to proceed with payment?", "Yes", "No");

                if (userResponse)
                {
                    UserDialogs.Instance.ShowLoading("Confirming optionals",MaskType.Black);
                    string wsName = "MakeSale";
                    // The sale is recorded under the logged-in contact as staff before it is sent.
                    refSale.idStaff = contact.IDContact;
                    string json = await service.MakeSale(contact.IDContact.ToString(), refSale);
                    // The MakeSale name is passed so that a failed response can be linked to this
                    // call.
                    checkRes = new Varios(service).CheckResponse(json, pageError, wsName, this, null, contact, null);

                    if (checkRes)
                    {
                        return;
                    }
                    UserDialogs.Instance.HideLoading();
                    await DisplayAlert("Info", "Successful confirmation!", "Ok");

                    // An empty date leads back to the pending references list. Any other date
                    // opens the guests page for that date.
                    if (refSale.date.Equals(""))
                    {
                        await Navigation.PushAsync(new PendingReferencesSelect(contact, service));
                    }
                    else
                    {
                        await Navigation.PushAsync(new ReferencesGuestsByDatePage(contact, refSale.date, service));
                    }
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Picker items follow the order of adults, and index 0 preselects the first adult. A null
        /// list makes the loop throw, and the catch reports it.
        /// </summary>
        private void fillAdultsPicker()
        {
            try
            {
                List<string> names = new List<string>();
                foreach (Clients client in adults)
                {
                    names.Add(client.Names);
                }
                this.adultPicker.ItemsSource = names;
                this.adultPicker.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null, "fillAdultsPicker");
            }
        }

        /// <summary>
        /// Runs two calls one after the other: first the full country list, then the parent
        /// reference, whose country is preselected. A failed check stops before the second call.
        /// </summary>
        private async Task fillCountriesPicker()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Loading data", MaskType.Black);
                List<string> names = new List<string>();
                //Countries
                string wsName = "GetCountries";
                string response = await service.GetCountries();
                string json = response;
                checkRes = new Varios(service).CheckResponse(json, pageError, wsName, this, null, contact, null, "fillCountriesPicker");

                if (checkRes)
                {
                    return;
                }
                // The parsed list is kept because GetInfoUI and checkViews map the selected
                // description back to a Country.
                countries = JsonConvert.DeserializeObject<List<Country>>(json);
                foreach (Country item in countries)
                {
                    names.Add(item.CountryDesc);
                }
                this.countryPicker.ItemsSource = names;

                //Current country
                wsName = "GetReference";
                // idReferenceParent is nullable, and .Value throws when it has no value. The catch
                // below reports that case.
                string jsonRefSale = await service.GetReference(refSale.idReferenceParent.Value);
                json = jsonRefSale;
                checkRes = new Varios(service).CheckResponse(json, pageError, wsName, this, null, contact, null, "fillCountriesPicker");

                if (checkRes)
                {
                    return;
                }
                JObject info = JObject.Parse(json);
                int idCountry = -1;
                string countryDesc = "";
                // int.Parse throws when IDCountry is missing or not numeric, and that is reported
                // through the catch.
                idCountry = int.Parse(info["IDCountry"].ToString());
                countryDesc = info["CountryDesc"].ToString();
                Country country = new Country();
                country.IDCountry = idCountry;
                country.CountryDesc = countryDesc;

                // The picker holds plain strings, so the current country is selected by its
                // description and not by the Country object.
                this.countryPicker.SelectedItem = country.CountryDesc;

                // Loading is hidden here only after both calls succeed.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null, "fillCountriesPicker");
            }
        }

        /// <summary>
        /// Fill all the pickers
        /// </summary>
        private async void fillPickers()
        {
            try
            {
                // Adults fill at once from memory. The countries are then awaited from the
                // service.
                fillAdultsPicker();
                await fillCountriesPicker();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null, "fillPickers");
            }
        }

        /// <summary>
        /// Get the selectable optionals from the pickers, entries and switch
        /// </summary>
        private void GetInfoUI()
        {
            try
            {
                // Matching is by display name, so with duplicate names List.Find returns the first
                // adult. No match gives null, and the resulting exception sets checkRes through
                // the catch.
                refSale.idGuest = adults.Find(item => item.Names == adultPicker.SelectedItem.ToString()).IdGuest;
                // A description missing from countries fails in the same way and sets checkRes.
                refSale.idCountry = countries.Find(item => item.CountryDesc == countryPicker.SelectedItem.ToString()).IDCountry;
                refSale.email = emailEntry.Text.Trim();
                refSale.address = addressEntry.Text.Trim();
                refSale.city = cityEntry.Text.Trim();
                refSale.postalCode = postalCodeEntry.Text.Trim();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null, "GetInfoUI");
            }
        }

        /// <summary>
        /// Check views validation
        /// </summary>
        /// <returns>ok if passes validation</returns>
        private string checkViews()
        {
            try
            {
                // Email is validated before the country, so a bad email is reported first.
                if (!new Varios(service).IsValidEmail(emailEntry.Text.Trim()))
                {
                    return "emailWrong";
                }

                // A null ItemsSource means the country list was never loaded.
                if (countryPicker.ItemsSource == null)
                {
                    return "emptyCountry";
                }

                // A country must be selected and must match an entry of the loaded list.
                if (countryPicker.SelectedItem == null || countries == null || countries.Find(item => item.CountryDesc == countryPicker.SelectedItem.ToString()) == null)
                {
                    return "emptyCountry";
                }


                // Cleared so that only a failure inside GetInfoUI can turn it true.
                checkRes = false;
                GetInfoUI();
                // An empty string tells OnButtonPayClicked that the error is already reported.
                if (checkRes) { return ""; }
                return "ok";
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null, "checkViews");
            }
            // Reached only after an exception, which is already reported.
            return "";
        }
    }
}
