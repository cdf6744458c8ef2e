/*
 * Shows one meal voucher in a two-tab page whose whole layout is built in code. The "Resume" tab
 * lists the voucher's reference, confirmation number, service and send status, followed by a grid
 * of age ranges with confirmed and maximum counts. The "Guests" tab holds a search bar and a
 * passenger list. Each time the page appears, OnAppearing loads the voucher and passengers through
 * VoucherMealServices, using "cli" (string) and "orderId" (int) from
 * Application.Current.Properties, so those keys must exist with those types first. The send button
 * opens an email popup.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Acr.UserDialogs;
using AppMobile.model;
using AppMobile.services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class VoucherMealsViewPage : TabbedPage
	{

        /// <summary>
        /// Passenger total for the order, set by setDataListView from getCountPassengers.
        /// </summary>
        private int paxCount;
        /// <summary>
        /// Page index passed to getListPassengersMeal; it starts at 0 and nothing shown here
        /// changes it.
        /// </summary>
        private int page = 0;

        private ToolbarItem hamburguerMenu;
        private Button btnSendEmail;
        private Label titleLabel;
        private Label lblRefText;
        private Label lblRef;
        private Label lblConfirmationNumberText;
        private Label lblConfirmationNumber;
        private Label lblRequestedServiceText;
        private Label lblRequestedService;
        private Label lblIsSentText;
        private Label lblIsSent;
        private StackLayout lySentTo;
        private Label lblSentToText;
        private Label lblSentTo;
        private StackLayout lySentDate;
        private Label lblSentDateText;
        private Label lblSentDate;
        /// <summary>
        /// The grid has 8 rows and 3 columns: a header row, six age-range rows and a staff row,
        /// which spans the last two columns.
        /// </summary>
        private Grid gridVoucher;
        private RowDefinition rowTitles;
        private RowDefinition rowAgeRange1;
        private RowDefinition rowAgeRange2;
        private RowDefinition rowAgeRange3;
        private RowDefinition rowAgeRange4;
        private RowDefinition rowAgeRange5;
        private RowDefinition rowAgeRange6;
        private RowDefinition rowLast;
        private ColumnDefinition col1;
        private ColumnDefinition col2;
        private ColumnDefinition col3;
        private BoxView bvNumStaff;
        private Label lblAgeRanges;
        private Label lblConfirmed;
        private Label lblPossibilityOfSales;
        private Label lblAgeRange1;
        private Label lblAgeRange2;
        private Label lblAgeRange3;
        private Label lblAgeRange4;
        private Label lblAgeRange5;
        private Label lblAgeRange6;
        private Label lblStaffTag;
        private Label lblAgeRange1Confirmed;
        private Label lblAgeRange1Max;
        private Label lblAgeRange2Confirmed;
        private Label lblAgeRange2Max;
        private Label lblAgeRange3Confirmed;
        private Label lblAgeRange3Max;
        private Label lblAgeRange4Confirmed;
        private Label lblAgeRange4Max;
        private Label lblAgeRange5Confirmed;
        private Label lblAgeRange5Max;
        private Label lblAgeRange6Confirmed;
        private Label lblAgeRange6Max;
        private Label lblStaff;
        private ContentPage tabGuests;
        private SearchBar searchBar;
        private Label titleList;
        private ListView GuestsListView;

		public VoucherMealsViewPage ()
		{
			// Calls the method below, which builds every control in code rather than loading XAML.
			InitializeComponent ();
		}

        /*----- Layout -----*/
        void InitializeComponent()
        {
            Title = "TeldaNor";

            hamburguerMenu = new ToolbarItem
            {
                Text = "Menu",
                Icon = new FileImageSource { File = "hamburger_menu_white.png" }
            };
            hamburguerMenu.Clicked += BtnHamburgerMenuClicked;
            ToolbarItems.Add(hamburguerMenu);

            btnSendEmail = new Button
            {
                IsVisible = false,
                IsEnabled = true,
                BackgroundColor = Color.FromHex("#D8D8D8"),
                Opacity = 1,
                Text = "Send Voucher By Email",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            btnSendEmail.Clicked += btnSendEmail_Clicked;

            titleLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "VOUCHER",
                FontAttributes = FontAttributes.Bold,
                FontSize = 20
            };

            lblRefText = CreateCaptionLabel();
            lblRef = CreateValueLabel();
            var lyRef = CreateInfoRow(lblRefText, lblRef);

            lblConfirmationNumberText = CreateCaptionLabel();
            lblConfirmationNumber = CreateValueLabel();
            var lyConfirmationNumber = CreateInfoRow(lblConfirmationNumberText, lblConfirmationNumber);

            lblRequestedServiceText = CreateCaptionLabel();
            lblRequestedService = CreateValueLabel();
            var lyRequestedService = CreateInfoRow(lblRequestedServiceText, lblRequestedService);

            lblIsSentText = CreateCaptionLabel();
            lblIsSent = CreateValueLabel();
            var lyIsSent = CreateInfoRow(lblIsSentText, lblIsSent);

            lblSentToText = CreateCaptionLabel();
            lblSentTo = CreateValueLabel();
            lySentTo = CreateInfoRow(lblSentToText, lblSentTo);

            lblSentDateText = CreateCaptionLabel();
            lblSentDate = CreateValueLabel();
            lySentDate = CreateInfoRow(lblSentDateText, lblSentDate);

            gridVoucher = new Grid
            {
                BackgroundColor = Color.Transparent,
                RowSpacing = 1,
                ColumnSpacing = 1
            };
            rowTitles = new RowDefinition { Height = GridLength.Star };
            rowAgeRange1 = new RowDefinition { Height = GridLength.Star };
            rowAgeRange2 = new RowDefinition { Height = GridLength.Star };
            rowAgeRange3 = new RowDefinition { Height = GridLength.Star };
            rowAgeRange4 = new RowDefinition { Height = GridLength.Star };
            rowAgeRange5 = new RowDefinition { Height = GridLength.Star };
            rowAgeRange6 = new RowDefinition { Height = GridLength.Star };
            rowLast = new RowDefinition { Height = GridLength.Star };
            gridVoucher.RowDefinitions.Add(rowTitles);
            gridVoucher.RowDefinitions.Add(rowAgeRange1);
            gridVoucher.RowDefinitions.Add(rowAgeRange2);
            gridVoucher.RowDefinitions.Add(rowAgeRange3);
            gridVoucher.RowDefinitions.Add(rowAgeRange4);
            gridVoucher.RowDefinitions.Add(rowAgeRange5);
            gridVoucher.RowDefinitions.Add(rowAgeRange6);
            gridVoucher.RowDefinitions.Add(rowLast);
            col1 = new ColumnDefinition { Width = GridLength.Star };
            col2 = new ColumnDefinition { Width = GridLength.Star };
            col3 = new ColumnDefinition { Width = GridLength.Star };
            gridVoucher.ColumnDefinitions.Add(col1);
            gridVoucher.ColumnDefinitions.Add(col2);
            gridVoucher.ColumnDefinitions.Add(col3);

            for (int column = 0; column < 3; column++)
                AddGridBox(Color.Aqua, 0, column);
            for (int row = 1; row <= 7; row++)
                AddGridBox(Color.Aqua, row, 0);
            for (int row = 1; row <= 6; row++)
            {
                AddGridBox(Color.LightBlue, row, 1);
                AddGridBox(Color.LightBlue, row, 2);
            }
            bvNumStaff = AddGridBox(Color.LightBlue, 7, 1);
            Grid.SetColumnSpan(bvNumStaff, 2);

            lblAgeRanges = AddGridLabel("Age Ranges", true, 0, 0);
            lblConfirmed = AddGridLabel("Confirmed", true, 0, 1);
            lblPossibilityOfSales = AddGridLabel("Possibility Of Sales", true, 0, 2);
            lblAgeRange1 = AddGridLabel("", true, 1, 0);
            lblAgeRange2 = AddGridLabel("", true, 2, 0);
            lblAgeRange3 = AddGridLabel("", true, 3, 0);
            lblAgeRange4 = AddGridLabel("", true, 4, 0);
            lblAgeRange5 = AddGridLabel("", true, 5, 0);
            lblAgeRange6 = AddGridLabel("", true, 6, 0);
            lblStaffTag = AddGridLabel("Staff", true, 7, 0);
            lblAgeRange1Confirmed = AddGridLabel("", false, 1, 1);
            lblAgeRange1Max = AddGridLabel("", false, 1, 2);
            lblAgeRange2Confirmed = AddGridLabel("", false, 2, 1);
            lblAgeRange2Max = AddGridLabel("", false, 2, 2);
            lblAgeRange3Confirmed = AddGridLabel("", false, 3, 1);
            lblAgeRange3Max = AddGridLabel("", false, 3, 2);
            lblAgeRange4Confirmed = AddGridLabel("", false, 4, 1);
            lblAgeRange4Max = AddGridLabel("", false, 4, 2);
            lblAgeRange5Confirmed = AddGridLabel("", false, 5, 1);
            lblAgeRange5Max = AddGridLabel("", false, 5, 2);
            lblAgeRange6Confirmed = AddGridLabel("", false, 6, 1);
            lblAgeRange6Max = AddGridLabel("", false, 6, 2);
            lblStaff = AddGridLabel("", false, 7, 1);
            Grid.SetColumnSpan(lblStaff, 2);

            var resumeLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    btnSendEmail,
                    titleLabel,
                    lyRef,
                    lyConfirmationNumber,
                    lyRequestedService,
                    lyIsSent,
                    lySentTo,
                    lySentDate,
                    gridVoucher
                }
            };

            Children.Add(new ContentPage
            {
                Title = "Resume",
                Content = new ScrollView { Content = resumeLayout }
            });

            searchBar = new SearchBar
            {
                Placeholder = "Search guest",
                CancelButtonColor = Color.Gray
            };
            searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;
            searchBar.TextChanged += searchBar_TextChanged;

            titleList = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Guests",
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            };

            GuestsListView = new ListView
            {
                HasUnevenRows = true,
                SeparatorColor = Color.Black,
                ItemTemplate = new DataTemplate(() => new ViewCell())
            };

            tabGuests = new ContentPage
            {
                Title = "Guests",
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Children = { searchBar, titleList, GuestsListView }
                }
            };
            Children.Add(tabGuests);
        }

        /// <summary>
        /// Bold label that forms the left half of an info row.
        /// </summary>
        static Label CreateCaptionLabel()
        {
            return new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15
            };
        }

        /// <summary>
        /// Plain label that holds the value half of an info row and is filled by setValuesVoucher.
        /// </summary>
        static Label CreateValueLabel()
        {
            return new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 15
            };
        }

        /// <summary>
        /// Places caption and value side by side; the sent-to and sent-date rows are kept in fields
        /// so their visibility can be changed later.
        /// </summary>
        static StackLayout CreateInfoRow(Label caption, Label value)
        {
            return new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { caption, value }
            };
        }

        /// <summary>
        /// Adds a coloured cell background at the given position and returns it, so the caller can
        /// add a column span, as the staff cell does. Boxes are added before labels so the labels
        /// are drawn on top.
        /// </summary>
        BoxView AddGridBox(Color color, int row, int column)
        {
            var box = new BoxView { Color = color };
            Grid.SetRow(box, row);
            Grid.SetColumn(box, column);
            gridVoucher.Children.Add(box);
            return box;
        }

        /// <summary>
        /// Adds a centred label to the voucher grid at the given row and column; bold is used for
        /// headers and the first column.
        /// </summary>
        Label AddGridLabel(string text, bool bold, int row, int column)
        {
            var label = new Label
            {
                Text = text,
                FontSize = 15,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            if (bold)
                label.FontAttributes = FontAttributes.Bold;
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            gridVoucher.Children.Add(label);
            return label;
        }
        /*----- Layout -----*/

        /*----- Funciones adicionales -----*/
        void setValuesVoucher(Voucher objVoucher) {
            this.lblRef.Text = objVoucher.VOUCHER_MEALS.REF;
            this.lblConfirmationNumber.Text = objVoucher.VOUCHER_MEALS.CONFIRMATION_NUMBER.ToString();
            this.lblRequestedService.Text = objVoucher.VOUCHER_MEALS.REQUESTED_SERVICE;
            
            // IS_SENT is a char: '1' shows the recipient and date; '2' marks a partial send; any
            // other value reveals the send-by-email button.
            if (objVoucher.IS_SENT == '1'){
				this.lblIsSent.Text = "Sent";
                this.lySentTo.IsVisible = true;
                this.lySentDate.IsVisible = true;
                this.lblSentTo.Text = objVoucher.SENT_TO;
                this.lblSentDate.Text = objVoucher.SENT_DATE;
            }else if(objVoucher.IS_SENT == '2'){
                this.lblIsSent.Text = "Partial Sent";
            }else{
                this.btnSendEmail.IsVisible = true;
            }
            
            this.lblRef.Text = objVoucher.VOUCHER_MEALS.REF;
            // Each range is built as FROM + "-" + TO, so a FROM of 0 and a TO of 2 displays "0-2".
            this.lblAgeRange1.Text = objVoucher.VOUCHER_MEALS.AGE_1_FROM + "-" + objVoucher.VOUCHER_MEALS.AGE_1_TO;
            this.lblAgeRange2.Text = objVoucher.VOUCHER_MEALS.AGE_2_FROM + "-" + objVoucher.VOUCHER_MEALS.AGE_2_TO;
            this.lblAgeRange3.Text = objVoucher.VOUCHER_MEALS.AGE_3_FROM + "-" + objVoucher.VOUCHER_MEALS.AGE_3_TO;
            this.lblAgeRange4.Text = objVoucher.VOUCHER_MEALS.AGE_4_FROM + "-" + objVoucher.VOUCHER_MEALS.AGE_4_TO;
            this.lblAgeRange5.Text = objVoucher.VOUCHER_MEALS.AGE_5_FROM + "-" + objVoucher.VOUCHER_MEALS.AGE_5_TO;
            this.lblAgeRange6.Text = objVoucher.VOUCHER_MEALS.AGE_6_FROM + "-" + objVoucher.VOUCHER_MEALS.AGE_6_TO;
            // Confirmed and maximum counts fill columns 1 and 2 of the same row as their range.
            this.lblAgeRange1Confirmed.Text = objVoucher.VOUCHER_MEALS.AGE_1_CONFIRMED.ToString();
            this.lblAgeRange2Confirmed.Text = objVoucher.VOUCHER_MEALS.AGE_2_CONFIRMED.ToString();
            this.lblAgeRange3Confirmed.Text = objVoucher.VOUCHER_MEALS.AGE_3_CONFIRMED.ToString();
            this.lblAgeRange4Confirmed.Text = objVoucher.VOUCHER_MEALS.AGE_4_CONFIRMED.ToString();
            this.lblAgeRange5Confirmed.Text = objVoucher.VOUCHER_MEALS.AGE_5_CONFIRMED.ToString();
            this.lblAgeRange6Confirmed.Text = objVoucher.VOUCHER_MEALS.AGE_6_CONFIRMED.ToString();
            this.lblAgeRange1Max.Text = objVoucher.VOUCHER_MEALS.AGE_1_MAX.ToString();
            this.lblAgeRange2Max.Text = objVoucher.VOUCHER_MEALS.AGE_2_MAX.ToString();
            this.lblAgeRange3Max.Text = objVoucher.VOUCHER_MEALS.AGE_3_MAX.ToString();
            this.lblAgeRange4Max.Text = objVoucher.VOUCHER_MEALS.AGE_4_MAX.ToString();
            this.lblAgeRange5Max.Text = objVoucher.VOUCHER_MEALS.AGE_5_MAX.ToString();
            this.lblAgeRange6Max.Text = objVoucher.VOUCHER_MEALS.AGE_6_MAX.ToString();
            
        }


        void setDataListView()
        {
            // The list is stored under "vmListView" and read back with a cast to List<Passengers>,
            // so the service must return that type or the cast throws.
            Application.Current.Properties["vmListView"] = VoucherMealServices.getListPassengersMeal((int)Application.Current.Properties["orderId"],page);
            List<Passengers> passengers = (List<Passengers>)Application.Current.Properties["vmListView"];
            this.GuestsListView.ItemsSource = passengers;
            // Counts all passengers for the order separately from the paged list.
            this.paxCount = VoucherMealServices.getCountPassengers((int)Application.Current.Properties["orderId"]);
        }
        /*----- Funciones adicionales -----*/

        /*---- Eventos -----*/

        void BtnHamburgerMenuClicked(object sender, System.EventArgs e)
        {
            // Opens the menu as an Rg.Plugins.Popup page; the returned task is not awaited.
            Navigation.PushPopupAsync(new ResourceMenuOptionsViewPage());
        }

        void searchBar_SearchButtonPressed(object sender, System.EventArgs e)
        {
            // Shows the current search text in an alert when search is submitted.
            DisplayAlert("SearchBar Text is: ", this.searchBar.Text, "OK");
        }


        void searchBar_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // TextChanged fires on every edit, so this alert appears for each keystroke or clear.
            DisplayAlert("InhandleTextChangedEvent", this.searchBar.Text, "OK");
        }

		 /// <summary>
		 /// Runs every time the page is shown, reloading the voucher and guest list from the
		 /// services.
		 /// </summary>
		 protected override void OnAppearing()
        {
				// Cleared first because setValuesVoucher only writes this label when IS_SENT is
				// '1' or '2'.
				this.lblIsSent.Text = "";
                setValuesVoucher(VoucherMealServices.getRecord((string)Application.Current.Properties["cli"], (int)Application.Current.Properties["orderId"]));
                setDataListView();
        }


        private void btnSendEmail_Clicked(object sender, System.EventArgs e)
        {
            // Resets the shared "isSentVoucher" flag to an empty string before a new send attempt.
            Application.Current.Properties["isSentVoucher"] = "";

            List<Email> listEmails = new List<Email>();
			// Fetches addresses using the stored token and order id; the initial empty list is
			// replaced by this result.
			listEmails  =  new EmailServices().getEmails((string)Application.Current.Properties["token"], 
				                                                 (int)Application.Current.Properties["orderId"]);
			// The popup opens only for a non-null result; an empty list still opens it.
			if (listEmails != null) {
				Navigation.PushPopupAsync(new PopUpSendEmail(listEmails));


			}
               
        }
        /*---- Eventos -----*/

    }
}
