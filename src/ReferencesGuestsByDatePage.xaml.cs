/*
 * Loads the departure guests for a contact and date from a REST service and shows them in a list,
 * one entry per reference, each with a multi-line name list and adult and child counts.
 * taskGetGuests runs on OnAppearing and OnDateChanged; it keeps the full grouped result in
 * allGuests and a working copy in guestsNames. The "my guests" switch rebuilds guestsNames from
 * allGuests, and the search bar filters guestsNames. After each change the adult and child totals
 * are recounted and written to the title label. Selecting an entry opens
 * ReferenceGuestsOptionalsPage for that reference on the picked date, and exceptions are passed to
 * Varios.CheckResponse.
 */
using Xamarin.Forms;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using AppMobile;
using Acr.UserDialogs;
using AppMobile.Models.dao;
using AppMobile.Models;

namespace AppMobile
{
    /// <summary>
    /// One list entry per reference. getGuests creates it from the first row seen for a reference,
    /// then fills Name, Adults and Childrens from every row with that IdReference.
    /// </summary>
    class DepartureGuestAux
    {
        public int IdReference { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int Age { get; set; }
        /// <summary>
        /// Copied from the first row of the reference; swMyGuests_Toggled keeps only entries where
        /// this is true.
        /// </summary>
        public bool MyReference { get; set; }
        public int Adults { get; set; }
        public int Childrens { get; set; }

        /// <summary>
        /// Name starts empty so getGuests can tell the first name from later ones. Adults and
        /// Childrens are left at zero until getGuests counts them.
        /// </summary>
        public DepartureGuestAux(int idReference, string code, int age, bool myReference)
        {
            IdReference = idReference;
            Name = "";
            Code = code;
            Age = age;
            MyReference = myReference;
        }
    }
}

namespace AppMobile
{
    public class GuestAux
    {
        public string IdGuest { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string IDRoomType { get; set; }
        public string RoomTypeDesc { get; set; }
        public string RoomNumber { get; set; }
        public string IdReference { get; set; }
        public string IdProvider { get; set; }
        public string BagNumber { get; set; }
        public string IdBag { get; set; }
        public string Checked { get; set; }
    }
}

namespace AppMobile
{
    public partial class ReferencesGuestsByDatePage : ContentPage
    {
        /// <summary>
        /// Passed to the detail and menu pages and to every CheckResponse call.
        /// </summary>
        private Contact contact;
        /// <summary>
        /// Page identifier given to CheckResponse with each error.
        /// </summary>
        private string pageError = "ReferencesGuestsByDate";
        /// <summary>
        /// Read only in the constructor to preset the date picker; later loads use datePicker.Date.
        /// </summary>
        private string date;
        private int numAdults;
        private int numChildren;
        /// <summary>
        /// Set by searchGuests: true when the search text is empty, false when a filter was
        /// applied.
        /// </summary>
        private bool defaultGuests;
        /// <summary>
        /// Raw per-person rows from the last service call, one or more per reference.
        /// </summary>
        private ObservableCollection<DepartureGuest> guests = new ObservableCollection<DepartureGuest>();
        /// <summary>
        /// Full grouped result of the last load, ignoring the switch; swMyGuests_Toggled always
        /// rebuilds from this.
        /// </summary>
        private ObservableCollection<DepartureGuestAux> allGuests = new ObservableCollection<DepartureGuestAux>();
        /// <summary>
        /// Unfiltered by search but filtered by the switch; this is the base that searches run on
        /// and that countGuests() totals.
        /// </summary>
        private ObservableCollection<DepartureGuestAux> guestsNames = new ObservableCollection<DepartureGuestAux>();
        private ErrorMessageDAO errorMessageDAO;
        /// <summary>
        /// True when CheckResponse reported on the service's error response; getGuests then returns
        /// an empty list.
        /// </summary>
        private Boolean checkRes;
        private RestWebService.IRestWebApiService service;

