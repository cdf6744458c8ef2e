/*
 * Lists the meal vouchers returned for one product and service date, lets the user expand voucher
 * groups, and generates either an update or a definitive voucher. OnAppearing and every generate
 * action end in searchVouchersCallTask, which fetches and deserializes the vouchers off the UI
 * thread, rebuilds groupedList and binds a copy to the list view. Header taps toggle a group's
 * Expanded flag and rebuild the bound copy, and selecting a voucher body opens its detail page.
 * Before a generate call the current voucher IDs are saved, so that after the reload the single
 * new ID can be found and opened.
 */
using Acr.UserDialogs;
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VoucherMealsSelectPage : ContentPage
    {
        /// <summary>
        /// Page identifier passed to every CheckResponse call, together with either a web-service
        /// name or "exception".
        /// </summary>
        String pageError = "vouchersMealsSelect";
        /// <summary>
        /// Voucher IDs kept in the same order as groupedList, so the index of an ID here is also
        /// the index of its header there.
        /// </summary>
        List<int> listaCabeceras = new List<int>();
        ObservableCollection<VouchersHeader> groupedList = new ObservableCollection<VouchersHeader>();
        /// <summary>
        /// The collection actually bound to VouchersListView; rebuilt from groupedList on each
        /// reload or header tap.
        /// </summary>
        ObservableCollection<VouchersHeader> expandedGroups;
        List<Voucher> lVouchers = new List<Voucher>();
        List<int> lFinalCircuits = new List<int>();
        /// <summary>
        /// IDs of the vouchers that existed just before a generate call, compared with the reloaded
        /// list to find the new one.
        /// </summary>
        List<int> IDElements = new List<int>();
        DateTime finalServiceDate = DateTime.MinValue;
        int finalProduct = -1;
        /// <summary>
        /// canGenerate and canSendAnyVoucher become false once any loaded voucher is definitive;
        /// canGenerateDefinitive becomes true once any voucher's service date is today or earlier.
        /// </summary>
        bool canGenerate = true;
        bool canSendAnyVoucher = true;
        bool canGenerateDefinitive = false;
        ErrorResponse errMsg = new ErrorResponse();
        /// <summary>
        /// Set by setElementsBefore and cleared in OnAppearing, so only a reload that follows a
        /// generate call opens the new voucher automatically.
        /// </summary>
        bool hasToSearchLastElement = false;

        Contact contact;

        ErrorMessageDAO errorMessageDAO;
        bool checkRes;
        IRestWebApiService service;

        public VoucherMealsSelectPage(Contact contact, DateTime finalServiceDate, int finalProduct, IRestWebApiService service)
        {
            try
            {
                InitializeComponent();
                this.service = service;
                this.contact = contact;
                this.finalServiceDate = finalServiceDate;
                this.finalProduct = finalProduct;

                canGenerate = true;
                errorMessageDAO = ErrorMessageDAO.getInstance();
            }
            catch (Exception e)
            {
                // Failures during construction are passed to the shared response checker as an
                // "exception" case instead of propagating.
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        //search the vouchers
        public async Task searchVouchersCallTask()
        {
            var loading = UserDialogs.Instance.Loading("Searching vouchers...");

            try
            {
                // The fetch and deserialization run on a worker task; the label, button and list
                // updates below happen after the await.
                await Task.Run(async () => {
                    await searchVouchersTask();
                });

                // With no vouchers both generate buttons are hidden, so the Count checks in their
                // handlers only see an empty list if the page was not reloaded.
                if (this.groupedList.Count == 0)
                {
                    titleLabel.Text = "There are no vouchers or updates with this parameters.";
                    titleLabel.IsVisible = true;
                    btnGenerateUpdate.IsVisible = false;
                    btnGenerateVoucher.IsVisible = false;
                }
                else
                {
                    titleLabel.Text = "";
                    titleLabel.IsVisible = false;
                    btnGenerateUpdate.IsVisible = true;
                    btnGenerateVoucher.IsVisible = true;
                }

                // The first binding is a plain copy of groupedList, and each header still holds
                // its body.
                expandedGroups = new ObservableCollection<VouchersHeader>(groupedList);
                VouchersListView.ItemsSource = expandedGroups;
                loading.Hide();

                // Only runs after a generate call, so the newly created voucher opens in its
                // detail view once the list is rebuilt.
                if (hasToSearchLastElement)
                {
                    searchLastCreatedElement();
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
                loading.Hide();
            }
        }

        //search the vouchers
        private async Task searchVouchersTask()
        {
            try
            {
                String dateString = finalServiceDate.ToString("yyyy-MM-dd HH:mm:ss");
                string wsName = "GetVouchers";
                var responseTimeTask = service.GetVouchers(finalProduct, dateString);                
                var response = await responseTimeTask;

                // CheckResponse returns true when the response should not be processed; the method
                // then leaves groupedList unchanged.
                checkRes = new Varios(service).CheckResponse(response, pageError, wsName, this, null, contact);
                if (checkRes)
                {
                    return;
                }

                // Template for DeserializeAnonymousType: the response is expected to be an object
                // whose Item1 is the voucher list and Item2 is the list of age ranges for all
                // vouchers.
                var def = new
                {
                    Item1 = new List<Voucher>(),
                    Item2 = new List<VoucherRanges>()
                };

                JsonSerializerSettings j = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
                var j2 = JsonConvert.DeserializeAnonymousType(response, def, j);

                var vREntrar = j2.Item2;

                String guestsText = "";
                Tuple<int, int, int, int> tR = null;

                lVouchers = j2.Item1;

                // Newest created voucher first, and groupedList and listaCabeceras follow this
                // order.
                lVouchers = lVouchers.OrderByDescending(x => x.Created_Date).ToList();

                this.groupedList.Clear();
                listaCabeceras.Clear();
                foreach (Voucher v in lVouchers)
                {
                    guestsText = "";
                    List<Tuple<int, int, int, int>> tRanges = new List<Tuple<int, int, int, int>>();

                    // Each voucher scans the full range list and keeps only the ranges whose
                    // ID_Voucher matches.
                    foreach (VoucherRanges vR in vREntrar)
                    {
                        if (vR.ID_Voucher == v.ID_Voucher)
                        { 
                           
                            // Tuple order is age_from, age_to, num_Guests, max_Num_Guests.
                            tR = new Tuple<int, int, int, int>(vR.age_from, vR.age_to, vR.num_Guests, vR.max_Num_Guests);
                            tRanges.Add(tR);

                            // Builds one line per range; an age_to of 99 is labelled "Adults".
                            // Example: ranges (0,2,1,2) then (3,99,2,4) give "0 to 2 years: 1/2"
                            // followed by a newline and "Adults: 2/4".
                            if (String.IsNullOrEmpty(guestsText))
                            {
                                if (vR.age_to == 99) { 
                                    guestsText = "Adults: " + vR.num_Guests + "/" + vR.max_Num_Guests;
                                } else {
                                    guestsText = vR.age_from + " to " + vR.age_to + " years: " + vR.num_Guests + "/" + vR.max_Num_Guests;
                                }                                
                            }
                            else
                            {
                                if (vR.age_to == 99)
                                {
                                    guestsText = guestsText + "\nAdults: " + vR.num_Guests + "/" + vR.max_Num_Guests;
                                } else
                                {
                                    guestsText = guestsText + "\n" + vR.age_from + " to " + vR.age_to + " years: " + vR.num_Guests + "/" + vR.max_Num_Guests;
                                }
                            }
                        }
                    }

                    listaCabeceras.Add(v.ID_Voucher);

                    // Each header holds exactly one body, the detail item that the list view shows
                    // when the group is expanded.
                    VouchersHeader vHeader = new VouchersHeader(v.ID_Voucher, v.ID_Product, v.Short_Description, v.Service_Date, v.confirmation_number, v.Created_By, v.Created_Date, v.Updated_By, v.Updated_Date, v.is_Definitive, true);
                    VouchersBody vBody = new VouchersBody(v.ID_Voucher, v.ID_Product, v.Short_Description, v.Service_Date, guestsText, v.Num_Staff, v.confirmation_number, v.is_Definitive, v.ID_Provider, v.Circuit_List, v.Departure_Date, v.Sent_Email, v.Sent_Contact, v.Sent_Date, v.Email_Address, v.Email_subject, v.Email_Body, v.Created_By, v.Created_Date, v.Updated_By, v.Updated_Date, v.Sent_To_Full_Name, v.Updated_By_Full_Name, v.Sent_To_Email, tRanges);
                    vHeader.Add(vBody);

                    this.groupedList.Add(vHeader);

                    // These flags are only ever set inside this loop and are never reset here, so
                    // one definitive voucher blocks further generation.
                    if (v.is_Definitive)
                    {
                        canGenerate = false;
                        canSendAnyVoucher = false;
                    }

                    // Compares dates only, so a service date of today counts regardless of its
                    // time.
                    if (v.Service_Date.Date <= DateTime.Today.Date)
                    {
                        canGenerateDefinitive = true;
                    }
                }
                
            } catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        //when the user select the group header the vouchers are shown
        private void HeaderTapped(object sender, EventArgs args)
        {
            try
            {
                var grid = sender as Grid;

                if (grid == null)
                {
                    return;
                }

                // The first child of the tapped header grid must be a label whose text is the
                // voucher ID.
                var headerSelected = grid.Children.Count;
                var label = grid.Children.ElementAt(0) as Label;

                //searches the vouchers when the user select the group
                int numHeader = Int32.Parse(label.Text);

                // An ID that is not in the list gives -1, and the indexer then throws into the
                // catch below.
                int index = listaCabeceras.IndexOf(numHeader);

                // Only the Expanded flag on the master group changes; UpdateListContent turns that
                // flag into what is shown.
                groupedList[index].Expanded = !groupedList[index].Expanded;

                UpdateListContent();
            } catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
            
        }

        //update header in the list    
        private void UpdateListContent()
        {
            try
            {
                expandedGroups = new ObservableCollection<VouchersHeader>();

                foreach (var group in groupedList)
                {
                    // A fresh header without children is built for every group, so collapsed
                    // groups appear with no rows.
                    var item = new VouchersHeader(group.ID_Voucher, group.ID_Product, group.Short_Description, group.Service_Date, group.confirmation_number, group.Created_By, group.Created_Date, group.Updated_By, group.Updated_Date, group.is_Definitive, true);

                    if (group.Expanded)
                    {
                        // Copies the voucher bodies of an expanded group into the new header.
                        foreach (var service in group)
                        {
                            item.Add(service);
                        }
                    }

                    expandedGroups.Add(item);
                }

                // Replacing ItemsSource makes the list view redraw with the new expanded or
                // collapsed state.
                VouchersListView.ItemsSource = expandedGroups;
            } catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }            
        }

        /// <summary>
        /// Must run before the reload that follows a generate call, so that IDElements holds only
        /// vouchers that already existed.
        /// </summary>
        void setElementsBefore()
        {
            try
            {
                hasToSearchLastElement = true;
                IDElements.Clear();
                foreach (Voucher v in lVouchers)
                {
                    IDElements.Add(v.ID_Voucher);
                }
            } catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }            
        }

        void searchLastCreatedElement()
        {
            var loading = UserDialogs.Instance.Loading("");

            try
            {
                List<int> idNewElements = new List<int>();
                idNewElements = lVouchers.Select(x => x.ID_Voucher).ToList();
                // IDs present now but not before. Example: before [10, 11], after [12, 10, 11]
                // gives [12], and voucher 12 is opened.
                List<int> listaNueva = idNewElements.Except(IDElements).ToList();

                int idNewVoucher = -1;

                VouchersBody vb = null;

                // Opens a detail page only when exactly one new voucher appears; zero or several
                // new IDs leave the user on the list.
                if (listaNueva.Count == 1)
                {
                    idNewVoucher = listaNueva.First();
                    // The body is taken from groupedList, whose headers always hold their body
                    // whatever the Expanded state.
                    vb = groupedList.First(x => x.ID_Voucher == idNewVoucher).VoucherInfo.First();
                    Navigation.PushAsync(new VoucherMealsViewPage(contact, vb, canSendAnyVoucher, service));
                }

                loading.Hide();
            }
            catch (Exception e)
            {
                loading.Hide();
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        private async void btnGenerateUpdate_Clicked(object sender, EventArgs e)
        {
            var loading = UserDialogs.Instance.Loading("Generating update of group...");
            try
            {
                // An empty list means no vouchers exist for the product and date, and an alert is
                // shown instead of generating.
                if (expandedGroups.Count > 0)
                {
                    if (canGenerate)
                    {
                        String dateString = finalServiceDate.ToString("yyyy-MM-dd HH:mm:ss");
                        string wsName = "GenerateVoucher";
                        // Requests a non-definitive voucher (false); the definitive handler sends
                        // the same call with true.
                        var responseTimeTask = service.GenerateVoucher(finalProduct, contact.IDContact, "", false, dateString);
                        var response = await responseTimeTask;
                        checkRes = new Varios(service).CheckResponse(response, pageError, wsName, this, null, contact);
                        // The finally block still hides the loader on this early return.
                        if (checkRes)
                        {
                            return;
                        }

                        // Saves the current IDs, then reloads so searchLastCreatedElement can open
                        // the created update.
                        setElementsBefore();
                        await searchVouchersCallTask();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await DisplayAlert("Error", "There is already a definitive voucher. Select one from the list to view with details or send it by email.", "Ok");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        await DisplayAlert("Error", "Contact with TeldaNor for getting the confirmation number.", "Ok");
                    });
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            } finally
            {
                loading.Hide();
            }
        }

        private async void btnGenerateVoucher_Clicked(object sender, EventArgs e)
        {
            // Declared outside the try so the catch can hide it, and null when no request was
            // started.
            IProgressDialog loading = null;
            try
            {
                if (expandedGroups.Count > 0)
                {
                    if (canGenerate)
                    {
                        // Definitive generation also needs at least one voucher whose service date
                        // is today or earlier.
                        if (canGenerateDefinitive)
                        {
                            // This loader is hidden on both success paths, and by the catch below
                            // when an exception occurs after this point.
                            loading = UserDialogs.Instance.Loading("Generating definitive voucher...");

                            String dateString = finalServiceDate.ToString("yyyy-MM-dd HH:mm:ss");
                            string wsName = "GenerateVoucher";
                            var responseTimeTask = service.GenerateVoucher(finalProduct, contact.IDContact, "", true, dateString);
                            var response = await responseTimeTask;
                            checkRes = new Varios(service).CheckResponse(response, pageError, wsName, this, null, contact);
                            if (checkRes)
                            {
                                loading.Hide();
                                return;
                            }
                            // Saves the current IDs before the reload that looks for the newly
                            // created definitive voucher.
                            setElementsBefore();

                            // The loader is hidden before the reload because
                            // searchVouchersCallTask shows its own.
                            loading.Hide();
                            await searchVouchersCallTask();
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                await DisplayAlert("Error", "You can only generate the voucher if the service date is today or later. Until then you can only generate updates.", "Ok");
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await DisplayAlert("Error", "There is already a definitive voucher, you can not generate another. Select one from the list to view with details or send it by email.", "Ok");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        await DisplayAlert("Error", "Contact with TeldaNor for getting the confirmation number.", "Ok");
                    });
                }
            }
            catch (Exception ex)
            {
                loading?.Hide();
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        //search the voucher that the user has selected
        private void VouchersListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // SelectedItem is null when the selection is cleared, and nothing happens then.
                if (e.SelectedItem == null)
                {
                    return;
                }
                // Selectable rows are voucher bodies; headers are handled by HeaderTapped.
                VouchersBody vb = (VouchersBody)e.SelectedItem;
                // canSendAnyVoucher is passed on and is false once any voucher in the list is
                // definitive.
                Navigation.PushAsync(new VoucherMealsViewPage(contact, vb, canSendAnyVoucher, service));
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Clears the flag so returning from a detail page only reloads the list and does
                // not reopen a voucher.
                hasToSearchLastElement = false;
                await searchVouchersCallTask();
            } catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
            

            
        }

        private void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            // Opens the menu page with the same contact and service.
            Navigation.PushAsync(new MenuPage(contact, service));
        }


    }
}
