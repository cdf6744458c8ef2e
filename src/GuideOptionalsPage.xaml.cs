/*
 * Shows the optionals a guide contact has sold within a date range, and lets the user filter, sort
 * and email that data. The first appearance fetches the data through taskGetOptionals; later
 * appearances rebind the rows already in memory. originalListGO holds the full result set, and
 * listGO holds the rows currently shown. The two pickers rebuild listGO from originalListGO, and
 * header taps re-sort listGO in place of the shown rows. Every handler catches exceptions and
 * passes them to Varios.CheckResponse with the "exception" marker and this page's pageError key,
 * storing the result in checkRes.
 */
using Newtonsoft.Json;
using AppMobile.Models;
using System.Collections.Generic;
using System;
using AppMobile.RestWebService;
using AppMobile.Models.dao;
using Xamarin.Forms;
using System.Linq;
using Acr.UserDialogs;

namespace AppMobile
{
    public partial class GuideOptionalsPage : TabbedPage
    {
        private Contact contact;
        private ErrorMessageDAO errorMessageDAO;
        /// <summary>
        /// Page key passed to every CheckResponse call, so errors are reported against this page.
        /// </summary>
        private string pageError = "guideOptionals";
        private bool checkRes;
        /// <summary>
        /// Rows currently bound to OptionalsListView: the whole set, a filtered subset, or a sorted
        /// copy of either.
        /// </summary>
        private List<GuideOptional> listGO = new List<GuideOptional>();
        private List<GuideOptionalByProduct> listGOBP = new List<GuideOptionalByProduct>();
        /// <summary>
        /// True until the first OnAppearing, so date events raised while the page is built do not
        /// start a search.
        /// </summary>
        private bool flagFirstTime;
        private bool error;
        /// <summary>
        /// Unfiltered result set; the picker filters always start from this list, so earlier
        /// filters never narrow later ones.
        /// </summary>
        private List<GuideOptional> originalListGO = new List<GuideOptional>();
        private List<string> optionalsNameList = new List<string>();
        private List<string> paymentTypesList = new List<string>();
        /// <summary>
        /// One toggle per sortable column; true means the next tap on that column sorts ascending.
        /// </summary>
        private bool optDesc, typeDesc, refDesc, guestDesc;
        /// <summary>
        /// Date bounds sent with the mail requests; they start empty and are only read here.
        /// </summary>
        private string startDateFinal, endDateFinal;
        private bool flagEndPrimaryThread;
        private IRestWebApiService service;
        private Dictionary<string, object> paramsService = new Dictionary<string, object>();

