/*
 * Shows one meals voucher on a tabbed page. The constructor fills the header labels from the
 * voucher: confirmation number, meal type, sent state and age-range captions. OnAppearing then
 * loads the guest list through loadVoucherCallTask. When the voucher is both opened and sent, only
 * confirmed guests are listed and per-age-range confirmed counts are appended to labels; otherwise
 * every guest is listed. searchGuests stores the shown list in currentListGuests, which the search
 * box filters afterwards. The send button checks the voucher's state before handing it on, and an
 * Android-only popup menu is set up according to the voucher kind.
 */
using Acr.UserDialogs;
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.Models.Entities;
using AppMobile.ServiceResponses;
using AppMobile.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppMobile
{
#pragma warning disable CS1998
#pragma warning disable CS0612
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoucherMealsViewPage : TabbedPage
    {
        #region ATTRIBUTES

        /// <summary>
        /// Guest list taken from the voucher in the constructor; it stays an empty list when the
        /// voucher has none.
        /// </summary>
        List<VoucherGuestsAux> originalListGuests = new List<VoucherGuestsAux>();

        /// <summary>
        /// Text each confirmed label had before its count was first added.
        /// </summary>
        Dictionary<Label, string> confirmedLabelBaseTexts = new Dictionary<Label, string>();

        #endregion ATTRIBUTES

        public VoucherMealsViewPage(MealsVoucherAux voucher)
        {
            InitializeComponent();

            try
            {
                this.voucher = voucher;

                var titles = new Valoration();

                if (voucher.listGuests != null)
                {
                    originalListGuests = voucher.listGuests;
                }
                voucher.listGuests = originalListGuests;

                titles.MealsConfirmation = voucher.confirmationNumber;
                titles.MealsProvider = voucher.service;
                // Uses originalListGuests, which is never null.
                titles.NUmGuests = originalListGuests.Count.ToString();
                // A meal type matching none of the three options leaves RequestedService unset.
                if(voucher.typeOfMeal == (int)Constants.PossibilityOfCreateOptions.Breakfast)
                    titles.RequestedService = App.Current.Resources["BreakfastCanada"].ToString();
                else if (voucher.typeOfMeal == (int)Constants.PossibilityOfCreateOptions.Lunch)
                    titles.RequestedService = App.Current.Resources["Lunch"].ToString();
                else if (voucher.typeOfMeal == (int)Constants.PossibilityOfCreateOptions.Dinner)
                    titles.RequestedService = App.Current.Resources["DinnerCanada"].ToString();

                if (voucher.sent)
                    titles.IsSent = App.Current.Resources["Yes"].ToString();
                else
                    titles.IsSent = App.Current.Resources["No"].ToString();
                
                titles.SentTo = voucher.sentTo;
                titles.SentTime = voucher.SentTime;

                // An unsent voucher has no recipient or send time to show, so both rows are
                // hidden.
                if (!voucher.sent)
                {
                    lySentTo.IsVisible = false;
                    lySentDate.IsVisible = false;
                }

                lblAgeRange1.Text = titles.AgeRange1;
                lblAgeRange2.Text = titles.AgeRange2;
                lblAgeRange3.Text = titles.AgeRange3;
                lblAgeRange4.Text = titles.AgeRange4;
                lblAgeRange5.Text = titles.AgeRange5;
                lblAgeRange6.Text = titles.AgeRange6;

                lblAgeRange1Max.Text = titles.AgeRangeMax1;
                lblAgeRange2Max.Text = titles.AgeRangeMax2;
                lblAgeRange3Max.Text = titles.AgeRangeMax3;
                lblAgeRange4Max.Text = titles.AgeRangeMax4;
                lblAgeRange5Max.Text = titles.AgeRangeMax5;
                lblAgeRange6Max.Text = titles.AgeRangeMax6;

                // Appends rather than replaces, so the staff tag keeps its XAML text followed by
                // the maximum in parentheses.
                lblStaffTag.Text += " (" + titles.StaffTagMax + ") ";

                lblConfirmationNumber.Text = titles.MealsConfirmation;
                lblRequestedService.Text = titles.RequestedService;
                lblIsSent.Text = titles.IsSent;
                lblSentTo.Text = titles.SentTo;
                lblSentDate.Text = titles.SentTime;
                lblRef.Text = voucher.foiNumber;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                // Errors while building the page are reported through CheckResponse with the
                // "exception" kind, and any loading indicator is dismissed first.
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        #region VIEW MODELS

        /// <summary>
        /// Null until searchGuests runs; editSearchBox uses it to tell whether the loaded list
        /// exists yet.
        /// </summary>
        private List<VoucherGuestsAux> currentListGuests;
        private MealsVoucherAux voucher;

        #endregion VIEW MODELS

        #region PAGE EVENTS

        /// <summary>
        /// Runs on every appearance, so the counts and list are rebuilt each time;
        /// setConfirmedCount keeps the labels from accumulating suffixes.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                await loadVoucherCallTask();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null, "OnAppearing");
            }
        }

        public async void OnButtonSendEmailClicked(object sender, EventArgs e)
        {
            // The checks run in order and the first that matches shows its alert and stops. Only a
            // voucher that is not sent now, not already sent and not definitive reaches
            // requestSendMealsVoucher.
            if (voucher.isSentNow)
            {
                // The alert is posted to the main thread and not awaited, so the handler returns
                // at once.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlert("Error", "This update is already sent. You can not send it again.", "Ok");
                });
                return;
            }

            if (voucher.sent)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlert("Error", "This voucher is already sent. You can not send it again.", "Ok");
                });
                return;
            }

            if (voucher.confirmationKind == (int)Constants.ConfirmationKind.Definitive)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlert("Error", "There is a definitive voucher in the previous list and you can only send that one. Go back and select it to send it by mail.", "Ok");
                });
                return;
            }

            requestSendMealsVoucher(voucher);
        }

        public void addHamburguerMenu(object sender, EventArgs e)
        {
            // On other platforms the handler does nothing.
            if (Device.OS == TargetPlatform.Android)
            {
                // Every editing entry is hidden, because this page only views the voucher.
                var hamburguerMenuPopup = new HamburguerMenuPopup(service, this);
                hamburguerMenuPopup.goToVoucherLists(service, false);
                hamburguerMenuPopup.pageStack = Navigation;
                hamburguerMenuPopup.hideCancelVoucherMenu();
                hamburguerMenuPopup.hideEditService();
                hamburguerMenuPopup.hideEditPassenger();
                hamburguerMenuPopup.hideEditVoucher();
                // A definitive voucher gets neither go-back entry. Any other kind gets
                // authorization navigation instead, and only the go-back-to-voucher entry is
                // hidden.
                if (voucher.confirmationKind == (int)Constants.ConfirmationKind.Definitive)
                {
                    hamburguerMenuPopup.hideGoBackAuthorization();
                    hamburguerMenuPopup.hideGoBackVoucher();
                }
                else
                {
                    hamburguerMenuPopup.goToAuthorization(service, false, false);
                    hamburguerMenuPopup.goToAuthorizationsLists(service, false);
                    hamburguerMenuPopup.hideGoBackVoucher();

                }
                PopupNavigation.PushAsync(hamburguerMenuPopup);
            }
        }

        #endregion PAGE EVENTS

        #region METHODS

        public void editSearchBox(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (currentListGuests != null)
                {
                    // Filtering works from the list searchGuests loaded, which holds only
                    // confirmed guests for an opened, sent voucher.
                    List<VoucherGuestsAux> auxlist = currentListGuests;

                    // Case-insensitive substring match on passenger number, last name or first
                    // name; for example, "smi" matches a last name of "Smith". The query is
                    // deferred, so it is evaluated again by Any, by the list view and by ToList.
                    var del = from d in auxlist where (d.passengerNumber.ToLower().Contains(searchBar.Text.ToLower()) || d.passengerLastName.ToLower().Contains(searchBar.Text.ToLower()) || d.passengerFirstName.ToLower().Contains(searchBar.Text.ToLower())) select d;
                    // When nothing matches, the list and title keep their previous contents
                    // instead of going empty.
                    if (del.Any())
                    {
                        GuestsListView.ItemsSource = del;
                        titleList.Text = App.Current.Resources["FoundGuests"].ToString() + " " + del.ToList().Count.ToString();
                    }
                }
                else
                {
                    // Before the list has loaded, the full voucher list is searched.
                    List<VoucherGuestsAux> auxlist = voucher.listGuests;

                    var del = from d in auxlist where (d.passengerNumber.ToLower().Contains(searchBar.Text.ToLower()) || d.passengerLastName.ToLower().Contains(searchBar.Text.ToLower()) || d.passengerFirstName.ToLower().Contains(searchBar.Text.ToLower())) select d;
                    if (del.Any())
                    {
                        GuestsListView.ItemsSource = del;
                        titleList.Text = App.Current.Resources["FoundGuests"].ToString() + " " + del.ToList().Count.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                var checkRes = new Varios().CheckResponse("exception", pageError, null, this, ex, contact, voucher.confirmationNumber, "editSearchBox");
            }
        }

        public async Task loadVoucherCallTask()
        {
            try
            {
                // A FOI copy never shows the sent-to or sent-date rows, even when the voucher was
                // sent.
                if (voucher.foiCopy)
                {
                    lySentDate.IsVisible = false;
                    lySentTo.IsVisible = false;
                }

                // Confirmed counts appear only for a voucher that is both opened and sent. Each
                // count is appended after the label's original text, so running this twice
                // replaces the earlier " / n".
                if (voucher.opened && voucher.sent)
                {
                    bvNumStaff.IsVisible = true;
                    lblAgeRanges.IsVisible = true;
                    lblConfirmed.IsVisible = true;
                    lblPossibilityOfSales.IsVisible = false;

                    // This first range counts every confirmed guest younger than the second range.
                    setConfirmedCount(lblAgeRange1Confirmed, voucher.listGuests.Where(o => o.confirmed && Convert.ToInt32(o.age) < 2).ToList().Count);
                    // Bounds are inclusive whole-year ages, and the ranges 2–10, 11–16, 17–19 and
                    // 20–64 leave no gaps. For example, a confirmed guest aged 15 is counted only
                    // in range 3. An age that Convert.ToInt32 cannot convert raises an exception,
                    // which the catch below handles.
                    setConfirmedCount(lblAgeRange2Confirmed, voucher.listGuests.Where(o => o.confirmed && Convert.ToInt32(o.age) >= 2 && Convert.ToInt32(o.age) <= 10).ToList().Count);
                    setConfirmedCount(lblAgeRange3Confirmed, voucher.listGuests.Where(o => o.confirmed && Convert.ToInt32(o.age) >= 11 && Convert.ToInt32(o.age) <= 16).ToList().Count);
                    setConfirmedCount(lblAgeRange4Confirmed, voucher.listGuests.Where(o => o.confirmed && Convert.ToInt32(o.age) >= 17 && Convert.ToInt32(o.age) <= 19).ToList().Count);
                    setConfirmedCount(lblAgeRange5Confirmed, voucher.listGuests.Where(o => o.confirmed && Convert.ToInt32(o.age) >= 20 && Convert.ToInt32(o.age) <= 64).ToList().Count);
                    // This last range counts every confirmed guest aged 65 or older.
                    setConfirmedCount(lblAgeRange6Confirmed, voucher.listGuests.Where(o => o.confirmed && Convert.ToInt32(o.age) >= 65).ToList().Count);
                }

                List<VoucherGuestsAux> auxList = null;
                // The filter runs off the UI thread. The list view is assigned only after the
                // await, back on the caller's context.
                await Task.Run(() => auxList = searchGuests());
                GuestsListView.ItemsSource = auxList;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        /// <summary>
        /// Assigns currentListGuests as a side effect, so editSearchBox searches this same list
        /// later. In the unfiltered case it is the same list instance as voucher.listGuests.
        /// </summary>
        private List<VoucherGuestsAux> searchGuests()
        {
            if (voucher.opened && voucher.sent)
            {
                currentListGuests = voucher.listGuests.Where(o => o.confirmed).ToList();
            }
            else
            {
                currentListGuests = voucher.listGuests;
            }
            return currentListGuests;
        }

        private void setConfirmedCount(Label label, int count)
        {
            string baseText;
            // The text is saved the first time a label is seen, before any count is added, and
            // later calls reuse that saved text.
            if (!confirmedLabelBaseTexts.TryGetValue(label, out baseText))
            {
                baseText = label.Text;
                confirmedLabelBaseTexts[label] = baseText;
            }
            // For example, a label first reading "0-1" becomes "0-1 / 3"; a later call with 4
            // gives "0-1 / 4", not "0-1 / 3 / 4".
            label.Text = baseText + " / " + count;
        }


        #endregion METHODS
    }
#pragma warning restore CS0612
#pragma warning restore CS1998
}