        public ReferencesGuestsByDatePage(Contact contact, string date, RestWebService.IRestWebApiService service)
        {
            try
            {
                InitializeComponent();
                this.service = service;
                this.contact = contact;
                this.date = date;
                titleLabel.Text = "Guests today";
                numAdults = 0;
                numChildren = 0;
                defaultGuests = true;
                errorMessageDAO = ErrorMessageDAO.getInstance();
                checkRes = false;
                // An empty string leaves the picker's own date. Any other value must be exactly
                // yyyy-MM-dd, or ParseExact throws and the catch below handles it.
                if (!date.Equals(""))
                {
                    datePicker.Date = DateTime.ParseExact(date, "yyyy-MM-dd", null);
                }

                GuestsListView.ItemSelected += async (sender, e) =>
                {
                    // Setting SelectedItem to null below raises ItemSelected again with a null
                    // item; this return stops that second event.
                    if (e.SelectedItem == null)
                    {
                        return;
                    }

                    ((ListView)sender).SelectedItem = null;
                    // Every ItemsSource set on this page holds DepartureGuestAux items, so the
                    // cast holds for any selected row.
                    int idCita = (e.SelectedItem as DepartureGuestAux).IdReference;
                    // The detail page gets the picker's current date, not the date passed to this
                    // constructor.
                    await Navigation.PushAsync(new ReferenceGuestsOptionalsPage(contact, idCita, datePicker.Date.ToString("yyyy-MM-dd"), service));
                };

            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }


        }

        private void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MenuPage(contact,service));
        }

        public async void OnDateChanged(object sender, DateChangedEventArgs args)
        {
            try
            {
                // Clears the search first so the reloaded list is shown without an old filter.
                searchBar.Text = "";
                await taskGetGuests();
                datePicker.HorizontalOptions = LayoutOptions.CenterAndExpand;
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }

        }
        //El mètode OnAppearing sirve para refrescar tu información cuando se ha estado en otra página y se regresa, siempre mete todo al inicio de la página

        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Runs every time the page becomes visible, so returning from the detail page
                // fetches the guests again.
                await taskGetGuests();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        public async Task taskGetGuests()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Loading guests", MaskType.Black);
                // A fresh load starts with the "my guests" filter off, which matches guestsNames
                // being set to all of allGuests below.
                swMyGuests.IsToggled = false;
                searchBar.Text = "";

                // The fetch and grouping run on a pool thread. The result is stored in allGuests
                // before the UI is updated.
                await Task.Run(async () =>
                {
                    ObservableCollection<DepartureGuestAux> value;
                    value = await getGuests();
                    return allGuests = value;
                });

                // A new collection holding the same entries, so later replacing guestsNames leaves
                // allGuests as loaded.
                guestsNames = new ObservableCollection<DepartureGuestAux>(allGuests);
                swMyGuests.IsToggled = false;


                // With no entries the counts are not recomputed and the title shows only the
                // message.
                if (guestsNames.Count == 0)
                {
                    titleLabel.Text = "There are not guests at";
                }
                else
                {
                    this.countGuests();
                    this.setGuestLabels();
                }

