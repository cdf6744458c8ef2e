/*
 * Shows the confirmed optionals of a reference sale, lets the user pick a currency, keeps
 * per-client prices and the sale total in that currency, and then hands the sale to a payment page
 * or saves it as pending. The constructor fills the currency picker from the Currencies enum names
 * and computes a first total. Each picker change asks the service for an exchange rate from the
 * previously shown currency to the new one, then updatePrices and calculatePrice rewrite item
 * prices and the total. The fields lastCurrency, finalCurrency, exchangeRate and error carry state
 * between picker events. Failures go to Varios.CheckResponse with this page's error key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using AppMobile.Models.dao;
using System.Net.Http.Headers;
using JWT;
using AppMobile.Models;
using Newtonsoft.Json;
using AppMobile.RestWebService;
using System.Collections.ObjectModel;
using static AppMobile.Models.dao.ExchangeRate;
using Acr.UserDialogs;

namespace AppMobile
{
    public partial class OptionalsByGuestSummaryPage : ContentPage
    {
        #region variables
        /// <summary>
        /// Key passed to CheckResponse in every error report raised by this page.
        /// </summary>
        private string pageError = "OptionalsByGuestSummary";
        ReferenceSales refSale;
        ObservableCollection<OptionalsList> confirmedList;
        List<String> PickerListData = new List<string>();
        Contact contact;
        /// <summary>
        /// Name of the currency whose prices are on screen; it is the "from" side of the next rate
        /// lookup.
        /// </summary>
        string lastCurrency = "";
        Currencies finalCurrency;
        ErrorMessageDAO errorMessageDAO;
        bool checkRes;
        /// <summary>
        /// Set when a failed lookup resets the picker, so the change event raised by that reset is
        /// ignored once.
        /// </summary>
        bool error;
        /// <summary>
        /// Stays 0 until a lookup succeeds; if finalCurrency is USD meanwhile, every converted
        /// amount is Ceiling(x * 0) = 0.
        /// </summary>
        double exchangeRate;
        List<Clients> adults = new List<Clients>();
        IRestWebApiService service;
        #endregion

        public OptionalsByGuestSummaryPage(ReferenceSales refSale, ObservableCollection<OptionalsList> confirmedList, Contact contact, IRestWebApiService service)
        {
            try
            {
                InitializeComponent();
                this.refSale = refSale;
                this.service = service;
                this.confirmedList = confirmedList;
                this.contact = contact;
                errorMessageDAO = ErrorMessageDAO.getInstance();
                checkRes = false;
                error = false;
                exchangeRate = 0;
                totalPrice.Text = "Total: _ ";

                titleLabel.Text = titleLabel.Text = "Added optionals for " + refSale.idReferenceParent + " reference";

                ConfirmListView.ItemsSource = confirmedList;
                currencyLabel.Text = "Select currency";
                // Must run before SelectedItem is read below, because the picker has no selected
                // item until it is filled.
                fillCurrencyPicker();

                lastCurrency = currencyPicker.SelectedItem.ToString();
                // Enum.Parse cannot fail on a name here because the picker items come from
                // Enum.GetNames of the same enum.
                finalCurrency = (Currencies)Enum.Parse(typeof(Currencies), lastCurrency);
                calculatePrice();

                currencyPicker.SelectedIndexChanged += async (object sender, EventArgs args) =>
                {
                    // Skips the event raised by the picker reset below and clears the flag, so
                    // only one event is skipped.
                    if (error)
                    {
                        error = false;
                        return;
                    }
                    var selectedCurrency = currencyPicker.SelectedItem.ToString();
                    var currencyFrom = (Currencies)Enum.Parse(typeof(Currencies), lastCurrency);
                    finalCurrency = (Currencies)Enum.Parse(typeof(Currencies), selectedCurrency);

                    // The enums' underlying integer values are what the service receives as the
                    // from and to currency codes.
                    int index1 = (int)currencyFrom;
                    int index2 = (int)finalCurrency;

                    var wsName = "SearchExchangeRate";
                    var result = await service.SearchExchangeRate(index1.ToString(), index2.ToString(), contact.IDContact.ToString());
                    // A true result from CheckResponse means the response was rejected.
                    checkRes = new Varios(service).CheckResponse(result, pageError, wsName, this, null, contact);

                    if (checkRes)
                    {
                        // Setting SelectedItem back raises this handler again; the flag makes that
                        // pass return at once, and finalCurrency is restored to match.
                        error = true;
                        currencyPicker.SelectedItem = lastCurrency;
                        finalCurrency = currencyFrom;
                        return;
                    }
                    error = false;

                    // The response body is read as a bare JSON number.
                    exchangeRate = JsonConvert.DeserializeObject<double>(result);

                    updatePrices();

                    if (!error)
                    {
                        // The newly shown currency becomes the base for the next conversion.
                        lastCurrency = selectedCurrency;
                        if (finalCurrency == Currencies.USD)
                            btnGuideTPV.IsEnabled = false;
                        else
                            btnGuideTPV.IsEnabled = true;
                    }
                    // Recomputes the total after updatePrices has rewritten the item prices.
                    calculatePrice();
                };
                ConfirmListView.GestureRecognizers.Clear();
                // Replaces any existing recognizers with a single one that has no command or
                // handler attached.
                ConfirmListView.GestureRecognizers.Add(new TapGestureRecognizer());
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        #region pageMethods
        private void BtnHamburgerMenuClicked(Object sender, EventArgs e)
        {
            Navigation.PushAsync(new MenuPage(contact, service));
        }
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Rebinding on each appearance makes the list show the current confirmedList.
                ConfirmListView.ItemsSource = confirmedList;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

        }

        private void fillCurrencyPicker()
        {
            try
            {
                // GetNames returns names ordered by underlying value, so index 0 below selects the
                // member with the smallest value.
                foreach (var currency in Enum.GetNames(typeof(Currencies)))
                {
                    PickerListData.Add(currency);
                }
                currencyPicker.ItemsSource = PickerListData;
                currencyPicker.SelectedIndex = 0; // Default
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

        }

        private async void OnButtonCashClicked(object sender, EventArgs args)
        {

            try
            {
                // Rebuilds the adults list from the current items before it is passed to the next
                // page.
                takeAdults();
                refSale.paymentType = PaymentTypes.PaymentType.Cash;
                // Stores the currency shown on screen with the sale, so the next page reads it
                // from refSale.
                refSale.currency = finalCurrency;
                await Navigation.PushAsync(new CashPage(refSale, adults, contact, service));
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

        }
        private async void OnButtonGuideTPVClicked(object sender, EventArgs args)
        {
            try
            {
                takeAdults();
                refSale.paymentType = PaymentTypes.PaymentType.GuideTPV;
                refSale.currency = finalCurrency;
                await Navigation.PushAsync(new GuideTPVPage(refSale, adults, contact, service));
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

        }

        private async void OnButtonCreditCardClicked(object sender, EventArgs args)
        {
            try
            {
                // Only shows an alert; the sale is left unchanged.
                await DisplayAlert("Soon", "Soon", "Ok");
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

        }

        private async void OnButtonPendingClicked(object sender, EventArgs e)
        {
            // The loading dialog is hidden on both the success path and the error path.
            var loading = UserDialogs.Instance.Loading("Saving reference...");
            try
            {
                // createPendingReference handles its own exceptions and rejected responses, so
                // navigation below also runs after them.
                await createPendingReference();
                loading.Hide();
                await Navigation.PushAsync(new ReferencesGuestsByDatePage(contact, refSale.date, service));

            }
            catch (Exception err)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, err, contact);
                loading.Hide();

            }



        }

        public async Task createPendingReference()
        {
            try
            {
                var wsName = "CreatePendingReference";
                refSale.idStaff = contact.IDContact;
                refSale.currency = finalCurrency;
                takeAdults();
                // First() throws when no client qualifies as an adult; the catch below reports it.
                refSale.idGuest = adults.First().IdGuest;

                var res = await service.CreatePendingReference(contact.IDContact.ToString(), refSale);
                var result = res;
                checkRes = new Varios(service).CheckResponse(result, pageError, wsName, this, null, contact);
                if (checkRes)
                {
                    return;
                }
            }
            catch (Exception err)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, err, contact);
            }

        }

        /// <summary>
        /// In USD each part is converted and rounded up separately. For example, a product price of
        /// 100, a commission of 15 and a rate of 0.055 give Ceiling(5.5) + Ceiling(0.825) = 6 + 1 =
        /// 7. Other currencies add the raw values. Driver commission is not included here.
        /// </summary>
        public void updatePrices()
        {
            try
            {
                var refList = confirmedList;
                foreach (OptionalsList item in refList)
                {
                    foreach (Clients i in item)
                    {
                        int price = 0;
                        if (finalCurrency == Currencies.USD)
                        {
                            price = Convert.ToInt32(Math.Ceiling(Int32.Parse(i.ProductPrice) * exchangeRate))
                                + Convert.ToInt32(Math.Ceiling(Int32.Parse(i.GuideCommission) * exchangeRate));
                        }
                        else
                        {
                            // Int32.Parse throws on empty or non-integer strings; the catch
                            // reports it and the remaining prices are left unchanged.
                            price = Int32.Parse(i.ProductPrice) + Int32.Parse(i.GuideCommission);
                        }
                        i.Price = "Price:" + price;

                    }
                }
                // Detaching and reattaching the same collection makes the list rebuild its rows
                // from the new Price strings.
                ConfirmListView.BeginRefresh();
                ConfirmListView.ItemsSource = null;
                ConfirmListView.ItemsSource = refList;
                ConfirmListView.EndRefresh();
                confirmedList = refList;
                error = false;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

        }

        /// <summary>
        /// Sums product price, guide commission and driver commission for every client, converting
        /// each in USD. The same 100/15 example with a driver commission of 10 totals 6 + 1 + 1 =
        /// 8, while the item shows 7.
        /// </summary>
        private void calculatePrice()
        {
            try
            {
                int total = 0;
                foreach (OptionalsList item in confirmedList)
                {
                    foreach (Clients i in item)
                    {
                        int productPrice = Int32.Parse(i.ProductPrice);
                        int guideCommission = Int32.Parse(i.GuideCommission);
                        int driverCommission = Int32.Parse(i.DriverCommission);

                        if (finalCurrency == Currencies.USD)
                        {
                            // Reparses the original strings, so the values parsed above are
                            // discarded in the USD case.
                            guideCommission = Convert.ToInt32(Math.Ceiling(Int32.Parse(i.GuideCommission) * exchangeRate));
                            productPrice = Convert.ToInt32(Math.Ceiling(Int32.Parse(i.ProductPrice) * exchangeRate));
                            driverCommission = Convert.ToInt32(Math.Ceiling(Int32.Parse(i.DriverCommission) * exchangeRate));

                        }


                        total += productPrice + guideCommission + driverCommission;
                    }
                }
                totalPrice.Text = "Total: " + total + " " + finalCurrency;
                // The payment pages receive refSale, so they read the total from this field.
                refSale.amount = total;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

        }

        /// <summary>
        /// Get all adults from confirmedList. List needed to call CashPage, in addition refferenceSales
        /// </summary>
        private void takeAdults()
        {
            try
            {
                // Cleared first so repeated calls do not pile up entries.
                adults.Clear();
                foreach (OptionalsList item in confirmedList)
                {
                    foreach (Clients i in item)
                    {
                        // Keeps clients whose Age equals 99, and only the first occurrence of each
                        // IdGuest. A guest listed under two optionals is added once.
                        if (i.Age == 99 && (!adults.Any(_item => _item.IdGuest == i.IdGuest)))
                            adults.Add(i);
                    }
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

        }
        #endregion
    }
}
