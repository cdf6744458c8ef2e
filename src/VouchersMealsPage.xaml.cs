/*
 * Drives a cascading selection screen for meal vouchers: choosing a city loads its providers,
 * choosing a provider loads its products, choosing a product loads its service dates, and choosing
 * a date loads the vouchers for that product and date into a list. Each Fill method calls one web
 * service method and passes the raw response to Varios.CheckResponse, whose true result ends the
 * method early. Otherwise it deserializes the JSON into a list field and binds that list as the
 * next picker's ItemsSource, so a picker index can be used directly as a list index. Picker change
 * handlers chain the levels, SetPickersVisibility hides what lies below an unchosen level, and
 * tapping a valid voucher opens VoucherMealsSelectPage.
 */
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppMobile
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VouchersMealsPage : ContentPage
    {
        private Contact contact = null;
        private ErrorMessageDAO errorMessageDAO = null;
        /// <summary>
        /// Page identifier passed as the second argument to every CheckResponse call in this class.
        /// </summary>
        private string pageError = "vouchersMeals";
        /// <summary>
        /// Backing lists for the pickers and the voucher list, each bound as an ItemsSource so the
        /// selected picker index reads straight from it. Cities, providers and products get a "Pick
        /// one" entry at index 0 with ID -1; service dates do not.
        /// </summary>
        private List<City> lCities = new List<City>();
        private List<ServiceDate> lServiceDates = new List<ServiceDate>();
        private List<VoucherSampleAux> lVoucherSamples = new List<VoucherSampleAux>();
        private List<Product> lProducts = new List<Product>();
        private List<Provider> lProviders = new List<Provider>();
        private ErrorResponse errMsg = new ErrorResponse();
        /// <summary>
        /// Result of the most recent CheckResponse call; inside the Fill methods a true value makes
        /// them return before deserializing.
        /// </summary>
        bool checkRes;
        IRestWebApiService service;

        /// <summary>
        /// Starts with only the city label and picker shown, and each lower level is revealed by
        /// its Fill method once data for it arrives. fillPickers is async void and not awaited, so
        /// the constructor returns while cities are still loading, and failures from that load are
        /// handled inside it rather than by this catch.
        /// </summary>
        public VouchersMealsPage(Contact contact, IRestWebApiService service)
        {
            try
            {
                InitializeComponent();
                this.service = service;
                this.contact = contact;
                errorMessageDAO = ErrorMessageDAO.getInstance();

                lblCities.Text = "City:";
                lblProviders.Text = "Provider:";
                lblProducts.Text = "Products:";
                lblServiceDates.Text = "Service dates:";

                lblProviders.IsVisible = false;
                lblProducts.IsVisible = false;
                lblServiceDates.IsVisible = false;
                VouchersListView.IsVisible = false;
                pProviders.IsVisible = false;
                pProducts.IsVisible = false;
                pServiceDates.IsVisible = false;

                fillPickers();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Opens the selection page for a tapped voucher. The date and product passed on come from
        /// the current picker selections, not from the tapped row; the row only supplies isOk and,
        /// for the warning, its product description. A null selection is ignored.
        /// </summary>
        void VouchersListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem == null)
                    return;

                var sampleVoucher = (VoucherSampleAux)e.SelectedItem;

                if (sampleVoucher.isOk)
                {
                    Navigation.PushAsync(new VoucherMealsSelectPage(contact, lServiceDates[pServiceDates.SelectedIndex].Service_Date, lProducts[pProducts.SelectedIndex].ID_Product, service));
                }

                else
                {
                    // The alert runs through an async lambda on the UI thread because this handler
                    // is not async; the handler does not wait for the user to dismiss it.
                    Device.BeginInvokeOnMainThread(async () => {
                        await DisplayAlert("Warning!", "The product " + sampleVoucher.ProductDesc + " of this voucher is no longer associated with the circuits with which it was generated.", "Ok");
                    });
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Lets the constructor start the async city load; being async void, its own catch is where
        /// a failure escaping FillCities is reported.
        /// </summary>
        async private void fillPickers()
        {

            try
            {

                await FillCities();

            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Loads the cities and resets the page to its first level. A non-empty result gets the
        /// placeholder at index 0 and every lower level hidden; an empty result shows a message and
        /// unbinds the city picker while leaving it visible.
        /// </summary>
        async Task FillCities()
        {
            IProgressDialog loading = UserDialogs.Instance.Loading("Loading data", null, null, true, null);

            try
            {
                var wsName = "GetVouchersCities";
                var returnWS = await service.GetVouchersCities();

                checkRes = new Varios(service).CheckResponse(returnWS, pageError, wsName, this, null, contact); if (checkRes) { loading.Hide(); return; }

                lCities.Clear();
                lCities = JsonConvert.DeserializeObject<List<City>>(returnWS);

                if (lCities.Count > 0)
                {

                    titleLabel.Text = "";
                    var c = new City();
                    c.ID_City = -1;
                    c.City_Desc = "Pick one";
                    lCities.Insert(0, c);
                    pCities.ItemsSource = lCities;
                    lblProducts.IsVisible = false;
                    pProducts.IsVisible = false;
                    VouchersListView.IsVisible = false;

                    lblServiceDates.IsVisible = false;
                    pServiceDates.IsVisible = false;

                    // Selecting the placeholder means the city change handler, when raised, skips
                    // FillProviders and only applies SetPickersVisibility.
                    pCities.SelectedIndex = 0;


                }
                else
                {
                    titleLabel.Text = "There are no vouchers to regenerate on nearby dates. Contact a central office agent to create them.";
                    lblCities.IsVisible = true;
                    lblProducts.IsVisible = false;
                    lblServiceDates.IsVisible = false;
                    pCities.IsVisible = true;
                    pProducts.IsVisible = false;
                    pServiceDates.IsVisible = false;
                    VouchersListView.IsVisible = false;

                    pCities.ItemsSource = null;
                }

            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }

            // Hide runs after the catch, so an exception still closes the dialog. An early return
            // from CheckResponse hides it before returning.
            loading.Hide();

        }

        /// <summary>
        /// Index 0 is the placeholder, so only a real city triggers FillProviders;
        /// SetPickersVisibility runs in both cases, after the await, to hide levels below the
        /// current choice. The Items.Count guard skips all work while the picker has no items.
        /// </summary>
        async void pCities_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {

                titleLabel.Text = "";

                var theSender = sender as Picker;

                if (theSender.Items.Count > 0)
                {
                    if (theSender.SelectedIndex != 0)
                    {
                        await FillProviders();
                    }

                    SetPickersVisibility();
                }



            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact); }
        }

        /// <summary>
        /// Loads the vouchers for the selected product and service date, sending the date as a
        /// "yyyy-MM-dd HH:mm:ss" string, and shows one list row per distinct ID_Voucher.
        /// </summary>
        async Task FillVouchers()
        {

            IProgressDialog loading = UserDialogs.Instance.Loading("Loading data...", null, null, true, null);

            try
            {

                string serviceDate = lServiceDates[pServiceDates.SelectedIndex].Service_Date.ToString("yyyy-MM-dd HH:mm:ss");
                var wsName = "GetVouchersByProductAndDate";
                var returnWS = await service.GetVouchersByProductAndDate(lProducts[pProducts.SelectedIndex].ID_Product, serviceDate);

                // The early return hides the dialog itself because the Hide at the end of the try
                // block would be skipped.
                checkRes = new Varios(service).CheckResponse(returnWS, pageError, wsName, this, null, contact); if (checkRes) { loading.Hide(); return; }

                List<VoucherSample> lvSamples = new List<VoucherSample>();
                lvSamples = JsonConvert.DeserializeObject<List<VoucherSample>>(returnWS);

                // Higher voucher IDs come first; OrderByDescending is stable, so rows that share
                // an ID keep the order in which they were received.
                lvSamples = lvSamples.OrderByDescending(x => x.ID_Voucher).ToList();

                lVoucherSamples.Clear();

                if (lvSamples.Count > 0)
                {
                    List<VoucherSampleAux> lAux = new List<VoucherSampleAux>();
                    foreach (VoucherSample voucher in lvSamples)
                    {
                        // Keeps only the first row seen for each ID_Voucher. Example: received IDs
                        // 5, 7, 5 sort to 7, 5, 5 and yield two entries, 7 and the first 5
                        // received.
                        if (!lAux.Exists(x => x.IDVoucher == voucher.ID_Voucher))
                        {
                            List<VoucherSample> lSampleInfo = lvSamples.Where(x => x.ID_Voucher == voucher.ID_Voucher).ToList();

                            VoucherSampleAux vsAux = new VoucherSampleAux(voucher.ID_Voucher, voucher.Circuit_List, voucher.Circuit_Desc_List, voucher.ID_Product, voucher.Product_Desc, voucher.isOk);
                            vsAux.sampleInfo.Add(vsAux);
                            lAux.Add(vsAux);
                        }
                    }

                    // The list is bound and shown only when at least one voucher came back;
                    // otherwise the view is hidden and a message explains why.
                    lVoucherSamples = new List<VoucherSampleAux>(lAux);
                    VouchersListView.ItemsSource = lVoucherSamples;
                    VouchersListView.IsVisible = true;

                }
                else
                {
                    VouchersListView.IsVisible = false;
                    titleLabel.Text = "There are no updates of group/vouchers for the selected service date. Contact an agent to create one.";
                }

                loading.Hide();

            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
                loading.Hide();
            }
        }

        /// <summary>
        /// Loads providers for the selected city's ID_City and adds the placeholder as FillCities
        /// does. With no providers, both the provider and product pickers are unbound and hidden
        /// along with the voucher list.
        /// </summary>
        async Task FillProviders()
        {
            IProgressDialog loading = UserDialogs.Instance.Loading("Loading data", null, null, true, null);

            try
            {
                var wsName = "GetProvidersByCity";
                // The city picker is bound to lCities, so its selected index addresses the same
                // entry here.
                var returnWS = await service.GetProvidersByCity(lCities[pCities.SelectedIndex].ID_City);

                checkRes = new Varios(service).CheckResponse(returnWS, pageError, wsName, this, null, contact); if (checkRes) { loading.Hide(); return; }

                lProviders.Clear();
                lProviders = JsonConvert.DeserializeObject<List<Provider>>(returnWS);

                if (lProviders.Count > 0)
                {
                    var p = new Provider();
                    p.ID_Provider = -1;
                    p.Provider_Desc = "Pick one";
                    lProviders.Insert(0, p);
                    pProviders.ItemsSource = lProviders;
                    lblProviders.IsVisible = true;
                    pProviders.IsVisible = true;

                    // As with cities, selecting the placeholder leaves the next level unloaded
                    // until the user picks a real provider.
                    pProviders.SelectedIndex = 0;
                }
                else
                {
                    pProviders.ItemsSource = null;
                    pProducts.ItemsSource = null;
                    lblProviders.IsVisible = false;
                    pProviders.IsVisible = false;
                    lblProducts.IsVisible = false;
                    pProducts.IsVisible = false;
                    VouchersListView.IsVisible = false;
                    titleLabel.Text = "There are no active providers for this city. Contact an agent to activate them.";
                }
                loading.Hide();

            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
                loading.Hide();
            }
        }

        /// <summary>
        /// Same pattern one level down: a real provider loads products, then visibility is
        /// recalculated from the top.
        /// </summary>
        async void pProviders_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {

                titleLabel.Text = "";

                var theSender = sender as Picker;

                if (theSender.Items.Count > 0)
                {
                    if (theSender.SelectedIndex != 0)
                    {
                        await FillProducts();
                    }

                    SetPickersVisibility();
                }

            }
            catch (Exception ex) { checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact); }
        }

        /// <summary>
        /// Loads the selected provider's products with the placeholder at index 0; an empty result
        /// hides the product picker and the voucher list and shows a message.
        /// </summary>
        async Task FillProducts()
        {

            IProgressDialog loading = UserDialogs.Instance.Loading("Loading data", null, null, true, null);

            try
            {
                var wsName = "GetVoucherProductsByProvider";
                var returnWS = await service.GetVoucherProductsByProvider(lProviders[pProviders.SelectedIndex].ID_Provider);

                checkRes = new Varios(service).CheckResponse(returnWS, pageError, wsName, this, null, contact); if (checkRes) { loading.Hide(); return; }

                lProducts.Clear();
                lProducts = JsonConvert.DeserializeObject<List<Product>>(returnWS);

                if (lProducts.Count > 0)
                {
                    var p = new Product();
                    p.ID_Product = -1;
                    p.Short_Description = "Pick one";
                    lProducts.Insert(0, p);
                    pProducts.ItemsSource = lProducts;
                    lblProducts.IsVisible = true;
                    pProducts.IsVisible = true;

                    pProducts.SelectedIndex = 0;

                }
                else
                {
                    pProducts.ItemsSource = null;
                    lblProducts.IsVisible = false;
                    pProducts.IsVisible = false;
                    VouchersListView.IsVisible = false;
                    titleLabel.Text = "There are no active products for this provider. Contact an agent to activate them.";
                }

                loading.Hide();
                
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
                loading.Hide();
            }
        }

        /// <summary>
        /// A product other than the placeholder loads its service dates; SetPickersVisibility then
        /// hides the date level if the product picker is on the placeholder.
        /// </summary>
        async void pProducts_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                
                titleLabel.Text = "";

                var theSender = sender as Picker;

                if (theSender.Items.Count > 0)
                {
                    if (theSender.SelectedIndex != 0)
                    {
                        await FillServiceDates();
                    }

                    SetPickersVisibility();
                }

            }
            catch(Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Loads service dates for the selected product and the current contact's IDContact. There
        /// is no placeholder at this level. The finally block closes the dialog on every path,
        /// including the early return after CheckResponse, which here does not call Hide itself.
        /// </summary>
        async Task FillServiceDates()
        {
            IProgressDialog loading = UserDialogs.Instance.Loading("Loading data", null, null, true, null);

            try
            {
                var wsName = "GetServicesOfProduct";
                var returnWS = await service.GetServicesOfProduct(lProducts[pProducts.SelectedIndex].ID_Product, contact.IDContact);

                checkRes = new Varios(service).CheckResponse(returnWS, pageError, wsName, this, null, contact); if (checkRes) { return; }

                lServiceDates.Clear();
                lServiceDates = JsonConvert.DeserializeObject<List<ServiceDate>>(returnWS);

                if (lServiceDates.Count > 0)
                {
                    pServiceDates.ItemsSource = lServiceDates;
                    lblServiceDates.IsVisible = true;
                    pServiceDates.IsVisible = true;

                    // Index 0 is an actual date, so the date handler can go straight on to load
                    // its vouchers without the user touching this picker.
                    pServiceDates.SelectedIndex = 0;

                }
                else
                {
                    pServiceDates.ItemsSource = null;
                    lblServiceDates.IsVisible = false;
                    pServiceDates.IsVisible = false;
                    VouchersListView.IsVisible = false;
                    titleLabel.Text = "There are no service dates for that product. Contact an agent to activate them.";
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
            finally { loading.Hide(); }

        }

        /// <summary>
        /// Every entry is a real date, so there is no index-0 check; Has_Voucher decides whether
        /// vouchers are fetched or a message is shown instead. SetPickersVisibility runs even when
        /// the picker is empty.
        /// </summary>
        async void pServicesDates_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                titleLabel.Text = "";

                var theSender = sender as Picker;

                if (theSender.Items.Count > 0)
                {
                    if (lServiceDates[theSender.SelectedIndex].Has_Voucher)
                    {
                        await FillVouchers();
                    }
                    else
                    {
                        titleLabel.Text = "There are no vouchers created for the selected service date. Contact an agent to create one.";
                        VouchersListView.IsVisible = false;
                    }
                }

                SetPickersVisibility();



            }
            catch(Exception ex) { checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact); }

        }

        /// <summary>
        /// Refreshes the voucher list each time the page appears with a city and product chosen and
        /// dates loaded, for instance when the user comes back from VoucherMealsSelectPage. On
        /// first display the city index is at most 0, so nothing is fetched.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                if (pCities.SelectedIndex > 0 && pProducts.SelectedIndex > 0 && pServiceDates.Items.Count > 0)
                    await FillVouchers();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }

        }

        /// <summary>
        /// Only hides controls; showing them is left to the Fill methods. Checks the levels from
        /// the top and stops at the first one that is on its placeholder or empty, hiding
        /// everything below it. Example: a city chosen and the provider picker on "Pick one" hides
        /// products, dates and the list but leaves the provider picker visible.
        /// </summary>
        private void SetPickersVisibility()
        {
            if (pCities.SelectedIndex == 0 || pCities.Items.Count == 0)
            {
                pProviders.IsVisible = false;
                pProducts.IsVisible = false;
                pServiceDates.IsVisible = false;
                VouchersListView.IsVisible = false;
                lblProviders.IsVisible = false;
                lblProducts.IsVisible = false;
                lblServiceDates.IsVisible = false;
            }

            else if (pProviders.SelectedIndex == 0 || pProviders.Items.Count == 0)
            {
                pProducts.IsVisible = false;
                pServiceDates.IsVisible = false;
                VouchersListView.IsVisible = false;
                lblProducts.IsVisible = false;
                lblServiceDates.IsVisible = false;
            }

            else if (pProducts.SelectedIndex == 0 || pProducts.Items.Count == 0)
            {
                pServiceDates.IsVisible = false;
                VouchersListView.IsVisible = false;
                lblServiceDates.IsVisible = false;
            }

            else if (pServiceDates.Items.Count == 0)
            {
                VouchersListView.IsVisible = false;
            }
        }

        /// <summary>
        /// Pushes the menu page with the same contact and service, leaving this page and its
        /// selections on the stack underneath.
        /// </summary>
        private void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MenuPage(contact, service));
        }
    }
}
