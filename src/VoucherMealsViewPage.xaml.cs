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
        #region Metodos LoadData

        async Task loadVoucherTask()
        {
            try
            {
                string wsName = "GetVoucher";
                string res = await service.GetVoucher(finalVoucher.ID_Voucher.ToString());

                checkRes = new Varios(service).CheckResponse(res, pageError, wsName, this, null, contact);
                // CheckResponse is handed the raw response and reports a failure; in that case
                // nothing is parsed and the list is left as it was.
                if (checkRes)
                {
                    return;
                }

                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                // Null and unknown JSON members are ignored, so fields the model lacks do not make
                // this fail.
                lOriginalGuests = JsonConvert.DeserializeObject<List<VoucherGuests>>(res, settings);
                // If the service returns a JSON null, lOriginalGuests is null here, and the
                // exception ends up in the catch below.
                if (lOriginalGuests.Count > 0)
                {
                    titleList.Text = "Guests";
                    titleList.IsVisible = true; searchBar.IsVisible = true; GuestsListView.IsVisible = true;

                    // remove repated
                    lOriginalGuests = lOriginalGuests.GroupBy(x => x.ID_Guest).Select(x => x.First()).ToList();

                    // order children -> staff
                    lOriginalGuests = lOriginalGuests.OrderBy(x => x.is_staff).ToList();

                    int cont = 0;
                    foreach (VoucherGuests x in lOriginalGuests)
                    {
                        // Each loaded guest gets a 1-based position after the duplicates are
                        // removed and the list is sorted, so the numbers follow the order shown.
                        VoucherGuestsAux copy = new VoucherGuestsAux(x.ID_Voucher, x.ID_Guest, x.First_Name, x.Last_Name, x.age, x.ID_Voucher_Range, x.is_staff, x.ID_Product, x.Short_Description, x.Deleted, x.Created_By, x.Created_Date, x.Updated_By, x.Updated_Date, ++cont);
                        // lGuests is only added to here, so each call appends to whatever it
                        // already holds.
                        lGuests.Add(copy);
                    }
                }
                else
                {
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
                    // When canSendAnyVoucher is false, a voucher can only be sent once it is
                    // definitive; in both branches a voucher already e-mailed only shows a toast.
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

        async void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                List<VoucherGuestsAux> auxList = new List<VoucherGuestsAux>();

                IProgressDialog loading = UserDialogs.Instance.Loading("Searching guests...");
                GuestsListView.BeginRefresh();

                // The filter runs off the UI thread and reads searchBar.Text there, then the
                // counter update and ItemsSource assignment run back on the calling context after
                // the await.
                await Task.Run(() =>
                {
                    auxList = searchGuests();
                });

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

                // Blank or whitespace-only text shows lGuests itself, keeping the numbers from
                // loading.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    GuestsListView.ItemsSource = lGuests;
                }
                else
                {
                    // The filter runs on the UI thread on every keystroke, so its cost grows with
                    // the number of guests.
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
        /// Rebuilds each result with a counter that starts again at 1, so a filtered list is
        /// numbered 1..n in its own order, not by each guest's place in the full list. For example,
        /// the 2nd and 5th guests shown alone get 1 and 2.
        /// </summary>
        List<VoucherGuestsAux> UpdateListCounter(List<VoucherGuestsAux> auxList)
        {
            List<VoucherGuestsAux> aux = new List<VoucherGuestsAux>();
            // Exceptions are passed to CheckResponse and the list built so far is returned, so a
            // failure part-way gives a shorter list, never null.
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
            return aux;
        }

        List<VoucherGuestsAux> searchGuests()
        {
            try
            {
                // ToLower uses the current culture while the names use ToLowerInvariant; the two
                // can differ for some letters in some cultures.
                string text = searchBar.Text.ToLower();
                List<VoucherGuestsAux> aux = new List<VoucherGuestsAux>();
                // Only the empty string returns the full guest list; text made only of spaces goes
                // on to the filter and matches names that contain a space.
                if (text.Equals(""))
                {
                    return lGuests;
                }
                else
                {
                    foreach (VoucherGuestsAux x in lGuests)
                    {
                        // aux starts empty and gains at most one entry per guest, so this check
                        // never finds one already added.
                        if (!aux.Contains(x))
                        {
                            // The name is lower-cased and stripped of acute and grave vowels. The
                            // search text is only lower-cased, so typing "josé" never matches a
                            // stored "José", while "jose" does.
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
                            // A guest whose name misses the text is still kept if the text appears
                            // in its ChildOrStaff value, which lets staff search by guest type as
                            // well as by name.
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
            // Only reached after an exception, so a failed search shows an empty list rather than
            // the old one.
            return new List<VoucherGuestsAux>();
        }

        string getListOfCircuitsAsString(List<int> list)
        {
            string circuits = "";
            try
            {
                foreach (int circ in list)
                {
                    // Values are joined with "&" and no leading separator, for example [3, 7, 9]
                    // gives "3&7&9"; an empty list gives "".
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

        protected override async void OnAppearing()
        {
            try
            {
                // Totals are set before the voucher load starts, so they do not wait for the
                // guests from the service.
                VoucherSummary.SetTotals(this);
                await loadVoucherCallTask();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        private void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            // The push is not awaited, so an error from the navigation is not caught by this
            // handler.
            Navigation.PushAsync(new MenuPage(contact, service));
        }
    }
}
