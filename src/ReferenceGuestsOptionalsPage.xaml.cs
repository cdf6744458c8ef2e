/*
 * Lists the optional products of one reference, grouped by short description with one row per
 * guest, and lets the user pick guests for each optional before pricing them. OnAppearing loads
 * the groups once through taskGetOptionals and getOptionals. Those fill groupedList and optNames
 * in the same order, so a header's position in optNames is its group's index. Header taps flip a
 * group's Expanded flag and icon taps flip a guest's Added flag, and both rebuild the shown list
 * through UpdateListContent. Confirming runs getAddedOptionals, which keeps only added guests,
 * asks the service for their prices and stores them in refSale before opening the summary page.
 * Failures go to Varios.CheckResponse, and its result is kept in checkRes.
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
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppMobile
{
	public partial class ReferenceGuestsOptionalsPage : ContentPage
	{
		Models.Contact contact;
		ObservableCollection<OptionalsList> groupedList;
		
		ObservableCollection<OptionalsList> expandedGroups;
		ObservableCollection<OptionalsList> optionalsNames = new ObservableCollection<OptionalsList> ();
		public ObservableCollection<OptionalsList> confirmList;
		ObservableCollection<string> optNames;
		/// <summary>
		/// Set true in the constructor and cleared on the first OnAppearing, so the service is
		/// queried once and later appearances only reattach groupedList.
		/// </summary>
		bool flagFirstTime;
		int idReference;
		string pageError = "ReferenceGuestsOptionals";
		bool error;
		/// <summary>
		/// Holds the latest CheckResponse result; when true, getOptionals stops before grouping and
		/// the confirm button does not open the summary page.
		/// </summary>
		bool checkRes;
		/// <summary>
		/// Empty until getAddedOptionals finds a guest without a price; the confirm handler then
		/// clears it and goes to the menu instead of the summary.
		/// </summary>
		string keyWord;
		/// <summary>
		/// Sale handed to the summary page; the constructor sets its parent reference, date and FIT
		/// type, and getAddedOptionals adds currency and prices.
		/// </summary>
		ReferenceSales refSale = new ReferenceSales();
		IRestWebApiService service;

		public ReferenceGuestsOptionalsPage (Contact contact, int idReference, string date, IRestWebApiService service)
		{
			try {
				InitializeComponent ();

				refSale.idReferenceParent = idReference;
				refSale.date = date;
				refSale.saleType = SaleTypes.SaleType.FIT;

				this.service = service;
				this.contact = contact;
				this.idReference = idReference;
				titleLabel.Text = titleLabel.Text = "Optionals for " + idReference.ToString () + " reference";
				flagFirstTime = true;
				error = false;
				checkRes = false;
				keyWord = "";

				// Replaces any recognizers on the list view with a single plain tap recognizer.
				OptionalsListView.GestureRecognizers.Clear ();
				OptionalsListView.GestureRecognizers.Add (new TapGestureRecognizer ());
			
			} catch (Exception ex) {
				checkRes = new Varios (service).CheckResponse ("exception", pageError, null, this, ex, contact);
			}

		}

		void BtnHamburgerMenuClicked (object sender, EventArgs e) {
			Navigation.PushAsync (new MenuPage (contact, service));
		}

		protected async override void OnAppearing () {
			try {
				base.OnAppearing ();

				// On later appearances the cached groups are rebound without calling the service
				// again.
				if (groupedList != null && !flagFirstTime) {
					OptionalsListView.ItemsSource = groupedList;
					return;
				}
				flagFirstTime = false;

				await taskGetOptionals ();

			} catch (Exception ex) {
				checkRes = new Varios (service).CheckResponse ("exception", pageError, null, this, ex, contact);
			}

		}

		void HeaderTapped (object sender, EventArgs args) {
			try {
				var header = sender as Grid;
				if (header == null)
					return;
				
				var itemsCount = header.Children.Count;

				var optTemp = (Label)header.Children.ElementAt (0);
				var selectedOptional = optTemp.Text;
				
				// Se busca la posicion en donde se encuentra el objeto que se desea colapsar/expandir
				int position = optNames.IndexOf (selectedOptional);
				// The index matches because groupedList was built by walking optNames in order,
				// one group per name; a label text not in optNames gives -1, the indexer throws
				// and the catch reports it.
				groupedList [position].Expanded = !groupedList[position].Expanded;

				// Vuelve a generar dinamicamente la lista de clientes de referencia
				UpdateListContent ();			
			} catch (Exception ex) {
				checkRes = new Varios (service).CheckResponse ("exception", pageError, null, this, ex, contact);
			}
		}

		public void IconTapped (object sender, EventArgs e)
		{
			try {
				View sItem = sender as View;
				if (sItem == null)
					return;
				
				var model = sItem.BindingContext as Clients;
				if (model == null)
					return;				
				
				// Cambia el icono del cliente seleccionado e informa si se agrega o no a la lista del opcional
				if (model.HasOptional == 0) {
					model.Added = !model.Added;
					if (model.Img.Equals ("remove.png"))
						model.Img = "add.png";
					else if (model.Img.Equals ("add.png"))
						model.Img = "remove.png";
				}
				UpdateListContent ();
			} catch (Exception ex) {
				checkRes = new Varios (service).CheckResponse ("exception", pageError, null, this, ex, contact);
			}
		}

		async void OnButtonConfirmClicked (object sender, EventArgs args) {
			try {
				var opt = UserDialogs.Instance.Loading ("Adding optionals");
				confirmList = new ObservableCollection<OptionalsList> ();
		
				// The service calls run off the UI thread; confirmList is read only after the
				// await returns to this handler.
				await Task.Run (async () => {
					confirmList = await getAddedOptionals ();
				});
				
				// Checked in this order: a missing price (keyWord set) sends the user to the menu,
				// an empty selection shows an alert, and only otherwise is the summary opened.
				if (error) {
					error = false;
				}else if (!string.IsNullOrEmpty (keyWord)) {
					keyWord = "";
					await Navigation.PushAsync (new MenuPage (contact, service));
				} else if (confirmList.Count == 0) {
					await DisplayAlert ("Info", "You have not added any optionals!", "Ok");
				} else {
					if (!checkRes)
						await Navigation.PushAsync (new OptionalsByGuestSummaryPage (refSale, confirmList, contact, service));
				}

				opt.Hide ();
				opt = null;
			} catch (Exception ex) {
				checkRes = new Varios (service).CheckResponse ("exception", pageError, null, this, ex, contact);
			}
		}

		public async Task taskGetOptionals () {
			try {
				UserDialogs.Instance.ShowLoading ("Loading optionals");

				await Task.Run (async () => {
					optionalsNames = await getOptionals ();
				});

				// An empty result, including the early return after a failed response, gives the
				// "There are not optionals" title.
				if (optionalsNames.Count == 0)
					titleLabel.Text = "There are not optionals products for " + idReference.ToString () + " reference";
				else
					titleLabel.Text = "Optionals products for " + idReference.ToString () + " reference";

				OptionalsListView.ItemsSource = optionalsNames;
				UserDialogs.Instance.HideLoading ();
			} catch (Exception ex) {
				checkRes = new Varios (service).CheckResponse ("exception", pageError, null, this, ex, contact);
			}
		}

		async Task<ObservableCollection<OptionalsList>> getOptionals () {

			try {
				ObservableCollection<ReferenceOptionals> opt = new ObservableCollection<ReferenceOptionals> ();
				optNames = new ObservableCollection<string> ();
				groupedList = new ObservableCollection<OptionalsList> ();

				//----- Optionales -----
				var wsName = "GetReferenceOptionals";
				var t = await service.GetReferenceOptionals (idReference.ToString ());
				// A non-null second item is serialized to JSON for CheckResponse; if that reports
				// true, the still empty groupedList is returned.
				if (t.Item2 != null) {
					string json = JsonConvert.SerializeObject (t.Item2);
					checkRes = new Varios (service).CheckResponse (json, pageError, wsName, this, null, contact);
				}

				if (checkRes)
					return groupedList;
				
				opt = t.Item1;
				//----------------------

				var aux = "";
				// obtiene los nombres de opcionales que tiene la referencia, sin repetir
				foreach (var o in opt) {
					// A name is added when it differs from the last added name and its product
					// type is not 6, 7, 8, 10 or 15, so only consecutive repeats are skipped.
					if (!aux.Equals (o.ShortDescription) && o.IdProductType != 6
						&& o.IdProductType != 7
						&& o.IdProductType != 8
						&& o.IdProductType != 10
						&& o.IdProductType != 15
						) {
						aux = o.ShortDescription;
						optNames.Add (aux);	
					}
				}

				// hace un collection list por cada opcional
				foreach (var op in optNames) {
					OptionalsList optList = new OptionalsList (true); //El opcional quedara expandido por defecto
				
					optList.ShortDescription = op;
				
					List<Clients> tempList = new List<Clients> ();
					List<Clients> tempList2 = new List<Clients> ();
				
					// Recorre las opciones y agrega a la lista solo aquellos que sean iguales al short description del optTemp
					foreach (var temp in opt) {
						if (op.Equals (temp.ShortDescription)) {
							// Every matching row overwrites these fields, so the group keeps the
							// product, service date and day of its last matching row.
							optList.IdProduct = temp.IdProduct;
							optList.Service_Date = temp.Service_Date;
							optList.Day_From = temp.Day_From;

							var x = new Clients (temp.IdProduct, temp.ShortDescription, temp.FullName, ("Room: " + temp.RoomNumber.ToString ()), temp.Selected, temp.idGuest, temp.Age, false);
							
							tempList.Add (x);
						}
					}

					// Each OrderBy is stable, so the final order is by Rooms, ties by Names, then
					// by Age descending; two guests with equal room and name stay oldest first.
					foreach (var e in tempList.OrderByDescending (o => o.Age).ToList ().OrderBy (o => o.Names).ToList ().OrderBy(o => o.Rooms).ToList ()) {
						optList.Add (e);
					}

					groupedList.Add (optList);
				}


			} catch (Exception ex) {
				checkRes = new Varios (service).CheckResponse ("exception", pageError, null, this, ex, contact);
			
				return groupedList;
			}

			return groupedList;
		}

		async Task<ObservableCollection<OptionalsList>> getAddedOptionals () {
			
			try {
				refSale.currency = ExchangeRate.Currencies.CAD;

				ObservableCollection<OptionalsList> auxConfirmList = new ObservableCollection<OptionalsList> ();

				List<OptionalsModel> lo = new List<OptionalsModel> ();

				// A group enters the confirm list only if añadir shows at least one added guest,
				// and then holds just those guests.
				foreach (var g in groupedList) {
					var tempOpt = new OptionalsList (true);
					tempOpt.IdProduct = g.IdProduct;
					tempOpt.ShortDescription = g.ShortDescription;
					tempOpt.Service_Date = g.Service_Date;
					tempOpt.Day_From = g.Day_From;

					bool añadir = false;

					foreach (var cl in g) {
						if (cl.Added) {
							tempOpt.Add (cl);
							añadir = true;

							// One price request per added guest in each group, with the service
							// date written as year-month-day separated by dashes.
							lo.Add (new OptionalsModel{ idProduct = g.IdProduct.ToString (), serviceDate = g.Service_Date.ToString ("yyyy-MM-dd"),
								idGuest = cl.IdGuest.ToString (), age = cl.Age.ToString (), idCurrency = 124.ToString (), idSaleType = 2.ToString () });
						}
					}

					if (añadir)
						auxConfirmList.Add (tempOpt);
				}
	
				List<PricesModel> aux = await service.GetOptionalsPrices (lo);
				// The full price list is copied into refSale, so the summary page receives every
				// returned row, whether or not a guest matched it.
				refSale.lOptionals = new List<PricesModel> (aux);

				foreach (var opt in auxConfirmList) {
					foreach (var cl in opt) {
						// Prices are matched by guest and product; a guest with no matching row
						// keeps its previous price fields, and the first optional left without a
						// price becomes keyWord, named in the no_price alert.
						var p = aux.Find (x => x.idGuest == cl.IdGuest && x.idProduct == cl.IdProduct);
						if (p != null) {
							cl.ProductPrice = p.price.ToString ();
							cl.GuideCommission = p.guideCommission.ToString ();
							cl.DriverCommission = p.driverCommission.ToString ();
							cl.Price = "Price: " + p.finalPrice;
						} else if (string.IsNullOrEmpty (keyWord)) {
							keyWord = opt.ShortDescription;
							new Varios (service).CheckResponse ("no_price", pageError, "GetOptionalsPrices", this, null, contact, keyWord);
						}
					}
				}
				return auxConfirmList;
			} catch (Exception ex) {
				checkRes = new Varios (service).CheckResponse ("exception", pageError, null, this, ex, contact);

				// An exception yields an empty list, so the confirm handler shows the no-optionals
				// alert unless keyWord was already set.
				return new ObservableCollection<OptionalsList> ();
			}
		}

		void UpdateListContent () {
			try {
				expandedGroups = new ObservableCollection<OptionalsList> ();
			
				foreach (var group in groupedList) {
					// Collapsed groups are still added, with no guests, so their header stays
					// visible and can be tapped to expand again.
					var item = new OptionalsList (true);
					item.IdProduct = group.IdProduct;
					item.ShortDescription = group.ShortDescription;
				
					if (group.Expanded) {
						foreach (var clients in group) {
							item.Add (clients);
						}
					}
					expandedGroups.Add (item);
				}
			
				// The list view shows this new copy, while groupedList keeps all guests and the
				// flags that HeaderTapped and IconTapped change.
				OptionalsListView.ItemsSource = expandedGroups;
			} catch (Exception ex) {
				checkRes = new Varios (service).CheckResponse ("exception", pageError, null, this, ex, contact);
			}
		}
	}
}
