/*
 * Shows one pending reference as a list grouped by product, and lets the user pay it, cancel it or
 * open the menu. The constructor copies the reference header into refSale, and OnAppearing builds
 * the grouped list in the background through taskLoadReference and loadReference. loadReference
 * also fills adults, which the Cash and GuideTPV pages receive together with refSale. Every
 * handler sends its exceptions to Varios.CheckResponse, and checkRes holds the last result.
 */
using Acr.UserDialogs;
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace AppMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PendingReferencesView : ContentPage
	{
		Contact contact;
		ErrorMessageDAO errorMessageDAO;
		private bool checkRes;
		/// <summary>
		/// Page key passed to every CheckResponse call on this page.
		/// </summary>
		private String pageError = "pendingReferencesSelect";
		private IRestWebApiService service;
		private ReferenceSales refSale = new ReferenceSales();
		/// <summary>
		/// Non-infant travellers, one per full name, filled by loadReference and passed on to the
		/// payment pages.
		/// </summary>
		private List<Clients> adults = new List<Clients>();
		private List<PendingReferencesServices> listPRS = new List<PendingReferencesServices>();
		private PendingReferenceHeader finalPRH = new PendingReferenceHeader(false);
		private ObservableCollection<PendingReferenceByClientHeader> listPRBCH = new ObservableCollection<PendingReferenceByClientHeader>();
		private ErrorResponse errMsg = new ErrorResponse();
		private Dictionary<String, Object> paramsService = new Dictionary<String, Object>();

		public PendingReferencesView(Contact contact, PendingReferenceHeader finalPRH, List<PendingReferencesServices> listPRS, IRestWebApiService service)
		{
			try
			{
				InitializeComponent();
				this.service = service;
				titleLabel.Text = "";
				this.contact = contact;
				errorMessageDAO = ErrorMessageDAO.getInstance();
				checkRes = false;
				this.listPRS = listPRS;
				this.finalPRH = finalPRH;
				// refSale carries the reference's currency and IDs to the payment pages, and
				// isPending marks it as a pending sale.
				refSale.currency = finalPRH.IDCurrency;
				refSale.idReferenceParent = finalPRH.IDReferenceParent;
				refSale.idReference = finalPRH.IDReference;
				refSale.date = "";
				refSale.isPending = true;

				// Guide TPV payment is turned off for USD references and turned on for every other
				// currency.
				if (finalPRH.IDCurrency == ExchangeRate.Currencies.USD)
					btnGuideTPV.IsEnabled = false;
				else
					btnGuideTPV.IsEnabled = true;
			}
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}

		}

		public async Task taskLoadReference()
		{
			var loading = UserDialogs.Instance.Loading("Searching pending references...");

			try
			{
				// loadReference runs on a worker thread, and the list is bound to the view only
				// after it completes.
				await Task.Run(() => listPRBCH = loadReference());
				if (listPRBCH.Count == 0)
				{
					ReferencesListView.ItemsSource = listPRBCH;
					titleLabel.Text = "It was not possible to load the reference " + refSale.idReference;
					totalPrice.Text = "";
				}
				else
				{
					ReferencesListView.ItemsSource = listPRBCH;
					titleLabel.Text = "Pending reference " + refSale.idReference;
					// "0.##" drops trailing zeros, so 125.5 shows as "125.5" and 100 as "100",
					// followed by the currency's enum name.
					totalPrice.Text = "Total Price: " + finalPRH.totalPrice.ToString("0.##") + " " + System.Enum.GetName(typeof(ExchangeRate.Currencies), refSale.currency);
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
		/// Groups listPRS rows into one header per product, with one body per distinct full name.
		/// For each row, the inner pass creates the header on the first match of that product and
		/// adds that product's other names to it. Later passes for the same product add nothing,
		/// because names already holds them. Example: A(product 1, Ann), B(product 1, Bob),
		/// C(product 2, Cy) gives header 1 {Ann, Bob} and header 2 {Cy}.
		/// </summary>
		private ObservableCollection<PendingReferenceByClientHeader> loadReference()
		{
			try
			{
				listPRBCH = new ObservableCollection<PendingReferenceByClientHeader>();
				PendingReferenceByClientHeader prbch = new PendingReferenceByClientHeader();
				List<String> names = new List<string>();

				foreach (PendingReferencesServices prsAux in listPRS)
				{
					foreach (PendingReferencesServices prs in listPRS)
					{
						if (prsAux.ID_Product == prs.ID_Product)
						{
							if (!(listPRBCH.Any(x => x.IDProduct == prs.ID_Product)))
							{
								prbch = new PendingReferenceByClientHeader();
								// names tracks only the header being built, so the same person can
								// appear under several products.
								names.Clear();

								prbch.IDReference = prs.ID_Reference;
								prbch.IDProduct = prs.ID_Product;
								prbch.ShortDescription = prs.Short_Description;
								prbch.IDCurrency = prs.ID_Currency;
								prbch.CurrencyShort = prs.Currency_Short;
								if (!(names.Exists(x => x.Equals(prs.Full_Name))))
								{
									PendingReferenceByClientBody prbcb = new PendingReferenceByClientBody(prs.ID_Reference, prs.ID_Product, prs.Short_Description, prs.First_Name, prs.Last_Name, prs.Full_Name, prs.Age, prs.Is_Infant, prs.Price, prs.Guide_Commission_At_Reference_Currency, prs.Driver_Commission_At_Reference_Currency, prs.ID_Currency, prs.Currency_Short);
									prbch.Add(prbcb);
									names.Add(prs.Full_Name);
								}
								listPRBCH.Add(prbch);
							}
							else if (prbch.IDProduct == prs.ID_Product && !(names.Exists(x => x.Equals(prs.Full_Name))))
							{
								PendingReferenceByClientBody prbcb = new PendingReferenceByClientBody(prs.ID_Reference, prs.ID_Product, prs.Short_Description, prs.First_Name, prs.Last_Name, prs.Full_Name, prs.Age, prs.Is_Infant, prs.Price, prs.Guide_Commission_At_Reference_Currency, prs.Driver_Commission_At_Reference_Currency, prs.ID_Currency, prs.Currency_Short);
								prbch.Add(prbcb);
								names.Add(prs.Full_Name);
							}
							// Adults are deduplicated by full name across all products, so someone
							// booked on two products is kept once, with the first product. Because
							// adults is a field, repeated loads do not add duplicates.
							if((!prs.Is_Infant) && (!(adults.Exists(x => x.Names.Equals(prs.Full_Name)))))
							{
								Clients newAdult = new Clients(prs.ID_Product, prs.Short_Description, prs.Full_Name, "", -1, -1, prs.Age, false);
								adults.Add(newAdult);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
			// If an exception occurs, the groups built so far are still returned.
			return listPRBCH;
		}

		async void OnButtonCashClicked(object sender, EventArgs args)
		{
			try
			{
				refSale.paymentType = PaymentTypes.PaymentType.Cash;
				await Navigation.PushAsync(new CashPage(refSale, adults, contact, service));

			}
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
		}

		async void OnButtonGuideTPVClicked(object sender, EventArgs args)
		{
			try
			{
				refSale.paymentType = PaymentTypes.PaymentType.GuideTPV;
				await Navigation.PushAsync(new GuideTPVPage(refSale, adults, contact, service));
			}
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
		}

		async void OnButtonCreditCardClicked(object sender, EventArgs args)
		{
			try
			{
				await DisplayAlert("Soon", "Soon", "Ok");
			}
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
		}

		async void OnButtonCancelClicked(System.Object sender, System.EventArgs e)
		{
			 try
			{
				
				string check;
				UserDialogs.Instance.ShowLoading("Preparing cancellation", MaskType.None);
				string methodName = "CancelReference";
				// The call with true gets the cancellation cost first, and nothing is cancelled
				// until the user confirms.
				check = await service.CancelReference(contact.IDContact, refSale.idReference.Value, true);
				checkRes = new Varios(service).CheckResponse(check, pageError, methodName, this, null, contact);

				// CheckResponse hides the loading dialog, so it is closed on every path.
				if (!checkRes)
				{
					UserDialogs.Instance.HideLoading();
					// Strips the first and last characters of the response, for example
					// "\"15.00\"" becomes 15.00. A response shorter than two characters throws and
					// is caught below.
					string msg = check.Substring(1, check.Length - 2);
					if (await DisplayAlert("Atention!", "Cancel this reservation has a cost of " + msg + " " + Enum.GetName(typeof(ExchangeRate.Currencies), refSale.currency) + ".  Are you sure?", "Yes", "No"))
					{
						UserDialogs.Instance.ShowLoading("Canceling pending reference", MaskType.None);
						// The call with false performs the cancellation, and the user then returns
						// to the pending references selection page.
						check = await service.CancelReference(contact.IDContact, refSale.idReference.Value, false);
						checkRes = new Varios(service).CheckResponse(check, pageError, methodName, this, null, contact);
						if (!checkRes)
						{
							UserDialogs.Instance.HideLoading();
							await DisplayAlert("Info", "Successful cancel!", "Ok");
							await Navigation.PushAsync(new PendingReferencesSelect(contact, service));
						}
					}
				}
				

			}
			catch (Exception e1)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e1, contact);
			}
		}

		/// <summary>
		/// Runs every time the page appears, so the list is rebuilt each time. adults keeps its
		/// earlier entries.
		/// </summary>
		protected override async void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				await taskLoadReference();
			}
			catch (Exception e)
			{
				checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
			}
		}

		void BtnHamburgerMenuClicked(object sender, EventArgs e)
		{
			Navigation.PushAsync(new MenuPage(contact, service));
		}
	}
}