                GuestsListView.ItemsSource = guestsNames;
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }

        }

        private async Task<ObservableCollection<DepartureGuestAux>> getGuests()
        {
            try
            {            
                ObservableCollection<DepartureGuestAux> dataGuests = new ObservableCollection<DepartureGuestAux>();

                // Item1 holds the guest rows and Item2 holds an error response when the call
                // failed.
                Tuple<ObservableCollection<DepartureGuest>, ErrorResponse>  respSpGuests = await service.GetDepartureGuests(this.contact.IDContact.ToString(), this.datePicker.Date.ToString("yyyy-MM-dd"));

                // The error object is serialized to JSON for CheckResponse. Its boolean result
                // decides whether the rows are used.
                if (respSpGuests.Item2 != null)
                {
                    string jsonString = JsonConvert.SerializeObject(respSpGuests.Item2);
                    checkRes = new Varios(service).CheckResponse(jsonString, pageError, "GetDepartureGuests", this, null, contact);
                }
                else
                {
                    // With no error response the rows are always processed.
                    checkRes = false;
                }

                if (checkRes)
                {
                    return dataGuests;
                }
                else
                {
                    // Adding the guests
                    guests = respSpGuests.Item1;
                    // Grouping only compares each row with the previous one, so rows of a
                    // reference must be adjacent. Rows with references 5, 5, 7, 5 give three
                    // entries (5, 7, 5). The second pass then gives both 5 entries all three of
                    // that reference's names.
                    bool replace = true;
                    int currentReference = -1;
                    foreach (DepartureGuest guest in guests)
                    {
                        // An empty Code is shown as "-". This changes the source row before it is
                        // copied into the entry.
                        if (guest.Code.Equals(""))
                        {
                            guest.Code = "-";
                        }

                        if (replace)
                        {
                            replace = false;
                            DepartureGuestAux gAux = new DepartureGuestAux(guest.IdReference, guest.Code, guest.Age, guest.MyReference);
                            dataGuests.Add(gAux);
                            currentReference = guest.IdReference;
                        }
                        else if(currentReference != guest.IdReference)
                        {
                            DepartureGuestAux gAux = new DepartureGuestAux(guest.IdReference, guest.Code, guest.Age, guest.MyReference);
                            dataGuests.Add(gAux);
                            currentReference = guest.IdReference;
                        }
                    }

                    // Second pass: for each entry, every row is scanned, and the matching rows
                    // build the name list and the counts.
                    foreach (DepartureGuestAux guest in dataGuests)
                    {
                        guest.Adults = 0;
                        guest.Childrens = 0;

                        foreach (DepartureGuest departureGuest in guests)
                        {
                            if (guest.IdReference == departureGuest.IdReference)
                            {
                                // The first matching name is written as "Last, First"; each later
                                // one is added on a new line.
                                if (guest.Name.Equals(""))
                                {
                                    guest.Name = departureGuest.LastName + ", " + departureGuest.FirstName;
                                }
                                else
                                {
                                    guest.Name = guest.Name + "\n" + departureGuest.LastName + ", " + departureGuest.FirstName;
                                }

                                // A row with Age 99 adds to Adults and gets no age suffix. Any
                                // other age adds to Childrens and appends the age. For example,
                                // rows (Smith, John, 99) and (Smith, Ann, 7) give "Smith,
                                // John\nSmith, Ann (7 years)" with Adults 1 and Childrens 1.
                                if (departureGuest.Age != 99)
                                {
                                    // An age of exactly 1 uses the singular "year".
                                    if (departureGuest.Age == 1)
                                    {
                                        guest.Name += " (" + departureGuest.Age + " year)";
                                    }
                                    else
                                    {
                                        guest.Name += " (" + departureGuest.Age + " years)";
                                    }
                                        guest.Childrens++;
                                }
                                else
                                {
                                    guest.Adults++;
                                }
                            }
                        }
                    }
                    return dataGuests;
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
            // Reached only after an exception, so the caller gets an empty list instead of null.
            return new ObservableCollection<DepartureGuestAux>(); ;
        }

        protected async void OnSearchButtonTapped(object sender, EventArgs e)
        {
            try
            {
                ObservableCollection<DepartureGuestAux> auxList = new ObservableCollection<DepartureGuestAux>();

                UserDialogs.Instance.ShowLoading("Searching guests", MaskType.Black);
                GuestsListView.BeginRefresh();

                // searchGuests runs on a pool thread, and its result replaces auxList.
                await Task.Run(() =>
                {
                    return auxList = searchGuests();
                });


                // With no matches the previous totals are kept and only the title text changes.
                if (auxList.Count == 0)
                {
                    titleLabel.Text = "There are not guests for that search";
                }
                else if (defaultGuests)
                {
                    countGuests(auxList);
                    setGuestLabels();
                }
                else
                {
                    countGuests(auxList);
                    setGuestLabels();
                }
                
                GuestsListView.ItemsSource = auxList;
                GuestsListView.EndRefresh();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }

        }


        /// <summary>
        /// Funcion que realiza la busqueda de los pacientes en base a los filtros aplicados por el asistente
        /// </summary>
        private ObservableCollection<DepartureGuestAux> searchGuests()
        {
            try
            {
                // The search text is stripped of the same accents as the name.
                string searchText = searchBar.Text.ToLower();
                // Varios.specialCharsFormat is applied to the search text so it can be compared
                // with the accent-folded names below.
                searchText = new Varios(service).specialCharsFormat(searchText);
                ObservableCollection<DepartureGuestAux> cosOfClear = new ObservableCollection<DepartureGuestAux>();
                // An empty search returns the guestsNames instance itself, not a copy.
                if (searchText.Equals(""))
                {
                    defaultGuests = true;
                    return guestsNames;
                }
                else
                {
                    foreach (DepartureGuestAux g in guestsNames)
                    {

                        if (cosOfClear.Contains(g) == false)
                        {
                            string guestTitle = g.Name;
                            guestTitle = guestTitle.ToLowerInvariant();

                            // Only these lowercase acute and grave vowels are folded. Codes and
                            // reference numbers below are compared without folding.
                            if (guestTitle.Contains("á")) { guestTitle = guestTitle.Replace("á", "a"); }
                            if (guestTitle.Contains("à")) { guestTitle = guestTitle.Replace("à", "a"); }
                            if (guestTitle.Contains("é")) { guestTitle = guestTitle.Replace("é", "e"); }
                            if (guestTitle.Contains("è")) { guestTitle = guestTitle.Replace("è", "e"); }
                            if (guestTitle.Contains("í")) { guestTitle = guestTitle.Replace("í", "i"); }
                            if (guestTitle.Contains("ì")) { guestTitle = guestTitle.Replace("ì", "i"); }
                            if (guestTitle.Contains("ó")) { guestTitle = guestTitle.Replace("ó", "o"); }
                            if (guestTitle.Contains("ò")) { guestTitle = guestTitle.Replace("ò", "o"); }
                            if (guestTitle.Contains("ú")) { guestTitle = guestTitle.Replace("ú", "u"); }
                            if (guestTitle.Contains("ù")) { guestTitle = guestTitle.Replace("ù", "u"); }



                            // Checks are in this order: name, then code, then reference number as
                            // text, and each is a substring match. For example, searching "12"
                            // matches reference 3120.
                            if (guestTitle.Contains(searchText))
                            {
                                cosOfClear.Add(g);
                            }
                            else if (g.Code.ToString().ToLowerInvariant().Contains(searchText))
                            {
                                cosOfClear.Add(g);
                            }
                            else if (g.IdReference.ToString().ToLowerInvariant().Contains(searchText))
                            {
                                cosOfClear.Add(g);
                            }

                        }

                    }
                    defaultGuests = false;
                    return cosOfClear;
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }

            // Reached only when an exception was caught above.
            return new ObservableCollection<DepartureGuestAux>();
        }

        protected void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ObservableCollection<DepartureGuestAux> auxList = new ObservableCollection<DepartureGuestAux>();

                UserDialogs.Instance.ShowLoading("Searching guests", MaskType.Black);

                GuestsListView.BeginRefresh();
                // Whitespace-only text counts as a cleared filter: the totals are recounted over
                // guestsNames and the full list is shown.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // filter has been cleared
                    countGuests();
                    setGuestLabels();
                    GuestsListView.ItemsSource = guestsNames;
                }
                
                else
                {
                    // Unlike the search button handler, this runs on the UI thread for each text
                    // change.
                    auxList = searchGuests();
                    if (auxList.Count == 0)
                    {
                        // The totals from the previous list stay as they were; only the title
                        // changes.
                        titleLabel.Text = "There are not guests for that search";
                    }
                    else
                    {
                        countGuests(auxList);
                        setGuestLabels();
                    }

                    GuestsListView.ItemsSource = auxList;
    
                }
                GuestsListView.EndRefresh();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }
        
        /// <summary>
        /// When the switch is on, only entries with MyReference set are kept; when it is off, every
        /// entry of allGuests is kept. The result replaces guestsNames, so later searches only look
        /// within it.
        /// </summary>
        private void  swMyGuests_Toggled(object sender, ToggledEventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Loading guests", MaskType.Black);

            ObservableCollection<DepartureGuestAux> guestsAux = new ObservableCollection<DepartureGuestAux>();
            // The search is cleared so the list shown matches the switch filter alone.
            searchBar.Text = "";
            foreach (DepartureGuestAux guest in allGuests)
            {
                if(swMyGuests.IsToggled && guest.MyReference == true)
                {
                    guestsAux.Add(guest);
                }
                else if(!swMyGuests.IsToggled)
                {
                    guestsAux.Add(guest);
                }
            }
            GuestsListView.BeginRefresh();
            GuestsListView.ItemsSource = guestsAux;
            GuestsListView.EndRefresh();
            // A copy of guestsAux, so guestsNames is a separate collection from the one bound to
            // the list.
            guestsNames = new ObservableCollection<DepartureGuestAux>(guestsAux);
            countGuests();
            setGuestLabels();

            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Totals over guestsNames, so they reflect the switch filter and not any search text.
        /// </summary>
        private void countGuests()
        {
            numAdults = 0;
            numChildren = 0;

            foreach (DepartureGuestAux g in guestsNames)
            {
                numAdults += g.Adults;
                numChildren += g.Childrens;
            }
        }

        /// <summary>
        /// Uses the singular only when a count is exactly 1; zero uses the plural. For example, 1
        /// adult and 2 children give "Guests\n1 Adult and 2 Children".
        /// </summary>
        private void setGuestLabels()
        {
            string labelAdults = " Adults";
            string labelChildren = " Children";


            if (numAdults == 1)
            {
                labelAdults = " Adult";
            }
            if (numChildren == 1)
            {
                labelChildren = " Child";
            }

            titleLabel.Text = "Guests\n" + numAdults + labelAdults + " and " + numChildren + labelChildren;

        }
        /// <summary>
        /// Same totals as countGuests(), but over the given list, so search results get their own
        /// counts.
        /// </summary>
        private void countGuests(ObservableCollection<DepartureGuestAux> auxList)
        {
            numAdults = 0;
            numChildren = 0;

            foreach (DepartureGuestAux g in auxList)
            {
                numAdults += g.Adults;
                numChildren += g.Childrens;
            }
        }
    }
}
