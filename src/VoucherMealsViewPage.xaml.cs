/*
 * Shows one meal voucher in a tabbed page, with a summary tab built from the voucher object and a
 * guest list fetched from the web service. Each time the page appears, the summary grid is rebuilt
 * and then the guests are downloaded, deduplicated by guest id, sorted and copied into numbered
 * rows kept in lGuests. The search bar filters lGuests by accent-free name or by the child/staff
 * text, and each filtered list is renumbered from 1 before it is shown. The send button opens the
 * send page only for vouchers not yet emailed and, unless any voucher may be sent, only for
 * definitive ones. Exceptions are passed to CheckResponse with the page's error key.
 */
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppMobile
{
    public partial class VoucherMealsViewPage : TabbedPage
    {
        Contact contact;
        VouchersBody finalVoucher;
        /// <summary>
        /// When true, the definitive check in the send button is skipped, but an already emailed
        /// voucher still cannot be sent again.
        /// </summary>
        bool canSendAnyVoucher;
        IRestWebApiService service;
        /// <summary>
        /// Holds the last result of CheckResponse. loadVoucherTask stops handling the reply when it
        /// is true.
        /// </summary>
        bool checkRes;
        /// <summary>
        /// Passed as the page key to every CheckResponse call on this page.
        /// </summary>
        string pageError = "vouchersMealsView";
        /// <summary>
        /// Keeps the deduplicated, sorted guests as deserialized. lGuests holds the numbered copies
        /// that the list and the search use.
        /// </summary>
        List<VoucherGuests> lOriginalGuests = new List<VoucherGuests>();
        List<VoucherGuestsAux> lGuests = new List<VoucherGuestsAux>();

        /// <summary>
        /// Only stores the voucher, the permission flag and the service used by later loads,
        /// searches and sends. No guests are fetched here; loading waits for OnAppearing.
        /// </summary>
        public VoucherMealsViewPage(Contact contact, VouchersBody finalVoucher, bool canSendAnyVoucher, IRestWebApiService service) : this()
        {
            this.contact = contact;
            this.finalVoucher = finalVoucher;
            this.canSendAnyVoucher = canSendAnyVoucher;
            this.service = service;
            GuestsListView.ItemTemplate = GuestCellTemplate;
        }

        #region Metodos LoadData

        /// <summary>
        /// Reloads the guests behind a loading dialog and shows them, filtered by any text still
        /// in the search bar. lGuests starts empty on each load, so guests are not listed twice.
        /// </summary>
        async Task loadVoucherCallTask()
        {
            IProgressDialog loading = UserDialogs.Instance.Loading("Loading guests...");
            try
            {
                lGuests = new List<VoucherGuestsAux>();
                await loadVoucherTask();
                // When search text remains, the fresh list is filtered and renumbered, so the
                // numbers run 1..n over the matches shown. Otherwise the full list is shown with
                // its load-order numbers.
                GuestsListView.ItemsSource = string.IsNullOrWhiteSpace(searchBar.Text) ? lGuests : UpdateListCounter(searchGuests());
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
            finally
            {
                loading.Hide();
            }
        }

        async Task loadVoucherTask()
        {
            try
            {
                string wsName = "GetVoucher";
                // Fetches the voucher's guests by voucher id. The raw reply is checked before any
                // parsing.
                string res = await service.GetVoucher(finalVoucher.ID_Voucher.ToString());

                checkRes = new Varios(service).CheckResponse(res, pageError, wsName, this, null, contact);
                // When the check returns true, lGuests stays as the caller reset it, which is
                // empty, so the list then shows no guests.
                if (checkRes)
                {
                    return;
                }

                // Null values and unknown JSON members are ignored, so extra or missing properties
                // in the reply do not fail the parse.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                lOriginalGuests = JsonConvert.DeserializeObject<List<VoucherGuests>>(res, settings);
                if (lOriginalGuests.Count > 0)
                {
                    titleList.Text = "Guests";
                    titleList.IsVisible = true; searchBar.IsVisible = true; GuestsListView.IsVisible = true;

                    // remove repated
                    lOriginalGuests = lOriginalGuests.GroupBy(x => x.ID_Guest).Select(x => x.First()).ToList();

                    // order children -> staff
                    lOriginalGuests = lOriginalGuests.OrderBy(x => x.is_staff).ToList();

                    // cont numbers the copies 1..n in the final order. For example, ids 5, 3, 5
                    // become 5, 3 after deduplication. If 5 is staff and 3 is not, the stable sort
                    // gives 3 then 5, numbered 1 and 2.
                    int cont = 0;
                    foreach (VoucherGuests x in lOriginalGuests)
                    {
                        VoucherGuestsAux copy = new VoucherGuestsAux(x.ID_Voucher, x.ID_Guest, x.First_Name, x.Last_Name, x.age, x.ID_Voucher_Range, x.is_staff, x.ID_Product, x.Short_Description, x.Deleted, x.Created_By, x.Created_Date, x.Updated_By, x.Updated_Date, ++cont);
                        lGuests.Add(copy);
                    }
                }
                else
                {
                    // Only this empty branch marshals to the main thread. It hides the title, the
                    // search bar and the list together.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        titleList.Text = "";
                        titleList.IsVisible = false; searchBar.IsVisible = false; GuestsListView.IsVisible = false;
                    });
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }
        #endregion

        #region Metodos OnClick
        /// <summary>
        /// A voucher already emailed always gets a toast instead of the send page. Otherwise the
        /// send page opens when canSendAnyVoucher is true, or when it is false but the voucher is
        /// definitive. A voucher that is not definitive, without the flag, gets the "not
        /// definitive" toast.
        /// </summary>
        async void btnSendEmail_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (canSendAnyVoucher)
                {
                    #region SendVoucher
                    if (finalVoucher.Sent_Email)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.Toast("Voucher already sent");
                        });
                    }
                    else
                    {
                        await Navigation.PushAsync(new VoucherMealsSendPage(contact, finalVoucher, service));
                    }
                    #endregion
                }
                else
                {
                    if (finalVoucher.is_Definitive)
                    {
                        #region SendVoucher
                        if (finalVoucher.Sent_Email)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.Toast("Voucher already sent");
                            });
                        }
                        else
                        {
                            await Navigation.PushAsync(new VoucherMealsSendPage(contact, finalVoucher, service));
                        }
                        #endregion
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.Toast("You cannot send the voucher because it is not definitive");
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Runs the filter on a pool thread, then renumbers and shows the matches once the await
        /// resumes.
        /// </summary>
        async void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                List<VoucherGuestsAux> auxList = new List<VoucherGuestsAux>();

                IProgressDialog loading = UserDialogs.Instance.Loading("Searching guests...");
                // BeginRefresh and EndRefresh bracket the swap of ItemsSource. The loading dialog
                // is hidden only on the normal path.
                GuestsListView.BeginRefresh();

                await Task.Run(() =>
                {
                    auxList = searchGuests();
                });

                // Renumbering after the search makes the shown rows count from 1 instead of
                // keeping their positions in the full list.
                auxList = UpdateListCounter(auxList);

                GuestsListView.ItemsSource = auxList;
                GuestsListView.EndRefresh();
                loading.Hide();

            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        ///  IT IS LAUNCHED EACH CHARACTER CHANGED ON SEARCHBAR
        ///  FOR QUICK RESPONSE.
        /// </summary>
        void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                List<VoucherGuestsAux> auxList = new List<VoucherGuestsAux>();

                IProgressDialog loading = UserDialogs.Instance.Loading("Searching guests...");
                GuestsListView.BeginRefresh();

                // Empty or whitespace text puts back the full lGuests with its original numbers
                // instead of a renumbered copy.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    GuestsListView.ItemsSource = lGuests;
                }
                else
                {
                    // Runs synchronously on every keystroke, unlike the search button, which moves
                    // the filter off the UI thread.
                    auxList = searchGuests();

                    auxList = UpdateListCounter(auxList);

                    GuestsListView.ItemsSource = auxList;
                }

                GuestsListView.EndRefresh();
                loading.Hide();

            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds new objects instead of changing the items, so lGuests keeps its own numbers. For
        /// example, matches numbered 2 and 5 are shown as 1 and 2.
        /// </summary>
        List<VoucherGuestsAux> UpdateListCounter(List<VoucherGuestsAux> auxList)
        {
            List<VoucherGuestsAux> aux = new List<VoucherGuestsAux>();
            try
            {
                int cont = 0;
                foreach (VoucherGuestsAux z in auxList)
                {
                    aux.Add(new VoucherGuestsAux(z.ID_Voucher, z.ID_Guest, z.First_Name, z.Last_Name, z.age, z.ID_Voucher_Range, z.is_staff, z.ID_Product, z.Short_Description, z.Deleted, z.Created_By, z.Created_Date, z.Updated_By, z.Updated_Date, ++cont));
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
            // After an exception, the copies made before it are returned.
            return aux;
        }

        List<VoucherGuestsAux> searchGuests()
        {
            try
            {
                // Null text is treated as empty and lower-cased before specialCharsFormat is
                // applied.
                string text = (searchBar.Text ?? "").ToLower();
                text = new Varios(service).specialCharsFormat(text);
                List<VoucherGuestsAux> aux = new List<VoucherGuestsAux>();
                // Returns the lGuests list itself, not a copy, when the formatted text is empty.
                if (text.Equals(""))
                {
                    return lGuests;
                }
                else
                {
                    foreach (VoucherGuestsAux x in lGuests)
                    {
                        if (!aux.Contains(x))
                        {
                            // The name is lower-cased and stripped of acute and grave vowels. The
                            // search text is stripped the same way above, so typing "josé" or
                            // "jose" both match a stored "José".
                            string pacientFullName = x.FullName.ToLowerInvariant();
                            #region Quitar Tildes
                            if (pacientFullName.Contains("á"))
                            {
                                pacientFullName = pacientFullName.Replace("á", "a");
                            }
                            if (pacientFullName.Contains("à"))
                            {
                                pacientFullName = pacientFullName.Replace("à", "a");
                            }
                            if (pacientFullName.Contains("é"))
                            {
                                pacientFullName = pacientFullName.Replace("é", "e");
                            }
                            if (pacientFullName.Contains("è"))
                            {
                                pacientFullName = pacientFullName.Replace("è", "e");
                            }
                            if (pacientFullName.Contains("í"))
                            {
                                pacientFullName = pacientFullName.Replace("í", "i");
                            }
                            if (pacientFullName.Contains("ì"))
                            {
                                pacientFullName = pacientFullName.Replace("ì", "i");
                            }
                            if (pacientFullName.Contains("ó"))
                            {
                                pacientFullName = pacientFullName.Replace("ó", "o");
                            }
                            if (pacientFullName.Contains("ò"))
                            {
                                pacientFullName = pacientFullName.Replace("ò", "o");
                            }
                            if (pacientFullName.Contains("ú"))
                            {
                                pacientFullName = pacientFullName.Replace("ú", "u");
                            }
                            if (pacientFullName.Contains("ù"))
                            {
                                pacientFullName = pacientFullName.Replace("ù", "u");
                            }
                            #endregion
                            // A name match comes first. The lower-cased ChildOrStaff text is tried
                            // only when the name does not match, so each guest is added at most
                            // once.
                            if (pacientFullName.Contains(text))
                            {
                                aux.Add(x);
                            }
                            else
                            {
                                if (x.ChildOrStaff.ToString().ToLowerInvariant().Contains(text))
                                {
                                    aux.Add(x);
                                }
                            }
                        }
                    }
                    return aux;
                }

            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
            // Reached only after an exception, so a failed search shows no rows.
            return new List<VoucherGuestsAux>();
        }

        /// <summary>
        /// Joins the numbers with "&amp;". For example, 3, 7, 9 gives "3&amp;7&amp;9", a single 4
        /// gives "4", and an empty list gives "".
        /// </summary>
        string getListOfCircuitsAsString(List<int> list)
        {
            string circuits = "";
            try
            {
                foreach (int circ in list)
                {
                    if (string.IsNullOrEmpty(circuits))
                    {
                        circuits += circ;
                    }
                    else
                    {
                        circuits += "&" + circ;
                    }
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
            return circuits;
        }

        #endregion

        /// <summary>
        /// Runs on every appearance, so coming back from the send or menu page rebuilds the summary
        /// and reloads the guests. The summary is filled first, from the voucher already held,
        /// before the network call.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                VoucherSummary.SetTotals(this);
                await loadVoucherCallTask();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Fills the Resume tab from the voucher: reference, service, confirmation and sent
        /// state, one grid row per age range (guests and maximum) and a last row for staff.
        /// </summary>
        static class VoucherSummary
        {
            /// <summary>
            /// Reads only page.finalVoucher and writes straight into the page's labels and grid, so
            /// it needs the voucher set by the constructor.
            /// </summary>
            public static void SetTotals(VoucherMealsViewPage page)
            {
                VouchersBody v = page.finalVoucher;
                page.lblRef.Text = v.ID_Voucher.ToString();
                page.lblRequestedService.Text = v.Short_Description;
                // A missing confirmation number is shown as "-".
                page.lblConfirmationNumber.Text = string.IsNullOrEmpty(v.confirmation_number) ? "-" : v.confirmation_number;
                page.lblIsSent.Text = v.isSentText;
                // With no name, only the email text is shown. With a name N, it reads "N (email
                // text)".
                page.lblSentTo.Text = string.IsNullOrEmpty(v.Sent_To_Full_Name) ? v.sentToEmailText : v.Sent_To_Full_Name + " (" + v.sentToEmailText + ")";
                page.lblSentDate.Text = v.sentDateText;
                // The sent-to and sent-date rows are visible only when the voucher has been
                // emailed.
                page.lySentTo.IsVisible = page.lySentDate.IsVisible = v.Sent_Email;

                // Row 0 holds the headers; the rows below are built again on every call.
                Grid grid = page.gridVoucher;
                // The matching children are copied with ToList before removal, because removing
                // from the live collection while enumerating it would fail.
                foreach (View old in grid.Children.Where(c => Grid.GetRow(c) > 0).ToList())
                    grid.Children.Remove(old);
                // Drops every row definition after the header, so repeated appearances do not
                // stack rows.
                while (grid.RowDefinitions.Count > 1)
                    grid.RowDefinitions.RemoveAt(1);

                // Data rows start at 1 through ++row, so the header row 0 is never overwritten.
                int row = 0;
                // A null range list yields only the staff row. Item3 and Item4 fill the second and
                // third columns. For example, (0, 12, 4, 10) becomes "0 to 12 years", "4", "10" in
                // row 1.
                foreach (Tuple<int, int, int, int> range in v.lAgeRanges ?? new List<Tuple<int, int, int, int>>())
                {
                    // An upper age of 99 is the adult range, as in the voucher list.
                    string ages = range.Item2 == 99 ? "Adults" : range.Item1 + " to " + range.Item2 + " years";
                    AddRow(grid, ++row, ages, range.Item3.ToString(), range.Item4.ToString());
                }
                // Staff always come last, with Num_Staff in both count columns.
                AddRow(grid, ++row, "Staff", v.Num_Staff.ToString(), v.Num_Staff.ToString());
            }

            /// <summary>
            /// Adds one row 25 units high and one centred label per text in column order, with only
            /// the first column highlighted. For example, three texts fill columns 0, 1 and 2 of
            /// the given row.
            /// </summary>
            static void AddRow(Grid grid, int row, params string[] texts)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                for (int column = 0; column < texts.Length; column++)
                    grid.Children.Add(new Label { Text = texts[column], TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = column == 0 ? Color.Aqua : Color.Transparent }, column, row);
            }
        }

        private void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            // The push is not awaited, so the handler returns before the menu page is shown.
            Navigation.PushAsync(new MenuPage(contact, service));
        }
    }
}
