/*
 * Builds a page that lists a guide's optionals, grouped into expandable cards, for the departures
 * linked to the contact. The first appearance loads the departure dates into the picker and then
 * fetches the optionals for all dates. The fetch runs through getOptionals, which groups the rows
 * by short description into headers with guest or room totals, per-code counts and card types.
 * UpdateListContent turns the grouped list into what the list view shows, and the search handlers
 * and header taps keep listaFiltrada and listaNombreOpcionales in the same order. Every handler
 * sends exceptions to Varios.CheckResponse instead of rethrowing them.
 */
using Acr.UserDialogs;
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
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
	public partial class OptionalsPage : ContentPage
	{
		private Contact contact;
		/// <summary>
		/// Page identifier passed to every Varios.CheckResponse call so errors can be attributed to
		/// this page.
		/// </summary>
		private string pageError = "optionalsPage";
		/// <summary>
		/// Picker items: "All Dates" first, then one start_date_txt per departure, in service
		/// order.
		/// </summary>
		private List<string> PickerListData = new List<string>();
		private List<DepartureDate> listaFechas = new List<DepartureDate>();
		/// <summary>
		/// Raw rows from GetOptionalsOfDeparture; several rows can share one Short_Description.
		/// </summary>
		private List<OptionalsOfDeparture> listaCompleta = new List<OptionalsOfDeparture>();
		/// <summary>
		/// One header per distinct short description, each holding all of its bodies;
		/// UpdateListContent copies bodies from here.
		/// </summary>
		private List<OptionalsHeader> listaCompletaAgrupada = new List<OptionalsHeader>();
		/// <summary>
		/// The headers currently bound to the list view, after any search filter; collapsed headers
		/// here carry no bodies.
		/// </summary>
		private List<OptionalsHeader> listaFiltrada = new List<OptionalsHeader>();
		private List<OptionalsHeader> gruposExpandidos;
		/// <summary>
		/// Short descriptions in the same order as listaFiltrada, so HeaderTapped can map a tapped
		/// title to an index.
		/// </summary>
		private List<string> listaNombreOpcionales = new List<string>();
		/// <summary>
		/// Unfiltered names, restored when the search text is empty.
		/// </summary>
		private List<string> listaNombreOpcionalesCompleta = new List<string>();
		private Dictionary<string, object> paramsService = new Dictionary<string, object>();
		private ErrorMessageDAO errorMessageDAO;
		/// <summary>
		/// Result of the last CheckResponse call; getOptionals and fillPicker stop early when it is
		/// true.
		/// </summary>
		private bool checkRes;
		/// <summary>
		/// DateTime.MinValue means "All Dates"; any other value is the single departure date sent
		/// to the service.
		/// </summary>
		private DateTime finalDate;
		private string lastSelectedDate;
		/// <summary>
		/// True until the first load finishes; it stops the picker handler from reloading while
		/// fillPicker sets the initial selection.
		/// </summary>
		private bool firstTime;
		private IRestWebApiService service;

		public OptionalsPage(Contact contact, IRestWebApiService service)
		{
			 
			try
			{
				InitializeComponent();
				this.service = service;
				this.contact = contact;
				errorMessageDAO = ErrorMessageDAO.getInstance();
				checkRes = false;
				titleLabel.Text = "Optionals";
				lastSelectedDate = "";
				firstTime = true;
				 
				// On a date change, the page works out the date filter and reloads only after the
				// first load, and only if the date really changed. For example, picking the same
				// date twice reloads once.
				datePicker.SelectedIndexChanged += async (sender, args) =>
				{
				 
					string selectedDate = datePicker.SelectedItem.ToString();
				 
					if (selectedDate.Equals("All Dates"))
					{
						// MinValue makes getOptionals send every departure date.
						finalDate = DateTime.MinValue;
					}
					else
					{
						// Maps the displayed text back to its departure; Start_Date is parsed as
						// yyyyMMdd.
						DepartureDate l = listaFechas.Find(x => x.start_date_txt.Equals(selectedDate));
						finalDate = DateTime.ParseExact(l.Start_Date, "yyyyMMdd", null);
					}
				 
					// se borra la busqueda
					if ( !firstTime && !selectedDate.Equals(lastSelectedDate) ) {                                  
						// Clearing the search before the reload keeps the new list from being
						// filtered by text typed for the old date.
						searchBar.Text = "";
						lastSelectedDate = selectedDate;
						await taskGetOptionals();
					}
				};
				 
			}
		 
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
		}

		private void BtnHamburgerMenuClicked(object sender, EventArgs e)
		{
			// Opens the menu page with the same contact and service.
			Navigation.PushAsync(new MenuPage(contact,service));
		}

		/// <summary>
		/// Fetches the guide's departures and fills the date picker; when there are none, the
		/// picker gets an empty list and no date is selected.
		/// </summary>
		private async Task fillPicker()
		{
			try
			{
				UserDialogs.Instance.ShowLoading("Loading dates");
				string wsName = "GetDeparturesOfGuide";
				// The second argument "0" is passed through to GetDeparturesOfGuide as is.
				string response = await service.GetDeparturesOfGuide(this.contact.IDContact.ToString(), "0");

				checkRes = new Varios(service).CheckResponse(response, pageError, wsName, this);
				// If CheckResponse reports a problem, the method returns before HideLoading, so
				// the loading dialog is left to CheckResponse.
				if (checkRes) return;

				listaFechas = JsonConvert.DeserializeObject<List<DepartureDate>>(response);

				if ( listaFechas.Count == 0 ) {
					this.datePicker.ItemsSource = PickerListData;
				} else {
					PickerListData.Add("All Dates");
					foreach (DepartureDate d in listaFechas)
					{
						PickerListData.Add(d.start_date_txt);
					}
					this.datePicker.ItemsSource = PickerListData;
					finalDate = DateTime.MinValue;
                    // Recording "All Dates" as the last selection before setting SelectedIndex
                    // stops the handler from treating this as a change later.
                    lastSelectedDate = PickerListData.First();
                    // Setting the index fires SelectedIndexChanged, but firstTime is still true
                    // here, so no second fetch starts.
                    this.datePicker.SelectedIndex = 0;
                }
				             
				UserDialogs.Instance.HideLoading();

			}
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
		}

		/// <summary>
		/// The first appearance loads dates and then optionals, in that order, because getOptionals
		/// needs listaFechas. Later appearances only rebind the current filtered list, which keeps
		/// the search and expanded state.
		/// </summary>
		protected async override void OnAppearing() {
			 
			try
			{
				base.OnAppearing();
							 
				// firstTime is also cleared inside getOptionals; this check relies on whichever
				// runs first.
				if (!firstTime ) {
					OptionalsListView.ItemsSource = listaFiltrada;
                    return;
				}
				 
			 
				await fillPicker();
				await taskGetOptionals();
                firstTime = false;
            }
		 
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
		}

		/// <summary>
		/// Toggles one card open or closed and rebuilds the displayed list.
		/// </summary>
		void HeaderTapped(object sender, System.EventArgs args)
		{
			try
			{
				Grid header = sender as Grid;
                if (header == null) return;

                var count = header.Children.Count;
                // The header Grid's third child is expected to be the short-description label; a
                // different XAML layout would break this lookup.
                Label label = (Label)header.Children.ElementAt(2);
				string shortDesc = label.Text;
				// The index is valid only while listaNombreOpcionales matches listaFiltrada entry
				// for entry; getOptionals and searchOptionals each rebuild both in step.
				int pos = listaNombreOpcionales.IndexOf(shortDesc);
				listaFiltrada[pos].Expanded = !listaFiltrada[pos].Expanded;
				// UpdateListContent fills or empties the bodies according to the toggled flag.
				UpdateListContent();
				OptionalsListView.ItemsSource = listaFiltrada;
				return;
			}
		 
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
		}

		//Funcion que obtiene los opcionales en un hilo aparte y despues los muestra en la lista proporcionada
		private async Task taskGetOptionals()
		{
			try
			{
				UserDialogs.Instance.ShowLoading("Loading optionals");
				// The grouping work runs on a thread-pool thread; the labels and ItemsSource are
				// set after the await.
				await Task.Run(() => getOptionals());
				// The title shows one of three cases: no departures, departures with no optionals,
				// or optionals to list.
				if ( listaFechas.Count == 0 ) {
					titleLabel.Text = "There are not optionals to show you\nYou are not linked to any departure";                          
				} else if ( listaCompletaAgrupada.Count == 0 ) {
					titleLabel.Text = "There are not optionals at";
				} else {
					titleLabel.Text = "Optionals of the departure";
				}
				OptionalsListView.ItemsSource = listaFiltrada;
				UserDialogs.Instance.HideLoading();
			}
		 
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
		}

		/// <summary>
		/// Fetches the optionals for the selected date, or for all dates, and rebuilds the grouped
		/// headers. Nothing changes when there are no departures.
		/// </summary>
		private async Task getOptionals() {
		 
				try
				{
					if ( listaFechas.Count > 0 )  {
						string param = "";
						// For "All Dates", each departure adds "&" plus its date as yyyy-MM-dd, so
						// two departures give two concatenated "&yyyy-MM-dd" parts.
						if ( finalDate.Equals(DateTime.MinValue) ) {
							foreach (DepartureDate d in listaFechas) {
								DateTime startDate = DateTime.ParseExact(d.Start_Date, "yyyyMMdd", null);
								param += "&" + startDate.Date.ToString("yyyy-MM-dd");
							}
						} else {
							param += "&" + finalDate.Date.ToString("yyyy-MM-dd");
						}
					
						string wsName = "GetOptionalsOfDeparture";
						 
						string response = await service.GetOptionalsOfDeparture(param, this.contact.IDContact.ToString());
						 
						//Primero revision de excepciones
						checkRes = new Varios(service).CheckResponse(response, pageError, wsName, this);
						if (checkRes)
							return;

						//Se despliega los elementos de la llamda
						listaCompleta = JsonConvert.DeserializeObject<List<OptionalsOfDeparture>>(response);
				 
						// Distinct short descriptions in first-seen order; they set the order of
						// the cards.
						listaNombreOpcionales = new List<string>();
						// se recopilan los encabezados unicos para las cards
					   
						foreach (OptionalsOfDeparture item in listaCompleta)
						{	 
							if (!listaNombreOpcionales.Exists(x => x.Equals(item.Short_Description))) {
								listaNombreOpcionales.Add(item.Short_Description);
							}
						}
								
						// Both fields now refer to the same list object until one is reassigned.
						listaNombreOpcionalesCompleta = listaNombreOpcionales;                             
						// se crean los nuevos encabezados e agrega la informacion a su respectivo encabezado
						listaCompletaAgrupada =  new  List<OptionalsHeader>();

						foreach (string item in listaNombreOpcionales) {
							// A new header per name; its fields are filled from the first matching
							// row only.
							OptionalsHeader currentOptional = new OptionalsHeader(false);
							currentOptional.ShortDescription = item;
							foreach (OptionalsOfDeparture optDep in listaCompleta)
							{
								if (item.Equals(optDep.Short_Description ) )  {
								
									// True only for the first row of this name, because the header
									// is added right after.
									if ( !listaCompletaAgrupada.Exists(x => x.ShortDescription.Equals(item) ) ) {
										currentOptional.IdReference = optDep.ID_Reference;
										if (  string.IsNullOrEmpty(optDep.id_reference_parent) ) {
											// -1 stands for "no parent reference" when the row has
											// none.
											currentOptional.IdReferenceParent = -1;
										} else {
											currentOptional.IdReferenceParent = int.Parse( optDep.id_reference_parent );
										}
										currentOptional.IdProduct = optDep.ID_Product;
										currentOptional.IdProductType = optDep.ID_Product_Type;
										currentOptional.Service_Date = optDep.Service_Date;
										currentOptional.GuestsOrRooms = 0;
										currentOptional.GuestsOrRoomsText = "";
										currentOptional.FormatedGuests = "";
										currentOptional.CodesList = new List<Tuple<string, int>>();                                       
										currentOptional.CodesCircuit = "";
										currentOptional.CodesCard = new List<string>();
										currentOptional.NamesCard = new List<string>();

										listaCompletaAgrupada.Add( currentOptional );
									}
								}

								if (item.Equals(optDep.Short_Description)) {

									// Always true by this point, since the header for this name
									// was added when its first row was seen.
									if (    listaCompletaAgrupada.Exists(x => x.ShortDescription.Equals(item)   ) ) {
										//Variables de procesamiento
										string currFullname = optDep.full_name;
										int guestCountInFullname;
										// Product types 6, 7 and 8 count as one room per row; the
										// other types count one guest per ";"-separated name. For
										// example, "Ana;Luis;Eva" counts 3.
										if ( optDep.ID_Product_Type == 6 || optDep.ID_Product_Type == 7 || optDep.ID_Product_Type == 8 ) {
											guestCountInFullname = 1;
										} else {
											if (currFullname.Contains(";")) {
												guestCountInFullname = currFullname.Split(';').Length;
											} else {
												guestCountInFullname = 1;
											}
										}                                   
										// Commas get a trailing space and semicolons become line
										// breaks, so each guest shows on its own line.
										currFullname = currFullname.Replace(",", ", ");     
										currFullname = currFullname.Replace(";", "\n");
                                       
										// Tuples are immutable, so an existing code's count is
										// raised by rebuilding the list with a new tuple. For
										// example, [("A",1),("B",1)] plus another "A" gives
										// [("A",2),("B",1)].
										if (currentOptional.CodesList.Exists(x => x.Item1.Equals(optDep.Code))) {
											List<Tuple<string, int>> tmpCodesList = new List<Tuple<string, int>>();
											foreach (Tuple<string, int> item2 in currentOptional.CodesList) {
												if (item2.Item1.Equals(optDep.Code)) {
													Tuple<string, int> tmpItem2 = new Tuple<string, int>(item2.Item1, item2.Item2 + 1 );
													tmpCodesList.Add(tmpItem2);
												} else {
													tmpCodesList.Add(item2);
												}
											}
											currentOptional.CodesList = tmpCodesList;
										} else {
											// Rows with no code add nothing to the code counts.
											if (!string.IsNullOrEmpty(optDep.Code)) {
												currentOptional.CodesList.Add(new Tuple<string, int>(optDep.Code, 1));
											}
										}
                                       
										// CodesCircuit is rebuilt from scratch on each row as
										// "CODE: count" lines.
										currentOptional.CodesCircuit = "";
										foreach (Tuple<string, int> item2 in currentOptional.CodesList)
										{
											if (currentOptional.CodesCircuit.Equals("")) {
												currentOptional.CodesCircuit = item2.Item1 + ": " + item2.Item2;
											} else {
												currentOptional.CodesCircuit += "\n" + item2.Item1 + ": " + item2.Item2; 
											}
										}
										//Lista de Cad_Code
										if (!string.IsNullOrEmpty(optDep.Card_Type_Code) && !currentOptional.CodesCard.Exists(x => x.Contains(optDep.Card_Type_Code)) ) {
											currentOptional.CodesCard.Add(optDep.Card_Type_Code);
											currentOptional.NamesCard.Add(optDep.Card_Type_Desc);
										}
										OptionalsBody optionalBody = new OptionalsBody(optDep.ID_Reference, optDep.id_reference_parent, currFullname, optDep.Code, optDep.created_by, optDep.Card_Type_Code, optDep.created_by_name);
										// Finds the same header object that was added above, so
										// the updates below change the stored header.
										currentOptional = listaCompletaAgrupada.Find(x => x.ShortDescription.Equals(optDep.Short_Description));

										// Each row adds a leading line break, so FormatedGuests
										// starts with "\n".
										currentOptional.FormatedGuests = currentOptional.FormatedGuests + "\n" + currFullname;
										currentOptional.GuestsOrRooms = currentOptional.GuestsOrRooms + guestCountInFullname;

										if (optDep.ID_Product_Type == 6 || optDep.ID_Product_Type == 7 || optDep.ID_Product_Type == 8) {
											currentOptional.GuestsOrRoomsText = "Rooms: " + currentOptional.GuestsOrRooms;
										} else {
											currentOptional.GuestsOrRoomsText = "Guests: " + currentOptional.GuestsOrRooms;
										}
                       
										// Adds the row's body to the header.
										currentOptional.Add(optionalBody);
									}
								}                          
							}
							// Sorts the "CODE: count" lines, so "B: 2\nA: 1" becomes "A: 1\nB: 2".
							IOrderedEnumerable<string> sorted = currentOptional.CodesCircuit.Split('\n').OrderBy(x => x);
							currentOptional.CodesCircuit = "";
							foreach (string sortedItem in sorted) {
								if ( currentOptional.CodesCircuit.Equals("")) {
									currentOptional.CodesCircuit = sortedItem;
								} else {
									currentOptional.CodesCircuit += "\n" + sortedItem;
								}
							}
						}
					
						// A second pass copies each header into a new one whose bodies are ordered
						// by CircuitCode; the list fields are shared by reference.
						List<OptionalsHeader> tmpListaCompletaAgrupada = listaCompletaAgrupada;
						listaCompletaAgrupada =  new  List<OptionalsHeader>();
						foreach (OptionalsHeader agrupado in tmpListaCompletaAgrupada) {
							//Ordenamiento por circuit Code
							var sorted = agrupado.optionalsInfo.OrderBy(x => x.CircuitCode);

							OptionalsHeader orderedOptionalsHeader = new OptionalsHeader(false);
							orderedOptionalsHeader.IdReferenceParent = agrupado.IdReferenceParent;
							orderedOptionalsHeader.IdReference = agrupado.IdReference;
							orderedOptionalsHeader.IdProduct = agrupado.IdProduct;
							orderedOptionalsHeader.ShortDescription = agrupado.ShortDescription;
							orderedOptionalsHeader.IdProductType = agrupado.IdProductType;
							orderedOptionalsHeader.Service_Date = agrupado.Service_Date;
							orderedOptionalsHeader.GuestsOrRooms = agrupado.GuestsOrRooms;
							orderedOptionalsHeader.GuestsOrRoomsText = agrupado.GuestsOrRoomsText;
							orderedOptionalsHeader.FormatedGuests = agrupado.FormatedGuests;
							orderedOptionalsHeader.CodesList = agrupado.CodesList;
							orderedOptionalsHeader.CodesCircuit = agrupado.CodesCircuit;
							orderedOptionalsHeader.CodesCard = agrupado.CodesCard; 
							orderedOptionalsHeader.NamesCard = agrupado.NamesCard;

							foreach (OptionalsBody obd in sorted) {
								orderedOptionalsHeader.optionalsInfo.Add(obd);
							}

							listaCompletaAgrupada.Add(orderedOptionalsHeader);
						}
						// The unfiltered grouping becomes the displayed list, and
						// UpdateListContent then strips the bodies from collapsed headers.
						listaFiltrada = listaCompletaAgrupada;
						this.UpdateListContent();
						firstTime = false;
					}
				}
				catch (Exception e)
				{
					checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
				}
		}

		/// <summary>
		/// Rebuilds listaFiltrada as new headers with the same fields. Only expanded headers get
		/// their bodies, taken from listaCompletaAgrupada, so a collapsed card shows just its
		/// header. Expanded is copied only when it is true.
		/// </summary>
		private void UpdateListContent() {
			try {
				gruposExpandidos = new List<OptionalsHeader>( );
				foreach (OptionalsHeader group in listaFiltrada) {
					OptionalsHeader currGroup = new OptionalsHeader(false);

					currGroup.IdReferenceParent = group.IdReferenceParent;
					currGroup.IdReference = group.IdReference;
					currGroup.IdProduct = group.IdProduct;
					currGroup.ShortDescription = group.ShortDescription;
					currGroup.IdProductType = group.IdProductType;
					currGroup.Service_Date = group.Service_Date;
					currGroup.GuestsOrRooms = group.GuestsOrRooms;
					currGroup.GuestsOrRoomsText = group.GuestsOrRoomsText;
					currGroup.FormatedGuests = group.FormatedGuests;
					currGroup.CodesList = group.CodesList;
					currGroup.CodesCircuit = group.CodesCircuit;
					currGroup.CodesCard = group.CodesCard;
					currGroup.NamesCard = group.NamesCard;

					if (group.Expanded) {
						currGroup.Expanded = group.Expanded;
						// Bodies come from the full grouping, because the headers in listaFiltrada
						// may have been emptied by an earlier rebuild.
						foreach (OptionalsBody oobd in listaCompletaAgrupada.Find(x => x.ShortDescription.Equals(group.ShortDescription))) {
							currGroup.Add(oobd);
						}
					}
					gruposExpandidos.Add(currGroup);
				}
				listaFiltrada = gruposExpandidos;
			
			} catch (Exception e) {
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
		}


		/// <summary>
		/// The search runs on a background thread. A false result means the search text was empty,
		/// so the full grouping is shown again.
		/// </summary>
		protected async void OnSearchButtonTapped(object sender, EventArgs e)
		{
			try
			{
				bool res = false;
				UserDialogs.Instance.ShowLoading("Searching...");
				OptionalsListView.BeginRefresh();
				 
				await Task.Run(() => res = searchOptionals());
				if (res)
				{
					if (listaFiltrada.Count == 0)
					{
						titleLabel.Text = "There are not optionals for that search";
					}
					else
					{
						titleLabel.Text = "Optionals of the departure";
					}

					OptionalsListView.ItemsSource = listaFiltrada;
				}
				else {
					titleLabel.Text = "Optionals of the departure";
					listaFiltrada = listaCompletaAgrupada;
					OptionalsListView.ItemsSource = listaCompletaAgrupada;
				}
				// The list is rebuilt after either branch, so expanded cards regain their bodies.
				UpdateListContent();
				OptionalsListView.ItemsSource = listaFiltrada;
				OptionalsListView.EndRefresh();
				UserDialogs.Instance.HideLoading();
			}

			catch (Exception err)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, err, contact);
			}
		}

		/// <summary>
		/// Runs the same search synchronously on each keystroke. Blank or whitespace-only text
		/// shows the full grouping, whatever the search returned.
		/// </summary>
		protected void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				bool res = false;
				UserDialogs.Instance.ShowLoading("Searching...");
				OptionalsListView.BeginRefresh();       
				res = searchOptionals();
				if (String.IsNullOrWhiteSpace(e.NewTextValue))
				{
					titleLabel.Text = "Optionals of the departure";
					listaFiltrada = listaCompletaAgrupada;
					OptionalsListView.ItemsSource = listaCompletaAgrupada;      
				}
				else if (res)
				{
					if (listaFiltrada.Count == 0)
					{
						titleLabel.Text = "There are not optionals for that search";
					}
					else
					{
						titleLabel.Text = "Optionals of the departure";
					}
					OptionalsListView.ItemsSource = listaFiltrada;
				}
				else
				{
					titleLabel.Text = "Optionals of the departure";
					listaFiltrada = listaCompletaAgrupada;
					OptionalsListView.ItemsSource = listaCompletaAgrupada;
				}
				UpdateListContent();
				OptionalsListView.ItemsSource = listaFiltrada;
				OptionalsListView.EndRefresh();
				UserDialogs.Instance.HideLoading();
			}
			catch (Exception err)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, err, contact);
			}
		}

		/// <summary>
		/// Filters listaCompletaAgrupada by the search text and returns false only when the
		/// formatted text is empty. A header matches on its guest names, reference, parent
		/// reference, code summary, card codes or card names, checked in that order. The method
		/// returns true after an exception.
		/// </summary>
		private bool searchOptionals() {
			try
			{
				string searchText = (searchBar.Text ?? "").ToLower();
				// The search text is lowercased and then passed through specialCharsFormat before
				// it is compared.
				searchText = new Varios(service).specialCharsFormat(searchText);
				if (searchText.Equals(""))
				{
					listaNombreOpcionales = listaNombreOpcionalesCompleta;
					// Restores the full name list so HeaderTapped indexes match the unfiltered
					// headers.
					return false;
				}
				else
				{                  
					// The previous filtered list is kept so each card's expanded state can carry
					// over into the new results.
					var tmpListaFiltrada = listaFiltrada;
					listaFiltrada = new List<OptionalsHeader>();
					foreach (OptionalsHeader element in this.listaCompletaAgrupada)
					{
						// Accented vowels in the guest names are folded to plain ones, as in the
						// search text, so "jose" and "josé" find "José".
						string compareF = element.FormatedGuests.ToLowerInvariant();
						if (compareF.Contains("á")) {
							compareF = compareF.Replace("á", "a");
						}
						if (compareF.Contains("à")) {
							compareF = compareF.Replace("à", "a");
						}
						if (compareF.Contains("é")) {
							compareF = compareF.Replace("é", "e");
						}
						if (compareF.Contains("è")) {
							compareF = compareF.Replace("è", "e");
						}
						if (compareF.Contains("í")) {
							compareF = compareF.Replace("í", "i");
						}
						if (compareF.Contains("ì")) {
							compareF = compareF.Replace("ì", "i");
						}
						if (compareF.Contains("ó")) {
							compareF = compareF.Replace("ó", "o");
						}
						if (compareF.Contains("ò")) {
							compareF = compareF.Replace("ò", "o");
						}
						if (compareF.Contains("ú")) {
							compareF = compareF.Replace("ú", "u");
						}
						if (compareF.Contains("ù")) {
							compareF = compareF.Replace("ù", "u");
						}
                             
						if ( compareF.Contains(searchText) ) {
							this.listaFiltrada.Add(element);
						} else if ( element.IdReference.ToString().ToLowerInvariant().Contains(searchText) ) {
							this.listaFiltrada.Add(element);
						} else if (element.IdReferenceParent.ToString().ToLowerInvariant().Contains(searchText)) {
							this.listaFiltrada.Add(element);
						} else if (element.CodesCircuit.ToString().ToLowerInvariant().Contains(searchText)) {
							this.listaFiltrada.Add(element);
						} else if (element.CodesCard.Exists(x => x.ToLowerInvariant().Contains(searchText)) ) {
							this.listaFiltrada.Add(element);
						} else if (element.NamesCard.Exists(x => x.ToLowerInvariant().Contains(searchText))) {
							this.listaFiltrada.Add(element);
						}
					}

					// Rebuilt in the same order as the filtered headers so HeaderTapped indexes
					// stay aligned.
					listaNombreOpcionales = new List<string>();
					foreach (OptionalsHeader item in this.listaFiltrada)
					{
						if (tmpListaFiltrada.Exists(x => x.ShortDescription.Equals(item.ShortDescription)) ) {
							// Expanded is set on the shared header objects in
							// listaCompletaAgrupada, so the state also persists there.
							item.Expanded = tmpListaFiltrada.Find(x => x.ShortDescription.Equals(item.ShortDescription)).Expanded;
						}

						listaNombreOpcionales.Add(item.ShortDescription);
					}
					return true;
				}
			}
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
			return true;
		}
	}
}
