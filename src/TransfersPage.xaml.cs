/*
 * Shows a guide's transfers on two tabs: transfer type 1 goes on the In tab and type 2 on the Out
 * tab, and each tab has a date picker, a search bar and a grouped list whose groups expand when
 * tapped. On first appearance the page loads the guide's departure dates into both pickers. It
 * then fetches transfers for the chosen date or for all dates, groups them by pickup time and
 * route, and splits the groups into In and Out lists. The fields hold three layers:
 * listaCompletaAgrupadaIn/Out keep full groups with every detail, listaFiltradaIn/Out hold what is
 * shown, and UpdateListContent turns the shown lists into header-only copies that carry details
 * only when expanded. listaCabecerasIn/Out stay index-aligned with the shown lists and hold each
 * group's cabecera string, the key that header taps, search and expansion use to find a group.
 */
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Threading.Tasks;

namespace AppMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransfersPage : TabbedPage
    {
        /// <summary>
        /// Page key passed as the second argument to each CheckResponse call in this class.
        /// </summary>
        string pageError = "transfers";
        
        /// <summary>
        /// Its IDContact keys both service calls; it is also handed to CheckResponse and to
        /// MenuPage.
        /// </summary>
        Contact contact;
        /// <summary>
        /// Raw, ungrouped transfers from the last successful TransferSearch response.
        /// </summary>
        List<Transfer> listaCompleta = new List<Transfer>();
        /// <summary>
        /// Every group built by getTransfers before the In/Out split, placeholder groups included;
        /// taskGetTransfers uses its count to choose the "no transfers" title.
        /// </summary>
        List<TransfersList> listaCompletaAgrupada = new List<TransfersList>();
        List<Transfer> listaCompletaIn = new List<Transfer>();
        List<Transfer> listaCompletaOut = new List<Transfer>();
        /// <summary>
        /// Full In groups, each holding all of its TransferDetails; searches filter this list and
        /// expanded copies take their details from it.
        /// </summary>
        List<TransfersList> listaCompletaAgrupadaIn = new List<TransfersList>();
        /// <summary>
        /// Full Out groups, kept the same way as the In list for the Out tab.
        /// </summary>
        List<TransfersList> listaCompletaAgrupadaOut = new List<TransfersList>();

        /// <summary>
        /// Scratch lists that UpdateListContent fills with header copies and then installs as the
        /// new filtered lists.
        /// </summary>
        List<TransfersList> gruposExpandidosIn;
        List<TransfersList> gruposExpandidosOut;

        /// <summary>
        /// What the In list shows. Right after a fetch or search it holds the full groups
        /// themselves, and after UpdateListContent it holds header copies. It is always
        /// index-aligned with listaCabecerasIn.
        /// </summary>
        List<TransfersList> listaFiltradaIn = new List<TransfersList>();
        List<TransfersList> listaFiltradaOut = new List<TransfersList>();
        /// <summary>
        /// Holds the cabecera of each group in listaFiltradaIn, in the same order, so
        /// HeaderTappedIn can turn a tapped header's text into an index.
        /// </summary>
        List<string> listaCabecerasIn = new List<string>();

        /// <summary>
        /// Out counterpart of listaCabecerasIn, aligned with listaFiltradaOut.
        /// </summary>
        List<string> listaCabecerasOut = new List<string>();
        ErrorMessageDAO errorMessageDAO;
        /// <summary>
        /// Result of the latest CheckResponse call; true means the response was handled as an error
        /// and the caller should stop.
        /// </summary>
        bool checkRes;
        /// <summary>
        /// Index of the selected tab: 0 is In and 1 is Out. UpdateListContent rebuilds only that
        /// side unless a fetch is running.
        /// </summary>
        int tabPage;
        /// <summary>
        /// Stays true until the first load completes. While it is true, picker changes do not
        /// fetch, and OnAppearing runs the full load instead of just rebinding.
        /// </summary>
        bool firstTime;
        /// <summary>
        /// Set while getTransfers runs. It makes UpdateListContent rebuild both sides and leave
        /// every ItemsSource untouched.
        /// </summary>
        bool transfersTaskFlag;
        /// <summary>
        /// The selected departure date. DateTime.MinValue stands for "Combine All Dates", which
        /// getTransfers expands to every departure in listaFechas.
        /// </summary>
        DateTime finalDate;
        /// <summary>
        /// Both pickers share this one ItemsSource, so the same index names the same entry on
        /// either tab, and index copying between tabs works.
        /// </summary>
        List<string> PickerListData = new List<string>();
        /// <summary>
        /// Departures from GetDeparturesOfGuide. It maps picker text back to Start_Date, and when
        /// it is empty no transfer search is made.
        /// </summary>
        List<DepartureDate> listaFechas = new List<DepartureDate>();
        Dictionary<string, object> paramsService = new Dictionary<string, object>();
        /// <summary>
        /// Shared by both pickers. A selection fetches only when its text differs from this value,
        /// so mirroring one picker into the other does not fetch twice.
        /// </summary>
        string lastSelectedDate;
        IRestWebApiService service;

        /// <summary>
        /// Builds the page, resets state and wires the tab and picker events. Data loads later, in
        /// OnAppearing. Any exception here goes to CheckResponse.
        /// </summary>
        public TransfersPage(Contact contact, IRestWebApiService service)
        {
            try
            {
                InitializeComponent();
                this.service = service;
                this.contact = contact;
                errorMessageDAO = ErrorMessageDAO.getInstance();
                checkRes = false;
                tabPage = 0;
                firstTime = true;
                transfersTaskFlag = false;
                lastSelectedDate = "";

                // Both tabs start with the same title; taskGetTransfers and the search handlers
                // rewrite it to match the results.
                titleLabelIn.Text = titleLabelOut.Text = "Transfers of circuits with start date on";
                titleLabelIn.HorizontalOptions = titleLabelOut.HorizontalOptions = LayoutOptions.Center;

                // Records the tab that is selected when the page is built, as an index into
                // Children.
                int index = Children.IndexOf(CurrentPage);
                tabPage = index;
                // On a tab switch, the newly shown tab's picker takes the other picker's index so
                // both show the same date. That assignment fires the picker's
                // SelectedIndexChanged, which fetches only if the date differs from
                // lastSelectedDate. While firstTime is set this is skipped, because fillPickers
                // sets both pickers itself.
                this.CurrentPageChanged += delegate
                {
                    int i = Children.IndexOf(CurrentPage);
                    tabPage = i;

                    if (tabPage == 0 && !firstTime)
                    {
                        datePickerIn.SelectedIndex = datePickerOut.SelectedIndex;
                    }
                    else if (tabPage == 1 && !firstTime)
                    {
                        datePickerOut.SelectedIndex = datePickerIn.SelectedIndex;
                    }
                };

                // Turns the picked text into finalDate. "Combine All Dates" gives MinValue. Any
                // other text is looked up by start_date_txt in listaFechas, and that entry's
                // Start_Date is parsed in yyyyMMdd form.
                datePickerIn.SelectedIndexChanged += async delegate (object sender, EventArgs args)
                {
                    string selectedDate = datePickerIn.SelectedItem.ToString();
                    if (selectedDate.Equals("Combine All Dates"))
                    {
                        finalDate = DateTime.MinValue;
                    }
                    else
                    {
                        var resultado = listaFechas.Find(x => x.start_date_txt.Equals(selectedDate));
                        finalDate = DateTime.ParseExact(resultado.Start_Date, "yyyyMMdd", null);
                    }

                    // Fetches only after the first load and only for a new date. Clearing the In
                    // search bar first fires OnSearchInBarTextChanged if the bar held text, which
                    // resets the In list to the full groups. The Out search bar is left as it is.
                    if (!firstTime && !selectedDate.Equals(lastSelectedDate))
                    {
                        searchBarIn.Text = "";
                        lastSelectedDate = selectedDate;
                        await taskGetTransfers();
                    }
                };

                // Same mapping as the In picker, but a new date clears the Out search bar instead.
                datePickerOut.SelectedIndexChanged += async delegate (object sender, EventArgs args)
                {
                    string selectedDate = datePickerOut.SelectedItem.ToString();
                    if (selectedDate.Equals("Combine All Dates"))
                    {
                        finalDate = DateTime.MinValue;
                    }
                    else
                    {
                        var resultado = listaFechas.Find(x => x.start_date_txt.Equals(selectedDate));
                        finalDate = DateTime.ParseExact(resultado.Start_Date, "yyyyMMdd", null);
                    }

                    if (!firstTime && !selectedDate.Equals(lastSelectedDate))
                    {
                        searchBarOut.Text = "";
                        lastSelectedDate = selectedDate;
                        await taskGetTransfers();
                    }
                };
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Pushes MenuPage without awaiting the navigation. When this page shows again, OnAppearing
        /// only rebinds the lists.
        /// </summary>
        void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new MenuPage(contact, service));
        }

        /// <summary>
        /// Loads the guide's departures. It fills both pickers with "Combine All Dates" followed by
        /// each departure's start_date_txt, then selects the first entry.
        /// </summary>
        async Task fillPickers()
        {
            try
            {
                string wsName = "GetDeparturesOfGuide";
                int idContact = contact.IDContact;
                var getPendingDepartures = await service.GetDeparturesOfGuide(idContact, 0);
                string response = getPendingDepartures;


                // If CheckResponse returns true, the pickers stay unfilled and listaFechas keeps
                // its earlier contents (empty on first load), so taskGetTransfers then shows the
                // not-linked message.
                checkRes = new Varios(service).CheckResponse(response, pageError, wsName, this, null, contact);
                if (checkRes)
                {
                    return;
                }

                listaFechas = JsonConvert.DeserializeObject<List<DepartureDate>>(response);

                // With no departures both pickers get the still-empty list and nothing is
                // selected.
                if (listaFechas == null || listaFechas.Count == 0)
                {
                    datePickerIn.ItemsSource = PickerListData;
                    datePickerOut.ItemsSource = PickerListData;
                }
                else
                {
                    // Index 0 is always the combined entry, so picker index i above 0 names
                    // listaFechas[i-1]. For example, three departures give four entries.
                    PickerListData.Add("Combine All Dates"); 
                    foreach (DepartureDate fecha in listaFechas)
                    {
                        PickerListData.Add(fecha.start_date_txt);
                    }

                    datePickerIn.ItemsSource = PickerListData;
                    datePickerOut.ItemsSource = PickerListData;

                    // Defaults to all dates. lastSelectedDate is set to the first entry before
                    // selecting index 0, so the two SelectedIndexChanged events that follow see no
                    // new date and do not fetch; firstTime also blocks them here.
                    finalDate = DateTime.MinValue;
                    lastSelectedDate = PickerListData.First();

                    datePickerIn.SelectedIndex = 0;
                    datePickerOut.SelectedIndex = 0;
                }

                // Dismisses the loading dialog on this path; the error and exception paths leave
                // it to CheckResponse.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        /// <summary>
        /// On first appearance it fills the pickers and then fetches transfers, in that order,
        /// because getTransfers needs listaFechas and finalDate. On later appearances, such as a
        /// return from MenuPage, it only rebinds the current filtered lists.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                if (!firstTime)
                {
                    TransferInListView.ItemsSource = listaFiltradaIn;
                    TransferOutListView.ItemsSource = listaFiltradaOut;
                }
                else
                {
                    await fillPickers();
                    await taskGetTransfers();
                    // getTransfers clears firstTime only after a successful fetch. Clearing it
                    // here too covers a missing departure list or a failed call, so later picker
                    // changes can still fetch.
                    firstTime = false;
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this , e, contact);
            }
        }

        /// <summary>
        /// Toggles the expansion of the tapped In group. The sender's first three children must be
        /// Labels showing cabeceraDT, cabeceraFT and cabeceraNG. Joined with single spaces, they
        /// rebuild the group's cabecera, for example a date line, "A -&gt; B" and "5\nGuests"
        /// joined into one string.
        /// </summary>
        void HeaderTappedIn(object sender, EventArgs args)
        {
            try
            {
                Grid group = sender as Grid;
                if (group == null)
                {
                    return;
                }

                int expectedColumnCount = group.Children.Count;

                string cabeceraDt = ((Label)group.Children.ElementAt(0)).Text;
                string cabeceraFt = ((Label)group.Children.ElementAt(1)).Text;
                string cabNg = ((Label)group.Children.ElementAt(2)).Text;

                // Because listaCabecerasIn and listaFiltradaIn are built in step, the header's
                // index is the group's index. An unknown header gives -1, the indexer throws, and
                // the catch reports it.
                int i = listaCabecerasIn.IndexOf(cabeceraDt + " " + cabeceraFt + " " + cabNg);

                listaFiltradaIn[i].Expanded = !listaFiltradaIn[i].Expanded;

                // Rebuilds the shown copies: the toggled group now gets its details from the full
                // list, or loses them when collapsed.
                UpdateListContent();

            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        /// <summary>
        /// Out counterpart of HeaderTappedIn, matching headers against listaCabecerasOut and
        /// toggling the group in listaFiltradaOut.
        /// </summary>
        void HeaderTappedOut(object sender, EventArgs args)
        {
            try
            {
                Grid group = sender as Grid;
                if (group == null)
                {
                    return;
                }

                int expectedColumnCount = group.Children.Count;

                string cabeceraDt = ((Label)group.Children.ElementAt(0)).Text;
                string cabeceraFt = ((Label)group.Children.ElementAt(1)).Text;
                string cabNg = ((Label)group.Children.ElementAt(2)).Text;

                int i = listaCabecerasOut.IndexOf(cabeceraDt + " " + cabeceraFt + " " + cabNg);

                listaFiltradaOut[i].Expanded = !listaFiltradaOut[i].Expanded;

                UpdateListContent();

            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        /// <summary>
        /// Shows a loading dialog and runs getTransfers on a thread-pool thread. Once it completes,
        /// this method sets both titles and binds both lists.
        /// </summary>
        async Task taskGetTransfers()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Loading transfers", MaskType.Gradient);
                
                // Task.Run unwraps the task returned by the async lambda, so this awaits all of
                // getTransfers, service call included.
                await Task.Run(() => getTransfers());

                // Title order: no departures gives the not-linked message, no groups at all gives
                // "There are no transfers", and anything else gives the normal title. The group
                // count is taken before the In/Out split.
                if (listaFechas.Count == 0)
                {
                    titleLabelIn.Text = titleLabelOut.Text = "There are not transfers to show you" + "\n" + "You are not linked to any close departure";
                }
                else
                {
                    if (listaCompletaAgrupada.Count == 0)
                    {
                        titleLabelIn.Text = titleLabelOut.Text = "There are no transfers of circuits with start date on";
                    }
                    else
                    {
                        titleLabelIn.Text = titleLabelOut.Text = "Transfers of circuits with start date on";
                    }
                }

                // Binding happens here, after the background work, because the UpdateListContent
                // call inside getTransfers sets no ItemsSource while transfersTaskFlag is on.
                TransferInListView.ItemsSource = listaFiltradaIn;
                TransferOutListView.ItemsSource = listaFiltradaOut;
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        /// <summary>
        /// Fetches transfers for finalDate, or for every departure date when finalDate is MinValue.
        /// It groups them, adds placeholder groups for transfers whose ID_Transfer is 0, and splits
        /// the groups into the In and Out lists.
        /// </summary>
        async Task getTransfers() 
        {
            try
            {
                // With no departures there is nothing to search for, and the lists keep whatever
                // they held.
                if(listaFechas.Count == 0)
                {
                    return;
                }

                // Set before any work so the UpdateListContent call at the end rebuilds both sides
                // without touching views. Every exit after this point clears it again.
                transfersTaskFlag = true;

                // Dates go to the service as one string in which each date is written as "_"
                // followed by yyyy-MM-dd. Two departures give two such segments back to back, and
                // one picked date gives a single segment.
                string finalDateString = "";
                if (finalDate.Equals(DateTime.MinValue))
                {
                    foreach (DepartureDate fecha in listaFechas)
                    {
                        DateTime finalDateFor = DateTime.ParseExact(fecha.Start_Date, "yyyyMMdd", null);
                        finalDateString += "_" + finalDateFor.Date.ToString("yyyy-MM-dd");
                    }
                }
                else
                {
                    finalDateString += "_" + finalDate.Date.ToString("yyyy-MM-dd");
                }

                string wsName = "TransfersSearch";
                var searchTransfers = await service.TransferSearch(contact.IDContact, finalDateString, true);


                string response = searchTransfers;
                // On an error response the lists stay as they were and only the flag is reset.
                checkRes = new Varios(service).CheckResponse(response, pageError, wsName, this, null, contact);
                if (checkRes)
                {
                    transfersTaskFlag = false;
                    return;
                }

                listaCompleta = JsonConvert.DeserializeObject<List<Transfer>>(response);

                // Groups are rebuilt from scratch on each fetch. The key is FH_Pickup, Transf_From
                // and Transf_To. The first transfer with a nonzero ID_Transfer for a key creates
                // the group, which then takes every transfer in listaCompleta with that key. For
                // example, three transfers sharing pickup time and route give one group with three
                // details.
                listaCompletaAgrupada = new List<TransfersList>();
                foreach (var tr in listaCompleta)
                {
                    if (tr.ID_Transfer != 0)
                    {
                        if (!listaCompletaAgrupada.Exists(x => x.FH_Pickup == tr.FH_Pickup && x.transfFROM.Equals(tr.Transf_From) && x.transfTo.Equals(tr.Transf_To)))
                        {
                            List<Transfer> transfersGroup = listaCompleta.FindAll(x => x.FH_Pickup == tr.FH_Pickup && x.Transf_From.Equals(tr.Transf_From) && x.Transf_To.Equals(tr.Transf_To));
                            // The group's own fields come from the transfer that created it.
                            TransfersList grupo = new TransfersList(false);
                            grupo.ID_Reference = tr.ID_Reference;
                            grupo.ID_Transfer = tr.ID_Transfer;
                            grupo.ID_Transfer_Type = tr.ID_Transfer_Type;
                            grupo.company = tr.Company;
                            grupo.FH_Arrival_Departure = tr.FH_Arrival_Departure;
                            grupo.FH_Pickup = tr.FH_Pickup;
                            grupo.transfFROM = tr.Transf_From;
                            grupo.transfTo = tr.Transf_To;
                            grupo.guests = tr.Guests;
                            grupo.numGuests = tr.Num_Of_Guests;
                            // Guest text uses ";" between entries. Each entry goes on its own line
                            // and commas gain a space, so "A,B;C" becomes "A, B" and "C" on two
                            // lines.
                            grupo.FormatedGuests = grupo.guests.Replace(";", "\n");
                            grupo.FormatedGuests = grupo.FormatedGuests.Replace(@",", @", ");

                            // The header date has no zero padding (month 7, day 3 appear as
                            // "/7/3"), then a newline, then the time with two-digit hour and
                            // minute, so 9:05 shows as "09:05".
                            grupo.cabeceraDT = tr.FH_Pickup.Year + "/" + tr.FH_Pickup.Month + "/" + tr.FH_Pickup.Day + "\n" + tr.FH_Pickup.Hour.ToString("00") + ":" + tr.FH_Pickup.Minute.ToString("00");
                            grupo.cabeceraFT = tr.Transf_From + " -> " + tr.Transf_To;
                            // The guest count in the header is the sum of Num_Of_Guests over the
                            // group; for example, transfers with 2 and 3 guests give "5\nGuests".
                            grupo.cabeceraNG = transfersGroup.Sum(x => x.Num_Of_Guests).ToString() + "\nGuests";
                            // cabecera joins the three header parts with spaces. Header taps,
                            // search and UpdateListContent all look groups up by this text, so two
                            // groups with identical text resolve to the first one.
                            grupo.cabecera = grupo.cabeceraDT + " " + grupo.cabeceraFT + " " + grupo.cabeceraNG;

                            listaCompletaAgrupada.Add(grupo);

                            // Each transfer in the group is added as a TransferDetails child, in
                            // listaCompleta order.
                            foreach (var tra in transfersGroup)
                            {
                                TransferDetails transferDetail = new TransferDetails(tra.ID_Reference, tra.ID_Transfer, tra.FH_Arrival_Departure,
                                    tra.Canceled, tra.FH_Pickup, tra.Pickup_Date, tra.Company, tra.ID_Transfer_Type, tra.Transfer_Type_Short,
                                    tra.Transf_From_City, tra.Transf_From, tra.Transf_To_City, tra.Transf_To, tra.Guests, tra.Num_Of_Guests,
                                    tra.Comments, tra.Provider_Desc, tra.Vehicle, tra.Driver);

                                grupo.Add(transferDetail);
                            }
                        }
                    }
                }

                // Transfers with ID_Transfer 0 are pooled into at most one placeholder group per
                // type: type 1 and type 2, each with "-" as its date.
                var sinTasladosIn = listaCompleta.FindAll(x => x.ID_Transfer == 0);

                if (sinTasladosIn.Count > 0)
                {
                    var sinTasladosHotelIn = sinTasladosIn.FindAll(x => x.ID_Transfer_Type == 1);

                    if (sinTasladosHotelIn.Count > 0)
                    {
                        // All guests of the type 1 pooled transfers are joined with ";", so
                        // FormatedGuests lists every one of them while guests and numGuests hold
                        // only the first transfer's values.
                        string sumaGuestsIn2 = string.Empty;

                        foreach (var sinHo in sinTasladosHotelIn)
                        {
                            if (string.IsNullOrEmpty(sumaGuestsIn2))
                            {
                                sumaGuestsIn2 = sinHo.Guests;
                            }
                            else
                            {
                                sumaGuestsIn2 += ";" + sinHo.Guests;
                            }
                        }

                        var sinHo2 = sinTasladosHotelIn.First();
                        TransfersList grupoSin = new TransfersList(false);
                        grupoSin.ID_Reference = sinHo2.ID_Reference;
                        grupoSin.ID_Transfer = sinHo2.ID_Transfer;
                        grupoSin.ID_Transfer_Type = sinHo2.ID_Transfer_Type;
                        grupoSin.company = sinHo2.Company;
                        grupoSin.FH_Arrival_Departure = sinHo2.FH_Arrival_Departure;
                        grupoSin.FH_Pickup = sinHo2.FH_Pickup;
                        grupoSin.transfFROM = sinHo2.Transf_From;
                        grupoSin.transfTo = sinHo2.Transf_To;
                        grupoSin.guests = sinHo2.Guests;
                        grupoSin.numGuests = sinHo2.Num_Of_Guests;
                        grupoSin.FormatedGuests = sumaGuestsIn2.Replace(";", "\n");
                        grupoSin.FormatedGuests = grupoSin.FormatedGuests.Replace(@",", @", ");
                        grupoSin.cabeceraDT = "-";
                        // The header guest count sums all pooled transfers, while the rest of the
                        // header stays fixed text.
                        grupoSin.cabeceraFT = "NO TRANSFER IN";
                        grupoSin.cabeceraNG = sinTasladosHotelIn.Sum(x => x.Num_Of_Guests).ToString() + "\nGuests";
                        grupoSin.cabecera = grupoSin.cabeceraDT + " " + grupoSin.cabeceraFT + " " + grupoSin.cabeceraNG;

                        // Placeholders go to the front. The type 2 one is inserted afterwards,
                        // also at index 0, so when both exist the type 2 placeholder comes first.
                        listaCompletaAgrupada.Insert(0, grupoSin);

                        foreach (var tra in sinTasladosHotelIn)
                        {
                            TransferDetails transferDetail = new TransferDetails(tra.ID_Reference, tra.ID_Transfer, tra.FH_Arrival_Departure,
                                tra.Canceled, tra.FH_Pickup, tra.Pickup_Date, tra.Company, tra.ID_Transfer_Type, tra.Transfer_Type_Short,
                                tra.Transf_From_City, tra.Transf_From, tra.Transf_To_City, tra.Transf_To, tra.Guests, tra.Num_Of_Guests,
                                tra.Comments, tra.Provider_Desc, tra.Vehicle, tra.Driver);

                            grupoSin.Add(transferDetail);
                        }
                    }

                    // Type 2 transfers with ID_Transfer 0 are pooled in the same way, under the
                    // "NO TRANSFER OUT" header.
                    var sinTasladosAirportIn = sinTasladosIn.FindAll(x => x.ID_Transfer_Type == 2);

                    if (sinTasladosAirportIn.Count > 0)
                    {
                        string sumaGuestsIn2 = string.Empty;

                        foreach (var sinHo in sinTasladosAirportIn)
                        {
                            if (string.IsNullOrEmpty(sumaGuestsIn2))
                            {
                                sumaGuestsIn2 = sinHo.Guests;
                            }
                            else
                            {
                                sumaGuestsIn2 += ";" + sinHo.Guests;
                            }
                        }

                        var sinHo2 = sinTasladosAirportIn.First();
                        TransfersList grupoSin = new TransfersList(false);
                        grupoSin.ID_Reference = sinHo2.ID_Reference;
                        grupoSin.ID_Transfer = sinHo2.ID_Transfer;
                        grupoSin.ID_Transfer_Type = sinHo2.ID_Transfer_Type;
                        grupoSin.company = sinHo2.Company;
                        grupoSin.FH_Arrival_Departure = sinHo2.FH_Arrival_Departure;
                        grupoSin.FH_Pickup = sinHo2.FH_Pickup;
                        grupoSin.transfFROM = sinHo2.Transf_From;
                        grupoSin.transfTo = sinHo2.Transf_To;
                        grupoSin.guests = sinHo2.Guests;
                        grupoSin.numGuests = sinHo2.Num_Of_Guests;
                        grupoSin.FormatedGuests = sumaGuestsIn2.Replace(";", "\n");
                        grupoSin.FormatedGuests = grupoSin.FormatedGuests.Replace(@",", @", ");
                        grupoSin.cabeceraDT = "-";
                        grupoSin.cabeceraFT = "NO TRANSFER OUT";
                        grupoSin.cabeceraNG = sinTasladosAirportIn.Sum(x => x.Num_Of_Guests).ToString() + "\nGuests";
                        grupoSin.cabecera = grupoSin.cabeceraDT + " " + grupoSin.cabeceraFT + " " + grupoSin.cabeceraNG;

                        listaCompletaAgrupada.Insert(0, grupoSin);

                        foreach (var tra in sinTasladosAirportIn)
                        {
                            TransferDetails transferDetail = new TransferDetails(tra.ID_Reference, tra.ID_Transfer, tra.FH_Arrival_Departure,
                                tra.Canceled, tra.FH_Pickup, tra.Pickup_Date, tra.Company, tra.ID_Transfer_Type, tra.Transfer_Type_Short,
                                tra.Transf_From_City, tra.Transf_From, tra.Transf_To_City, tra.Transf_To, tra.Guests, tra.Num_Of_Guests,
                                tra.Comments, tra.Provider_Desc, tra.Vehicle, tra.Driver);

                            grupoSin.Add(transferDetail);
                        }
                    }
                }

                // Splits the groups: type 1 groups with a nonzero ID_Transfer go to In, and every
                // type 2 group goes to Out, its placeholder included. The type 1 placeholder and
                // groups of any other type go to neither list. Headers are added in the same pass
                // to keep each pair of lists index-aligned.
                listaCompletaAgrupadaIn = new List<TransfersList>();
                listaCompletaAgrupadaOut = new List<TransfersList>();
                listaCabecerasIn = new List<string>();
                listaCabecerasOut = new List<string>();
                foreach (var tr in listaCompletaAgrupada)
                {
                    if (tr.ID_Transfer_Type == 1 && tr.ID_Transfer != 0)
                    {
                        listaCompletaAgrupadaIn.Add(tr);
                        listaCabecerasIn.Add(tr.cabecera);
                    }
                    else if (tr.ID_Transfer_Type == 2)
                    {
                        listaCompletaAgrupadaOut.Add(tr);
                        listaCabecerasOut.Add(tr.cabecera);
                    }
                }

                // The shown lists start as the very same list objects as the full lists.
                // UpdateListContent then swaps in header copies, leaving the full lists with their
                // details.
                listaFiltradaIn = listaCompletaAgrupadaIn;
                listaFiltradaOut = listaCompletaAgrupadaOut;

                UpdateListContent();

                // From here on, picker changes trigger fetches.
                firstTime = false;
                transfersTaskFlag = false;

            }
            catch (Exception e)
            {
                transfersTaskFlag = false;
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        /// <summary>
        /// Runs searchTransfersIn on a thread-pool thread behind a loading dialog and the list's
        /// refresh indicator. A true result shows the filtered groups, with a title that depends on
        /// whether any matched. A false result, meaning an empty query, restores the full list.
        /// </summary>
        protected async void OnSearchInButtonTapped(object sender, EventArgs e)
        {
            try
            {
                var res = false;
                UserDialogs.Instance.ShowLoading("Searching transfers", MaskType.Gradient);
                TransferInListView.BeginRefresh();
                await Task.Run(() => res = searchTransfersIn());

                if (res)
                {
                    if (listaFiltradaIn.Count == 0)
                    {
                        titleLabelIn.Text = "There are no transfers for that search";
                    }
                    else
                    {
                        titleLabelIn.Text = "Transfers of circuits with start date on";
                    }
                    TransferInListView.ItemsSource = listaFiltradaIn;
                }
                else
                {
                    titleLabelIn.Text = "Transfers of circuits with start date on";
                    // Restoring the full list keeps listaFiltradaIn aligned with the headers that
                    // searchTransfersIn rebuilt from it.
                    listaFiltradaIn = listaCompletaAgrupadaIn;
                    TransferInListView.ItemsSource = listaCompletaAgrupadaIn;
                }

                // Rebuilds the header copies so expanded groups keep their details. This acts on
                // the side of the current tab.
                UpdateListContent();
                TransferInListView.EndRefresh();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex) {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Out counterpart of OnSearchInButtonTapped, using searchTransfersOut and the Out list and
        /// title.
        /// </summary>
        protected async void OnSearchOutButtonTapped(object sender, EventArgs e)
        {
            try
            {
                var res = false;
                UserDialogs.Instance.ShowLoading("Searching transfers", MaskType.Gradient);
                TransferOutListView.BeginRefresh();
                await Task.Run(() => res = searchTransfersOut());

                if (res)
                {
                    if (listaFiltradaOut.Count == 0)
                    {
                        titleLabelOut.Text = "There are no transfers for that search";
                    }
                    else
                    {
                        titleLabelOut.Text = "Transfers of circuits with start date on";
                    }
                    TransferOutListView.ItemsSource = listaFiltradaOut;                    
                }
                else
                {
                    titleLabelOut.Text = "Transfers of circuits with start date on";
                    listaFiltradaOut = listaCompletaAgrupadaOut;
                    TransferOutListView.ItemsSource = listaCompletaAgrupadaOut;
                }

                UpdateListContent();
                TransferOutListView.EndRefresh();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Filters listaCompletaAgrupadaIn by the In search text. For an empty query it rebuilds
        /// listaCabecerasIn from the full list and returns false, leaving the caller to show the
        /// full list. Otherwise it returns true, even when an exception was reported.
        /// </summary>
        bool searchTransfersIn()
        {
            try
            {
                // The query is stripped of the same vowel accents as the stored names.
                var searchText = (searchBarIn.Text ?? "").ToLower();
                searchText = new Varios(service).specialCharsFormat(searchText);

                if (searchText.Equals(""))
                {
                    listaCabecerasIn = new List<string>();
                    foreach (var tr in listaCompletaAgrupadaIn)
                    {
                        listaCabecerasIn.Add(tr.cabecera);
                    }
                    return false;
                }

                // Keeps the previous result so each group's Expanded state carries over into the
                // new one.
                var oldSearch = listaFiltradaIn;

                listaFiltradaIn = new List<TransfersList>();
                listaCabecerasIn = new List<string>();

                foreach (var item in listaCompletaAgrupadaIn)
                {
                    // Lowercases the guest text and turns acute and grave vowels into plain ones
                    // so it matches the query, which specialCharsFormat has already stripped of
                    // accents. For example, "José" is compared as "jose".
                    var guests = item.FormatedGuests.ToLowerInvariant();
                    if (guests.Contains("á"))
                    {
                        guests = guests.Replace("á", "a");
                    }
                    if (guests.Contains("à"))
                    {
                        guests = guests.Replace("à", "a");
                    }

                    if (guests.Contains("é"))
                    {
                        guests = guests.Replace("é", "e");
                    }
                    if (guests.Contains("è"))
                    {
                        guests = guests.Replace("è", "e");
                    }

                    if (guests.Contains("í"))
                    {
                        guests = guests.Replace("í", "i");
                    }
                    if (guests.Contains("ì"))
                    {
                        guests = guests.Replace("ì", "i");
                    }

                    if (guests.Contains("ó"))
                    {
                        guests = guests.Replace("ó", "o");
                    }
                    if (guests.Contains("ò"))
                    {
                        guests = guests.Replace("ò", "o");
                    }

                    if (guests.Contains("ú"))
                    {
                        guests = guests.Replace("ú", "u");
                    }
                    if (guests.Contains("ù"))
                    {
                        guests = guests.Replace("ù", "u");
                    }

                    // A group matches when the folded guest text, the company text, or
                    // ID_Reference written as text contains the query; the else-if chain adds each
                    // group only once. For example, the query "12" matches ID_Reference 3120.
                    if (guests.Contains(searchText))
                    {
                        listaFiltradaIn.Add(item);
                        listaCabecerasIn.Add(item.cabecera);
                    }
                    else if (item.company.ToString().ToLowerInvariant().Contains(searchText))
                    {
                        listaFiltradaIn.Add(item);
                        listaCabecerasIn.Add(item.cabecera);
                    }
                    else if (item.ID_Reference.ToString().ToLowerInvariant().Contains(searchText))
                    {
                        listaFiltradaIn.Add(item);
                        listaCabecerasIn.Add(item.cabecera);
                    }
                }

                // Restores Expanded for groups that were also in the previous result, matched by
                // cabecera. These items are the objects of listaCompletaAgrupadaIn, so the flag is
                // written onto the full list's groups as well.
                foreach (var item in listaFiltradaIn)
                {
                    if (oldSearch.Exists(x => x.cabecera.Equals(item.cabecera)))
                    {
                        item.Expanded = oldSearch.Find(x => x.cabecera.Equals(item.cabecera)).Expanded;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

            // Reached only after the catch has reported an exception; the true result makes the
            // caller show whatever listaFiltradaIn holds.
            return true;
        }

        /// <summary>
        /// Out counterpart of searchTransfersIn. It reads searchBarOut, filters
        /// listaCompletaAgrupadaOut and keeps listaCabecerasOut aligned with listaFiltradaOut.
        /// </summary>
        bool searchTransfersOut()
        {
            try
            {
                var searchText = (searchBarOut.Text ?? "").ToLower();
                searchText = new Varios(service).specialCharsFormat(searchText);

                if (searchText.Equals(""))
                {
                    listaCabecerasOut = new List<string>();
                    foreach (var tr in listaCompletaAgrupadaOut)
                    {
                        listaCabecerasOut.Add(tr.cabecera);
                    }
                    return false;
                }

                var oldSearch = listaFiltradaOut;

                listaFiltradaOut = new List<TransfersList>();
                listaCabecerasOut = new List<string>();

                foreach (var item in listaCompletaAgrupadaOut)
                {
                    var guests = item.FormatedGuests.ToLowerInvariant();
                    if (guests.Contains("á"))
                    {
                        guests = guests.Replace("á", "a");
                    }
                    if (guests.Contains("à"))
                    {
                        guests = guests.Replace("à", "a");
                    }

                    if (guests.Contains("é"))
                    {
                        guests = guests.Replace("é", "e");
                    }
                    if (guests.Contains("è"))
                    {
                        guests = guests.Replace("è", "e");
                    }

                    if (guests.Contains("í"))
                    {
                        guests = guests.Replace("í", "i");
                    }
                    if (guests.Contains("ì"))
                    {
                        guests = guests.Replace("ì", "i");
                    }

                    if (guests.Contains("ó"))
                    {
                        guests = guests.Replace("ó", "o");
                    }
                    if (guests.Contains("ò"))
                    {
                        guests = guests.Replace("ò", "o");
                    }

                    if (guests.Contains("ú"))
                    {
                        guests = guests.Replace("ú", "u");
                    }
                    if (guests.Contains("ù"))
                    {
                        guests = guests.Replace("ù", "u");
                    }

                    if (guests.Contains(searchText))
                    {
                        listaFiltradaOut.Add(item);
                        listaCabecerasOut.Add(item.cabecera);
                    }
                    else if (item.company.ToString().ToLowerInvariant().Contains(searchText))
                    {
                        listaFiltradaOut.Add(item);
                        listaCabecerasOut.Add(item.cabecera);
                    }
                    else if (item.ID_Reference.ToString().ToLowerInvariant().Contains(searchText))
                    {
                        listaFiltradaOut.Add(item);
                        listaCabecerasOut.Add(item.cabecera);
                    }
                }

                foreach (var item in listaFiltradaOut)
                {
                    if (oldSearch.Exists(x => x.cabecera.Equals(item.cabecera)))
                    {
                        item.Expanded = oldSearch.Find(x => x.cabecera.Equals(item.cabecera)).Expanded;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }

            return true;
        }

        /// <summary>
        /// Reruns the In search synchronously on every text change. Whitespace-only text resets the
        /// list with the title "Transfers of the departure", even though searchTransfersIn treated
        /// that text as a real query. For non-blank text it behaves like the search button.
        /// </summary>
        protected void OnSearchInBarTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var res = false;

                UserDialogs.Instance.ShowLoading("Searching transfers", MaskType.Gradient);
                TransferInListView.BeginRefresh();
                // Runs before the blank-text check, so the headers are rebuilt for both paths.
                res = searchTransfersIn();

                // Blank text overrides the search result and shows the full In groups.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    titleLabelIn.Text = "Transfers of the departure";
                    listaFiltradaIn = listaCompletaAgrupadaIn;
                    TransferInListView.ItemsSource = listaCompletaAgrupadaIn;
                }
                else if (res)
                {
                    if (listaFiltradaIn.Count == 0)
                    {
                        titleLabelIn.Text = "There are no transfers for that search";
                    }
                    else
                    {
                        titleLabelIn.Text = "Transfers of circuits with start date on";
                    }
                    TransferInListView.ItemsSource = listaFiltradaIn;
                }
                else
                {
                    titleLabelIn.Text = "Transfers of the departure";
                    listaFiltradaIn = listaCompletaAgrupadaIn;
                    TransferInListView.ItemsSource = listaCompletaAgrupadaIn;
                }

                UpdateListContent();
                TransferInListView.EndRefresh();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Out counterpart of OnSearchInBarTextChanged, using searchTransfersOut and the Out list
        /// and title.
        /// </summary>
        protected void OnSearchOutBarTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var res = false;
                UserDialogs.Instance.ShowLoading("Searching transfers", MaskType.Gradient);
                TransferOutListView.BeginRefresh();
                res = searchTransfersOut();

                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    titleLabelOut.Text = "Transfers of the departure";
                    listaFiltradaOut = listaCompletaAgrupadaOut;
                    TransferOutListView.ItemsSource = listaCompletaAgrupadaOut;
                    
                }
                else if (res)
                {
                    if (listaFiltradaOut.Count == 0)
                    {
                        titleLabelOut.Text = "There are no transfers for that search";
                    }
                    else
                    {
                        titleLabelOut.Text = "Transfers of circuits with start date on";
                    }
                    TransferOutListView.ItemsSource = listaFiltradaOut;
                    
                }
                else
                {
                    titleLabelOut.Text = "Transfers of the departure";
                    listaFiltradaOut = listaCompletaAgrupadaOut;
                    TransferOutListView.ItemsSource = listaCompletaAgrupadaOut;
                    
                }

                UpdateListContent();
                TransferOutListView.EndRefresh();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact);
            }
        }

        /// <summary>
        /// Rebuilds the shown lists as new TransfersList header copies, so a collapsed group shows
        /// only its header and an expanded one also gets its details. While transfersTaskFlag is
        /// set it rebuilds both sides and binds nothing. Otherwise it rebuilds only the side of
        /// tabPage and binds that side's list view.
        /// </summary>
        void UpdateListContent()
        {
            try
            {
                if (transfersTaskFlag)
                {
                    // Each copy carries the header, company, pickup and guest fields. ID_Transfer
                    // and numGuests are not copied.
                    gruposExpandidosIn = new List<TransfersList>();
                    foreach (var group in listaFiltradaIn)
                    {
                        TransfersList g = new TransfersList(false);
                        g.ID_Reference = group.ID_Reference;
                        g.ID_Transfer_Type = group.ID_Transfer_Type;
                        g.company = group.company;
                        g.FH_Arrival_Departure = group.FH_Arrival_Departure;
                        g.FH_Pickup = group.FH_Pickup;
                        g.transfFROM = group.transfFROM;
                        g.transfTo = group.transfTo;
                        g.guests = group.guests;
                        g.FormatedGuests = group.guests.Replace(";", "\n");
                        g.FormatedGuests = group.FormatedGuests.Replace(@",", @", ");
                        g.cabecera = group.cabecera;
                        g.cabeceraDT = group.cabeceraDT;
                        g.cabeceraFT = group.cabeceraFT;
                        g.cabeceraNG = group.cabeceraNG;

                        // An expanded copy takes its details from the full In group with the same
                        // cabecera, because the group being copied may itself be a header-only
                        // copy.
                        if (group.Expanded)
                        {
                            g.Expanded = group.Expanded;

                            foreach (var gr in listaCompletaAgrupadaIn.Find(x => x.cabecera.Equals(group.cabecera)))
                            {
                                g.Add(gr);
                            }
                        }

                        gruposExpandidosIn.Add(g);
                    }

                    listaFiltradaIn = gruposExpandidosIn;

                    gruposExpandidosOut = new List<TransfersList>();
                    foreach (var group in listaFiltradaOut)
                    {
                        TransfersList g = new TransfersList(false);
                        g.ID_Reference = group.ID_Reference;
                        g.ID_Transfer_Type = group.ID_Transfer_Type;
                        g.company = group.company;
                        g.FH_Arrival_Departure = group.FH_Arrival_Departure;
                        g.FH_Pickup = group.FH_Pickup;
                        g.transfFROM = group.transfFROM;
                        g.transfTo = group.transfTo;
                        g.guests = group.guests;
                        g.FormatedGuests = group.guests.Replace(";", "\n");
                        g.FormatedGuests = group.FormatedGuests.Replace(@",", @", ");
                        g.cabecera = group.cabecera;
                        g.cabeceraDT = group.cabeceraDT;
                        g.cabeceraFT = group.cabeceraFT;
                        g.cabeceraNG = group.cabeceraNG;

                        if (group.Expanded)
                        {
                            g.Expanded = group.Expanded;

                            // Here the Out side takes details from the group being copied. During
                            // getTransfers that is the full group, because listaFiltradaOut is
                            // still listaCompletaAgrupadaOut at that point.
                            var aux = listaCompletaAgrupadaOut.Find(x => x.cabecera.Equals(group.cabecera));
                            foreach (var gr in group)
                            {
                                g.Add(gr);
                            }
                        }

                        gruposExpandidosOut.Add(g);
                    }

                    listaFiltradaOut = gruposExpandidosOut;
                }
                else if (tabPage == 0)
                {
                    gruposExpandidosIn = new List<TransfersList>();
                    foreach (var group in listaFiltradaIn)
                    {
                        TransfersList g = new TransfersList(false);
                        g.ID_Reference = group.ID_Reference;
                        g.ID_Transfer_Type = group.ID_Transfer_Type;
                        g.company = group.company;
                        g.FH_Arrival_Departure = group.FH_Arrival_Departure;
                        g.FH_Pickup = group.FH_Pickup;
                        g.transfFROM = group.transfFROM;
                        g.transfTo = group.transfTo;
                        g.guests = group.guests;
                        g.FormatedGuests = group.guests.Replace(";", "\n");
                        g.FormatedGuests = group.FormatedGuests.Replace(@",", @", ");
                        g.cabecera = group.cabecera;
                        g.cabeceraDT = group.cabeceraDT;
                        g.cabeceraFT = group.cabeceraFT;
                        g.cabeceraNG = group.cabeceraNG;

                        if (group.Expanded)
                        {
                            g.Expanded = group.Expanded;

                            foreach (var gr in listaCompletaAgrupadaIn.Find(x => x.cabecera.Equals(group.cabecera)))
                            {
                                g.Add(gr);
                            }
                        }

                        gruposExpandidosIn.Add(g);
                    }

                    listaFiltradaIn = gruposExpandidosIn;

                    // Binds the rebuilt In list to its view.
                    if (!transfersTaskFlag)
                    {
                        TransferInListView.ItemsSource = gruposExpandidosIn;
                    }
                }
                else if (tabPage == 1)
                {
                    gruposExpandidosOut = new List<TransfersList>();
                    foreach (var group in listaFiltradaOut)
                    {
                        TransfersList g = new TransfersList(false);
                        g.ID_Reference = group.ID_Reference;
                        g.ID_Transfer_Type = group.ID_Transfer_Type;
                        g.company = group.company;
                        g.FH_Arrival_Departure = group.FH_Arrival_Departure;
                        g.FH_Pickup = group.FH_Pickup;
                        g.transfFROM = group.transfFROM;
                        g.transfTo = group.transfTo;
                        g.guests = group.guests;
                        g.FormatedGuests = group.guests.Replace(";", "\n");
                        g.FormatedGuests = group.FormatedGuests.Replace(@",", @", ");
                        g.cabecera = group.cabecera;
                        g.cabeceraDT = group.cabeceraDT;
                        g.cabeceraFT = group.cabeceraFT;
                        g.cabeceraNG = group.cabeceraNG;

                        if (group.Expanded)
                        {
                            g.Expanded = group.Expanded;

                            foreach (var gr in listaCompletaAgrupadaOut.Find(x => x.cabecera.Equals(group.cabecera)))
                            {
                                g.Add(gr);
                            }
                        }

                        gruposExpandidosOut.Add(g);
                    }

                    listaFiltradaOut = gruposExpandidosOut;

                    // Binds the rebuilt Out list to its view.
                    if (!transfersTaskFlag)
                    {
                        TransferOutListView.ItemsSource = gruposExpandidosOut;
                    }
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }
    }
}
