/*
 * Shows a contact's pending references as a list of collapsible groups that a search can filter.
 * Each time the page appears, it asks the web service for references and their service rows. It
 * folds those rows into one header per reference, each with a summed total and a single body
 * listing its products and guests. Three header collections hold the state: listPRH keeps the full
 * headers with bodies, listPRHEmpty keeps body-less copies as the unfiltered view, and listPRHAux
 * holds what is on screen, whose Expanded flags drive UpdateListContent. Tapping a header toggles
 * that flag, and tapping a body opens the detail page for that reference's services.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace AppMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendingReferencesSelect : ContentPage
    {
        /// <summary>
        /// Passed to every CheckResponse call and to the pages pushed from here; its IDContact
        /// selects whose references are requested.
        /// </summary>
        private Contact contact;
        private ErrorMessageDAO errorMessageDAO;
        /// <summary>
        /// Holds the result of the last CheckResponse call; a true result after the web service
        /// call makes getReferences stop and return an empty list.
        /// </summary>
        private bool checkRes;
        private IRestWebApiService service;
        /// <summary>
        /// Page key passed to every CheckResponse call so errors are reported against this page.
        /// </summary>
        private readonly string pageError = "pendingReferencesSelect";
        /// <summary>
        /// Reference rows from the last web service reply, sorted by getReferences before they are
        /// grouped.
        /// </summary>
        private List<PendingReferences> listPR = new List<PendingReferences>();
        /// <summary>
        /// Service rows from the last reply; getReferences sums them per reference, and item
        /// selection filters them by ID_Reference for the detail page.
        /// </summary>
        private List<PendingReferencesServices> listPRS = new List<PendingReferencesServices>();
        /// <summary>
        /// Full headers, one per reference, each holding one body built from its services; search
        /// and item selection read from here.
        /// </summary>
        private ObservableCollection<PendingReferenceHeader> listPRH = new ObservableCollection<PendingReferenceHeader>();
        /// <summary>
        /// The headers currently bound to the list; HeaderTapped and UpdateListContent read their
        /// Expanded flags.
        /// </summary>
        private ObservableCollection<PendingReferenceHeader> listPRHAux = new ObservableCollection<PendingReferenceHeader>();
        /// <summary>
        /// Body-less header copies shown when the search text is blank.
        /// </summary>
        private ObservableCollection<PendingReferenceHeader> listPRHEmpty = new ObservableCollection<PendingReferenceHeader>();
        private ErrorResponse errMsg = new ErrorResponse();
        private Dictionary<string, Object> paramsService = new Dictionary<string, Object>();
        public PendingReferencesSelect(Contact contact, IRestWebApiService service)
        {
            try
            {
                // InitializeComponent must run first so titleLabel and ReferencesListView exist
                // before they are set below.
                InitializeComponent();
                this.service = service;
                this.titleLabel.Text = "";
                this.contact = contact;
                this.errorMessageDAO = ErrorMessageDAO.getInstance();
                this.checkRes = false;
                // The list stays hidden until taskGetReferences has a result to bind.
                ReferencesListView.IsVisible = false;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }
        //GROUP HEADER
        private void HeaderTapped(object sender, EventArgs args)
        {
            try
            {
                // Only a Grid sender is handled; any other sender returns without a change.
                Grid grid = sender as Grid;
                if (grid == null) return;
                // The reference ID is read from the Grid's second child as label text, so the
                // header template must keep an integer Label at index 1; a non-numeric text makes
                // int.Parse throw into the catch below.
                var childLabel = grid.Children.ElementAt(1);
                int id = int.Parse(((Label)childLabel).Text);

                // Every header in listPRHAux with that ID has its Expanded flag flipped.
                foreach (PendingReferenceHeader i in listPRHAux)
                {
                    if (i.IDReference == id)
                    {
                        if (i.Expanded)
                        {
                            i.Expanded = false;
                        }
                        else
                        {
                            i.Expanded = true;
                        }
                    }
                }
                // Rebinds the list so the flipped flag takes effect on screen.
                UpdateListContent();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }
        //UPDATE LIST
        private void UpdateListContent()
        {
            try
            {
                // Rebuilds the shown groups: an expanded header gets its bodies copied from the
                // matching full header in listPRH, and a collapsed one is emptied. Example: if
                // reference 7 is expanded and 9 is not, 7 shows its body and 9 shows only its
                // header row.
                ObservableCollection<PendingReferenceHeader> temp = new ObservableCollection<PendingReferenceHeader>();
                foreach (PendingReferenceHeader i in listPRHAux)
                {
                    if (i.Expanded)
                    {
                        // An expanded header with no match in listPRH is not added to temp, so it
                        // drops out of the list.
                        foreach (PendingReferenceHeader j in listPRH)
                        {
                            if (j.IDReference == i.IDReference)
                            {
                                i.ReferenceBody.Clear();
                                foreach (PendingReferenceBody item in j.ReferenceBody)
                                {
                                    i.Add(item);
                                }
                                temp.Add(i);
                            }
                        }
                    }
                    else
                    {
                        i.ReferenceBody.Clear();
                        temp.Add(i);
                    }
                }
                // listPRHAux becomes a new collection holding the same header objects as temp, so
                // later taps toggle the objects that are on screen.
                listPRHAux = new ObservableCollection<PendingReferenceHeader>(temp);
                ReferencesListView.ItemsSource = temp;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }
        //SEARCHBAR API
        protected void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            // The dialog is hidden on both the success and the exception path below.
            IProgressDialog loading = UserDialogs.Instance.Loading("Searching...");
            try
            {
                this.ReferencesListView.BeginRefresh();
                // Blank text restores the unfiltered view.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    this.titleLabel.Text = "Pending references.";
                    // The list binds listPRHEmpty itself, while listPRHAux gets fresh copies with
                    // the same Expanded flags. A later header tap therefore rebinds from those
                    // copies.
                    ReferencesListView.ItemsSource = listPRHEmpty;
                    listPRHAux = new ObservableCollection<PendingReferenceHeader>();
                    foreach (PendingReferenceHeader a in listPRHEmpty)
                    {
                        PendingReferenceHeader empty = new PendingReferenceHeader(false);
                        empty.IDReference = a.IDReference;
                        empty.IDReferenceParent = a.IDReferenceParent;
                        empty.FirstServiceDate = a.FirstServiceDate;
                        empty.FirstServiceDateText = a.FirstServiceDateText;
                        empty.totalPrice = a.totalPrice;
                        empty.IDCurrency = a.IDCurrency;
                        empty.currencyShort = a.currencyShort;
                        empty.totalPriceText = a.totalPriceText;
                        empty.Expanded = a.Expanded;
                        listPRHAux.Add(empty);
                    }
                }
                else
                {
                    // Non-blank text filters through searchReferences; an empty result changes
                    // only the title, and the empty list is still bound.
                    listPRHAux = searchReferences();
                    if (listPRHAux.Count == 0)
                        this.titleLabel.Text = "There are no pending references for that search.";
                    else
                        this.titleLabel.Text = "Pending references.";
                    this.ReferencesListView.ItemsSource = listPRHAux;
                }
                this.ReferencesListView.EndRefresh();
                loading.Hide();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
                loading.Hide();
            }
        }
        //SEARCH REFERNCE BY SEARCHBAR
        private ObservableCollection<PendingReferenceHeader> searchReferences()
        {
            try
            {
                Varios vr = new Varios(service);
                // The query is lowercased once, and each compared field is lowercased too, so the
                // match ignores case. The query and the guest names also pass through
                // specialCharsFormat before the compare.
                string searchText = vr.specialCharsFormat((this.searchBar.Text ?? "").ToLower());
                ObservableCollection<PendingReferenceHeader> temp = new ObservableCollection<PendingReferenceHeader>();
                // A query that is empty after formatting returns listPRHEmpty itself, not a copy.
                if (searchText.Equals(""))
                {
                    return this.listPRHEmpty;
                }
                else
                {
                    bool addRef = false;
                    // Scans the full headers so a match can carry its bodies. A header matches
                    // when its guest text, reference ID or date text contains the query. Example:
                    // ID 1052 with the query "05" matches, because "1052" contains "05".
                    foreach (PendingReferenceHeader item in listPRH)
                    {
                        addRef = false;
                        if (!temp.Contains(item))
                        {
                            // The ID and date tests sit inside this body loop, so a header with no
                            // bodies is never matched, even on its ID.
                            foreach (PendingReferenceBody body in item)
                            {
                                if (!temp.Contains(item))
                                {
                                    if (vr.specialCharsFormat(body.Guests.ToLowerInvariant()).Contains(searchText))
                                        addRef = true;
                                    else if (item.IDReference.ToString().ToLowerInvariant().Contains(searchText))
                                        addRef = true;
                                    else if ((item.FirstServiceDateText ?? "").ToLowerInvariant().Contains(searchText))
                                        addRef = true;

                                    if (addRef)
                                    {
                                        // Matches are returned as new header objects, so filtering
                                        // never changes listPRH.
                                        PendingReferenceHeader temp_ref = new PendingReferenceHeader(false);
                                        temp_ref.IDReference = item.IDReference;
                                        temp_ref.IDReferenceParent = item.IDReferenceParent;
                                        temp_ref.FirstServiceDate = item.FirstServiceDate;
                                        temp_ref.FirstServiceDateText = item.FirstServiceDateText;
                                        temp_ref.totalPrice = item.totalPrice;
                                        temp_ref.IDCurrency = item.IDCurrency;
                                        temp_ref.currencyShort = item.currencyShort;
                                        temp_ref.totalPriceText = item.totalPriceText;

                                        foreach (PendingReferenceBody body_item in item.ReferenceBody)
                                        {
                                            PendingReferenceBody prbNew = new PendingReferenceBody(body_item.Products, body_item.Guests, body_item.IDReference, body_item.IDReferenceParent, body_item.totalPrice, body_item.IDCurrency, body_item.currencyShort, body_item.totalPriceText);
                                            // A body is copied only when no equal body is already
                                            // in the copy.
                                            if (!temp_ref.ReferenceBody.Any(x => x.Equals(prbNew)))
                                                temp_ref.ReferenceBody.Add(prbNew);
                                        }
                                        // Carries over the Expanded flag of the same reference in
                                        // the current view, so a search keeps the groups the user
                                        // had opened.
                                        foreach (PendingReferenceHeader a in listPRHAux)
                                        {
                                            if (a.IDReference == temp_ref.IDReference)
                                            {
                                                temp_ref.Expanded = a.Expanded;
                                            }
                                        }
                                        temp.Add(temp_ref);
                                    }
                                }
                            }
                        }
                    }
                    return temp;
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
            // Reached only after an exception; callers get an empty collection, not null.
            return new ObservableCollection<PendingReferenceHeader>();
        }
        //SEARCHREFERNCES BUTTON
        protected async void OnSearchButtonTapped(object sender, EventArgs e)
        {
            IProgressDialog loading = UserDialogs.Instance.Loading("Searching...");
            try
            {
                this.ReferencesListView.BeginRefresh();
                // The search runs on a worker thread and assigns listPRHAux there. The title and
                // the list binding are set after the await.
                await Task.Run(() => { return this.listPRHAux = searchReferences(); });
                if (listPRHAux.Count == 0)
                    this.titleLabel.Text = "There are no pending references for that search.";
                else
                    this.titleLabel.Text = "Pending references.";

                this.ReferencesListView.ItemsSource = listPRHAux;
                this.ReferencesListView.EndRefresh();
                loading.Hide();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
                loading.Hide();
            }
        }
        //REQUEST API
        public async Task taskGetReferences()
        {
            IProgressDialog loading = UserDialogs.Instance.Loading("Searching pending references...");
            try
            {
                // getReferences returns listPRHEmpty itself on success, so after this line
                // listPRHAux and listPRHEmpty are the same collection until a tap or a search
                // replaces listPRHAux.
                await Task.Run(async () => { return this.listPRHAux = await getReferences(); });
                // With no references the search bar is hidden, since there is nothing to filter.
                if (listPRHAux.Count == 0)
                {
                    this.ReferencesListView.ItemsSource = this.listPRHAux;
                    this.ReferencesListView.IsVisible = true;
                    this.searchBar.IsVisible = false;
                    this.titleLabel.Text = "There are no pending references for you with these parameters.";
                }
                else
                {
                    this.ReferencesListView.ItemsSource = this.listPRHAux;
                    this.ReferencesListView.IsVisible = true;
                    this.searchBar.IsVisible = true;
                    this.titleLabel.Text = "Pending references.";
                }
                loading.Hide();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
                loading.Hide();
            }
        }
        /// <summary>
        /// Calls the web service, then groups its rows into headers. It fills listPRH with full
        /// headers and listPRHAux with body-less copies, then copies those into listPRHEmpty, which
        /// it returns. Any exception, such as a price that fails to parse, lands in the catch and
        /// returns listPRHEmpty, which is still empty at that point.
        /// </summary>
        private async Task<ObservableCollection<PendingReferenceHeader>> getReferences()
        {
            try
            {
                List<int> references = new List<int>();
                List<int> products = new List<int>();
                List<String> guests = new List<String>();
                // All three collections are replaced, so a reload on each appearance starts from
                // empty lists.
                this.listPRH = new ObservableCollection<PendingReferenceHeader>();
                this.listPRHAux = new ObservableCollection<PendingReferenceHeader>();
                this.listPRHEmpty = new ObservableCollection<PendingReferenceHeader>();
                int i = 3;

                string WSNAME = "ReferencesSearchDT";
                // i goes to the service as a string, next to the contact's ID.
                var wsResp = await service.ReferencesSearchDT(contact.IDContact, i.ToString(), true);

                string strOperation = JsonConvert.SerializeObject(wsResp.Item1);
                // The first item of the reply is serialized to JSON so CheckResponse can inspect
                // it.
                checkRes = new Varios(service).CheckResponse(strOperation, pageError, WSNAME, this, null, contact);
                if (checkRes)
                    return this.listPRH;

                this.listPR = wsResp.Item2;
                // OrderBy is a stable sort, so ordering by ID and then by date gives a list by
                // date, with ties in ID order. Example: references 7 and 3 on the same date come
                // out 3 before 7.
                this.listPR = this.listPR.OrderBy(x => x.ID_Reference).ToList();
                this.listPR = this.listPR.OrderBy(x => x.First_Service_Date).ToList();

                this.listPRS = wsResp.Item3;

                PendingReferenceHeader prh = new PendingReferenceHeader(false);
                string productsText = "";
                string guestText = "";

                foreach (PendingReferences item in listPR)
                {
                    // Only the first row for a reference builds a header; later rows with the same
                    // ID leave prh pointing at the header already added.
                    if (!references.Exists(x => { return x == item.ID_Reference; }))
                    {
                        references.Add(item.ID_Reference);
                        prh = new PendingReferenceHeader(false);
                        prh.IDReference = item.ID_Reference;
                        prh.IDReferenceParent = item.ID_Reference_Parent;
                        prh.FirstServiceDate = item.First_Service_Date;
                        prh.FirstServiceDateText = item.First_Service_Date.ToString("yyyy-MM-dd");
                        prh.IDCurrency = item.ID_Currency;
                        prh.currencyShort = item.Currency_Short;
                        prh.totalPrice = 0;
                        productsText = "";
                        guestText = "";
                        products.Clear();
                        guests.Clear();
                        // All service rows of this reference add to the total. Products are listed
                        // once per ID_Product and guests once per exact Full_Name, one per line.
                        // Example: two rows for product 12 and guests "A" and "B" give one product
                        // line and "A\nB".
                        foreach (PendingReferencesServices refService in listPRS)
                        {
                            if (item.ID_Reference == refService.ID_Reference)
                            {
                                // The amounts keep their cents. Example: Price "125.90", guide
                                // "10.50" and driver "0.00" add up to 136.40.
                                decimal price = decimal.Parse(refService.Price, CultureInfo.InvariantCulture);
                                decimal guildPrice = decimal.Parse(refService.Guide_Commission_At_Reference_Currency, CultureInfo.InvariantCulture);
                                decimal driverPrice = decimal.Parse(refService.Driver_Commission_At_Reference_Currency, CultureInfo.InvariantCulture);
                                prh.totalPrice += (price + guildPrice + driverPrice);
                                if (!products.Exists(x => { return x == refService.ID_Product; }))
                                {
                                    products.Add(refService.ID_Product);
                                    if (productsText.Equals(""))
                                        productsText = refService.Short_Description;
                                    else
                                        productsText = productsText + "\n" + refService.Short_Description;
                                }
                                if (!guests.Exists(x => { return x.Equals(refService.Full_Name); }))
                                {
                                    guests.Add(refService.Full_Name);
                                    if (guestText.Equals(""))
                                        guestText = refService.Full_Name;
                                    else
                                        guestText = guestText + "\n" + refService.Full_Name;
                                }
                            }
                        }
                    }
                    // A repeated reference row finds its header already in listPRH here and is
                    // skipped, so each ID appears once.
                    bool exists = false;
                    foreach (PendingReferenceHeader xitem in listPRH)
                    {
                        if (!exists && xitem.IDReference == prh.IDReference)
                            exists = true;
                    }
                    if (!exists)
                    {
                        // Built after all services are summed. Example: totalPrice 136.40 with
                        // currency "EUR" gives "Total: 136.4 EUR", and 135.00 gives "Total: 135 EUR".
                        prh.totalPriceText = "Total: " + prh.totalPrice.ToString("0.##") + " " + prh.currencyShort;
                        // The copy in listPRHAux has no body, and its header row alone stands for
                        // the reference until it is expanded.
                        PendingReferenceHeader prhAux = new PendingReferenceHeader(false);
                        prhAux.IDReference = prh.IDReference;
                        prhAux.IDReferenceParent = prh.IDReferenceParent;
                        prhAux.FirstServiceDate = prh.FirstServiceDate;
                        prhAux.FirstServiceDateText = prh.FirstServiceDateText;
                        prhAux.totalPrice = prh.totalPrice;
                        prhAux.IDCurrency = prh.IDCurrency;
                        prhAux.currencyShort = prh.currencyShort;
                        prhAux.totalPriceText = prh.totalPriceText;
                        this.listPRHAux.Add(prhAux);

                        // Each full header gets exactly one body, carrying the joined product and
                        // guest text and the totals.
                        PendingReferenceBody prb = new PendingReferenceBody(productsText, guestText, prh.IDReference, prh.IDReferenceParent, prh.totalPrice, prh.IDCurrency, prh.currencyShort, prh.totalPriceText);
                        prh.Add(prb);
                        prh.Expanded = true;
                        this.listPRH.Add(prh);
                    }
                }
                // Copies each header into listPRHEmpty, which keeps its own objects, as the
                // unfiltered view.
                foreach (PendingReferenceHeader prhAux in listPRHAux)
                {
                    if (!listPRHEmpty.Any(x => x == prhAux))
                    {
                        PendingReferenceHeader prhAux2 = new PendingReferenceHeader(false);
                        prhAux2.IDReference = prhAux.IDReference;
                        prhAux2.IDReferenceParent = prhAux.IDReferenceParent;
                        prhAux2.FirstServiceDate = prhAux.FirstServiceDate;
                        prhAux2.FirstServiceDateText = prhAux.FirstServiceDateText;
                        prhAux2.totalPrice = prhAux.totalPrice;
                        prhAux2.IDCurrency = prhAux.IDCurrency;
                        prhAux2.currencyShort = prhAux.currencyShort;
                        prhAux2.totalPriceText = prhAux.totalPriceText;
                        listPRHEmpty.Add(prhAux2);
                    }
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
            return listPRHEmpty;
        }
        private void ReferencesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Returns early when the selection is cleared to null.
                if (e.SelectedItem == null)
                    return;

                PendingReferenceBody prbSelected = (PendingReferenceBody)e.SelectedItem;
                PendingReferenceHeader prhSelected = new PendingReferenceHeader(false);

                // The tapped body's IDReference selects the full header; if none matches, First
                // throws into the catch.
                prhSelected = listPRH.First(x => x.IDReference == prbSelected.IDReference);
                // Only the service rows of this reference go to the detail page.
                List<PendingReferencesServices> lista = listPRS.FindAll(x => x.ID_Reference == prhSelected.IDReference);
                Navigation.PushAsync(new PendingReferencesView(this.contact, prhSelected, lista, service));
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // OnAppearing also runs when the page returns from the detail or menu page, so the
                // list is reloaded from the service each time.
                await taskGetReferences();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

        }
        //MENU
        void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            // Opens the menu with the same contact and service instance.
            Navigation.PushAsync(new MenuPage(this.contact, service));
        }

        void swGuests_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {

        }
    }
}