        public GuideOptionalsPage(Contact contact, IRestWebApiService service)
        {
            try
            {

                InitializeComponent();
                this.service = service;
                this.contact = contact;
                titleLabel.Text = "Optionals sold by " + contact.FirstName + " " + contact.LastName;
                errorMessageDAO = ErrorMessageDAO.getInstance();
                checkRes = false;
                flagFirstTime = true;
                error = false;
                lblHeaderGuestsBP.Text = "#\nGuests";
                btnMail.Text = "Send me\nthe info";
                gridHeader.IsVisible = false;
                gridHeaderBP.IsVisible = false;
                optDesc = true;
                typeDesc = true;
                refDesc = true;
                guestDesc = true;
                lblOptional.IsVisible = false;
                lblPaymentType.IsVisible = false;
                OptionalPicker.IsVisible = false;
                TypePicker.IsVisible = false;
                startDateFinal = "";
                endDateFinal = "";
                flagEndPrimaryThread = false;

                // Default range runs from yesterday to six days after today, the same seven-day
                // span OnDateChangedFrom keeps; flagFirstTime is still true, so any date event
                // raised here skips the search.
                datePickerFrom.Date = DateTime.Now.AddDays(-1);
                datePickerTo.Date = datePickerFrom.Date.AddDays(7);
                CurrentPageChanged += (sender, e) =>
                {

                };
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        private void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            // Pushes the menu on top of this page, so returning to it runs OnAppearing again and
            // takes the cached-rows branch.
            Navigation.PushAsync(new MenuPage(contact, service));
        }

        protected async override void OnAppearing()
        {
            try
            {

                pt();

                #region "GuideOptionalsSaved is Saved"
                // Later appearances reuse the fetched rows and refill the pickers instead of
                // calling the service again.
                if (listGO != null && !flagFirstTime)
                {
                    this.OptionalsListView.ItemsSource = listGO;
                    fillPickers();
                    return;
                }
                #endregion

                // first time comes here
                flagFirstTime = false;

                #region "GuideOptionalsSaved is Null => Try API Rest"
                await taskGetOptionals();
                #endregion
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        private void fillPickers()
        {
            try
            {
                // Setting SelectedIndex below raises SelectedIndexChanged, which runs
                // listByOptionalAndPaymentType and re-applies the picker filters to
                // originalListGO.
                OptionalPicker.ItemsSource = optionalsNameList;
                TypePicker.ItemsSource = paymentTypesList;
                OptionalPicker.SelectedIndex = 0;
                TypePicker.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        private void OptionalPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                listByOptionalAndPaymentType();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        private void TypePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                listByOptionalAndPaymentType();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        private void HeaderTapped(object sender, EventArgs args)
        {
            try
            {
                // The tapped header label's own text is the sort key, so it must match a case
                // string in getSortedOptionals ("Optional", "Type", "#Ref" or "Guest").
                Label lbl = sender as Label;
                if (lbl == null)
                    return;

                // Sorting is skipped when there are no rows to reorder.
                if (listGO != null && listGO.Count > 0)
                    sortOptionals(lbl.Text);
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        public void OnDateChangedFrom(object sender, DateChangedEventArgs args)
        {
            try
            {
                DateTime auxDate = datePickerFrom.Date;
                // Keeps the range at seven days: a from date of day 1 moves the to date to day 8,
                // discarding any to date the user chose before.
                datePickerTo.Date = auxDate.AddDays(7);
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        public async void OnDateChangedTo(object sender, DateChangedEventArgs args)
        {
            // A new end date searches the new range; the first search is OnAppearing's.
            if (!flagFirstTime)
                await taskGetOptionals();
        }

        private async void OnButtonMailClicked(object sender, EventArgs args)
        {
            try
            {
                // The loading overlay is hidden right after the service call returns, before the
                // response is checked.
                UserDialogs.Instance.ShowLoading("Sending mail with the info", MaskType.Gradient);
                {
                    string wsName = "sendGuideSales";
                    // Unlike IconTapped, this request sends "3" and "1" in its last two arguments;
                    // Convert.ToInt32(true) is 1.
                    string checkResp = await service.SendGuideSales("", contact.IDContact + "", startDateFinal, endDateFinal, 3.ToString(), Convert.ToInt32(true).ToString());

                    UserDialogs.Instance.HideLoading();
                    checkRes = new Varios(service).CheckResponse(checkResp, pageError, wsName, this, null, contact);

                    if (checkRes)
                        return;
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        public async void IconTapped(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Sending mail with the info", MaskType.Gradient);
                {
                    string wsName = "sendGuideSales";
                    // Same request as the mail button, but with empty strings in the last two
                    // arguments.
                    string checkResp = await service.SendGuideSales("", contact.IDContact + "", startDateFinal, endDateFinal, "", "");

                    UserDialogs.Instance.HideLoading();
                    checkRes = new Varios(service).CheckResponse(checkResp, pageError, wsName, this, null, contact);

                    if (checkRes)
                        return;
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        private void listByOptionalAndPaymentType()
        {
            try
            {
                // When either picker has no selection, listGO keeps its current rows and is only
                // rebound below.
                if (OptionalPicker.SelectedItem != null && TypePicker.SelectedItem != null)
                {
                    string optSel = OptionalPicker.SelectedItem.ToString();
                    string typeSel = TypePicker.SelectedItem.ToString();
                    listGO = new List<GuideOptional>();

                    // "All" acts as a wildcard. For example, optional "X" with type "All" keeps
                    // only rows whose ShortDescription equals "X", whatever their payment type.
                    if (optSel.Equals("All") && typeSel.Equals("All"))
                    {
                        // Shares the original list instance rather than copying it; sorting later
                        // assigns a new list to listGO, so originalListGO keeps its order.
                        listGO = originalListGO;
                    }
                    else if (optSel.Equals("All") && !typeSel.Equals("All"))
                    {
                        foreach (GuideOptional go in originalListGO)
                        {
                            // Rows with no payment type are left out whenever a specific type is
                            // chosen.
                            if (go.PaymentTypeText != null && go.PaymentTypeText.Equals(typeSel))
                                listGO.Add(go);
                        }
                    }
                    else if (!optSel.Equals("All") && typeSel.Equals("All"))
                    {
                        foreach (GuideOptional go in originalListGO)
                        {
                            if (go.ShortDescription.Equals(optSel))
                                listGO.Add(go);
                        }
                    }
                    else
                    {
                        foreach (GuideOptional go in originalListGO)
                        {
                            if (go.PaymentTypeText != null && go.ShortDescription.Equals(optSel) && go.PaymentTypeText.Equals(typeSel))
                                listGO.Add(go);
                        }
                    }
                }
                // Marshals the rebind onto the UI thread, so the list updates correctly even when
                // a picker event arrives off the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    OptionalsListView.ItemsSource = listGO;//Here the list is updated, in screen
                });
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Sorts the rows currently shown, so an active filter stays applied and only the order
        /// changes.
        /// </summary>
        public void sortOptionals(String sortBy)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Sorting Optionals", MaskType.Gradient);
                listGO = getSortedOptionals(sortBy);
                OptionalsListView.ItemsSource = listGO;
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Builds a new ordered list from listGO and flips that column's toggle. For example, the
        /// first "Optional" tap sorts A to Z and sets optDesc to false, and the next tap sorts Z to
        /// A. Each column keeps its own toggle, so switching columns does not reset the others.
        /// </summary>
        private List<GuideOptional> getSortedOptionals(String sortBy)
        {
            try
            {
                List<GuideOptional> sortedList = new List<GuideOptional>();


                switch (sortBy)
                {
                    case "Optional":

                        if (optDesc)
                        {
                            // OrderBy is a stable sort, so rows with equal keys keep their current
                            // relative order.
                            sortedList = listGO.OrderBy(x => x.ShortDescription).Select(x => x).ToList();
                            optDesc = false;

                        }
                        else
                        {
                            sortedList = listGO.OrderByDescending(x => x.ShortDescription).Select(x => x).ToList();
                            optDesc = true;

                        }

                        break;
                    case "Type":
                        if (typeDesc)
                        {
                            sortedList = listGO.OrderBy(x => x.PaymentTypeText).Select(x => x).ToList();
                            typeDesc = false;

                        }
                        else
                        {
                            sortedList = listGO.OrderByDescending(x => x.PaymentTypeText).Select(x => x).ToList();
                            typeDesc = true;


                        }
                        break;
                    case "#Ref":
                        if (refDesc)
                        {
                            sortedList = listGO.OrderBy(x => x.IdReference).Select(x => x).ToList();
                            refDesc = false;

                        }
                        else
                        {
                            sortedList = listGO.OrderByDescending(x => x.IdReference).Select(x => x).ToList();
                            refDesc = true;


                        }
                        break;
                    case "Guest":
                        if (guestDesc)
                        {
                            sortedList = listGO.OrderBy(x => x.FullName).Select(x => x).ToList();
                            guestDesc = false;
                        }
                        else
                        {
                            sortedList = listGO.OrderByDescending(x => x.FullName).Select(x => x).ToList();
                            guestDesc = true;
                        }
                        break;
                }

                return sortedList;
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
            // Reached only after an exception, so the caller rebinds the unchanged rows.
            return listGO;
        }
    }
}
