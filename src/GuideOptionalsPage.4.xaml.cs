/*
 * Builds a three-tab sales screen in code: a filterable list of guide optional sales, a summary
 * grid of payment types by CAD and USD, and a by-product list with its own header. The constructor
 * builds every control, removes the menu for role 2, moves the From date back one month, then
 * calls InitComponents. InitComponents seeds both pickers with an "All" entry, loads their
 * options, and runs the first LoadSalesAsync. Every date change, picker change and Search click
 * calls LoadSalesAsync again, which posts the filters and replaces the list's items. Tapping a
 * sortable header re-sorts the loaded list, and the mail button saves the summary page before
 * redirecting.
 */
using Acr.UserDialogs;
using JWT;
using AppMobile.Entities;
using System;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AppMobile
{
    public partial class GuideOptionalsPage : TabbedPage
    {
        private ToolbarItem hamburguerMenu;
        private ContentPage ListContentPage;
        private Label titleLabel;
        private DatePicker datePickerFrom;
        private DatePicker datePickerTo;
        private Button btnSearch;
        private Button btnMail;
        private Label lblOptional;
        private Picker OptionalPicker;
        private Label lblPaymentType;
        private Picker TypePicker;
        private Grid gridHeader;
        private Label lblHeaderReference;
        private Label lblHeaderOptional;
        private Label lblHeaderGuest;
        private Label lblHeaderType;
        private Label lblHeaderPriceCommissionCurrency;
        private ListView OptionalsListView;
        private ContentPage SummaryContentPage;
        private Grid gridSummary;
        private RowDefinition rowCash;
        private RowDefinition rowVisa;
        private RowDefinition rowMaster;
        private RowDefinition rowAmex;
        private ColumnDefinition colCAD;
        private ColumnDefinition colUSD;
        private Label lblTotal;
        private Label lblCAD;
        private Label lblUSD;
        private Label lblCash;
        private Label lblCashCAD;
        private Label lblCashUSD;
        private Label lblTPVVisa;
        private Label lblTPVVisaCAD;
        private Label lblTPVVisaUSD;
        private Label lblTPVMaster;
        private Label lblTPVMasterCAD;
        private Label lblTPVMasterUSD;
        private Label lblTPVAmex;
        private Label lblTPVAmexCAD;
        private Label lblTPVAmexUSD;
        private Label lblTotal2;
        private Label lblTotalCAD;
        private Label lblTotalUSD;
        private ContentPage SummaryByProductContentPage;
        private Grid gridHeaderBP;
        private Label lblHeaderProductBP;
        private Label lblHeaderTypeBP;
        private Label lblHeaderGuestsBP;
        private Label lblHeaderCADBP;
        private Label lblHeaderUSDBP;
        private ListView OptionalsListViewBP;

        public GuideOptionalsPage()
        {
            InitializeComponent();

            // Role 2 users lose the menu, and LoadSalesAsync also sends their own PersonId as
            // GuideId.
            if (AccountEntity.Current.RoleId == 2)
                ToolbarItems.Remove(hamburguerMenu);

            // The To picker keeps the DatePicker default of today, so the first fetch covers the
            // last month up to today.
            datePickerFrom.Date = DateTime.Now.AddMonths(-1);

            // Runs after InitializeComponent because it fills pickers that only exist once the
            // controls are built.
            InitComponents();
        }

        private void InitializeComponent()
        {
            Title = "Sales";

            hamburguerMenu = new ToolbarItem { Text = "Menu", Icon = "hamburger_menu_white.png" };
            hamburguerMenu.Clicked += BtnHamburgerMenuClicked;
            ToolbarItems.Add(hamburguerMenu);

            // List tab
            ListContentPage = new ContentPage { Title = "List" };
            var listLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            titleLabel = new Label { FontSize = 20, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center };
            listLayout.Children.Add(titleLabel);

            var datesLayout = CreateHorizontalLayout(LayoutOptions.Center);
            datesLayout.Children.Add(CreateFilterLabel("From: ", 14));
            datePickerFrom = new DatePicker
            {
                WidthRequest = 135,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Format = "yyyy MMM dd"
            };
            datePickerFrom.DateSelected += OnDateChangedFrom;
            datesLayout.Children.Add(datePickerFrom);
            datesLayout.Children.Add(CreateFilterLabel("To: ", 14));
            datePickerTo = new DatePicker
            {
                WidthRequest = 135,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Format = "yyyy MMM dd"
            };
            datePickerTo.DateSelected += OnDateChangedTo;
            datesLayout.Children.Add(datePickerTo);
            listLayout.Children.Add(datesLayout);

            var buttonsLayout = CreateHorizontalLayout(LayoutOptions.CenterAndExpand);
            btnSearch = CreateActionButton("Search", LayoutOptions.Center);
            btnSearch.Clicked += OnButtonSearchClicked;
            buttonsLayout.Children.Add(btnSearch);
            btnMail = CreateActionButton("", LayoutOptions.End);
            btnMail.FontSize = 10;
            btnMail.FontAttributes = FontAttributes.Bold;
            btnMail.Clicked += OnButtonMailClicked;
            buttonsLayout.Children.Add(btnMail);
            listLayout.Children.Add(buttonsLayout);

            var filtersLayout = CreateHorizontalLayout(LayoutOptions.Center);
            lblOptional = CreateFilterLabel("Optional: ", 12);
            filtersLayout.Children.Add(lblOptional);
            OptionalPicker = new Picker { WidthRequest = 100, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            OptionalPicker.SelectedIndexChanged += OptionalPicker_SelectedIndexChanged;
            filtersLayout.Children.Add(OptionalPicker);
            lblPaymentType = CreateFilterLabel("Payment Type: ", 12);
            filtersLayout.Children.Add(lblPaymentType);
            TypePicker = new Picker { WidthRequest = 100, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
            TypePicker.SelectedIndexChanged += TypePicker_SelectedIndexChanged;
            filtersLayout.Children.Add(TypePicker);
            listLayout.Children.Add(filtersLayout);

            gridHeader = new Grid { BackgroundColor = Color.Aqua };
            gridHeader.RowDefinitions.Add(CreateRow());
            AddStarColumns(gridHeader, 35, 80, 60, 25, 50);
            lblHeaderReference = CreateHeaderLabel("#Ref", 0, 12, true);
            lblHeaderOptional = CreateHeaderLabel("Optional", 1, 12, true);
            lblHeaderGuest = CreateHeaderLabel("Guest", 2, 12, true);
            lblHeaderType = CreateHeaderLabel("Type", 3, 12, true);
            lblHeaderPriceCommissionCurrency = CreateHeaderLabel("Pr+Com.", 4, 12, false);
            foreach (var label in new[] { lblHeaderReference, lblHeaderOptional, lblHeaderGuest, lblHeaderType, lblHeaderPriceCommissionCurrency })
                gridHeader.Children.Add(label);
            listLayout.Children.Add(gridHeader);

            OptionalsListView = new ListView
            {
                HasUnevenRows = true,
                SeparatorColor = Color.Black,
                ItemTemplate = new DataTemplate(LoadOptionalItemTemplate)
            };
            listLayout.Children.Add(OptionalsListView);

            ListContentPage.Content = listLayout;
            Children.Add(ListContentPage);

            // Summary tab
            SummaryContentPage = new ContentPage { Title = "Summary" };
            var summaryLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            gridSummary = new Grid { BackgroundColor = Color.Transparent };
            rowCash = CreateRow();
            rowVisa = CreateRow();
            rowMaster = CreateRow();
            rowAmex = CreateRow();
            gridSummary.RowDefinitions.Add(CreateRow());
            gridSummary.RowDefinitions.Add(rowCash);
            gridSummary.RowDefinitions.Add(rowVisa);
            gridSummary.RowDefinitions.Add(rowMaster);
            gridSummary.RowDefinitions.Add(rowAmex);
            gridSummary.RowDefinitions.Add(CreateRow());
            colCAD = new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) };
            colUSD = new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) };
            gridSummary.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
            gridSummary.ColumnDefinitions.Add(colCAD);
            gridSummary.ColumnDefinitions.Add(colUSD);

            for (int column = 0; column < 3; column++)
                gridSummary.Children.Add(CreateCellBackground(Color.Aqua, 0, column));
            for (int row = 1; row < 5; row++)
                gridSummary.Children.Add(CreateCellBackground(Color.Aqua, row, 0));
            for (int row = 1; row < 5; row++)
                for (int column = 1; column < 3; column++)
                    gridSummary.Children.Add(CreateCellBackground(Color.LightBlue, row, column));
            for (int column = 0; column < 3; column++)
                gridSummary.Children.Add(CreateCellBackground(Color.LightSkyBlue, 5, column));

            lblTotal = CreateSummaryLabel("TOTAL", 0, 0, true);
            lblCAD = CreateSummaryLabel("CAD", 0, 1, true);
            lblUSD = CreateSummaryLabel("USD", 0, 2, true);
            lblCash = CreateSummaryLabel("CASH", 1, 0, true);
            lblCashCAD = CreateSummaryLabel("0", 1, 1, false);
            lblCashUSD = CreateSummaryLabel("0", 1, 2, false);
            lblTPVVisa = CreateSummaryLabel("TPV(VISA)", 2, 0, true);
            lblTPVVisaCAD = CreateSummaryLabel("0", 2, 1, false);
            lblTPVVisaUSD = CreateSummaryLabel("0", 2, 2, false);
            lblTPVMaster = CreateSummaryLabel("TPV(MASTER)", 3, 0, true);
            lblTPVMasterCAD = CreateSummaryLabel("0", 3, 1, false);
            lblTPVMasterUSD = CreateSummaryLabel("0", 3, 2, false);
            lblTPVAmex = CreateSummaryLabel("TPV(AMEX)", 4, 0, true);
            lblTPVAmexCAD = CreateSummaryLabel("0", 4, 1, false);
            lblTPVAmexUSD = CreateSummaryLabel("0", 4, 2, false);
            lblTotal2 = CreateSummaryLabel("Total", 5, 0, true);
            lblTotalCAD = CreateSummaryLabel("0", 5, 1, true);
            lblTotalUSD = CreateSummaryLabel("0", 5, 2, true);
            foreach (var label in new[]
            {
                lblTotal, lblCAD, lblUSD,
                lblCash, lblCashCAD, lblCashUSD,
                lblTPVVisa, lblTPVVisaCAD, lblTPVVisaUSD,
                lblTPVMaster, lblTPVMasterCAD, lblTPVMasterUSD,
                lblTPVAmex, lblTPVAmexCAD, lblTPVAmexUSD,
                lblTotal2, lblTotalCAD, lblTotalUSD
            })
                gridSummary.Children.Add(label);

            summaryLayout.Children.Add(gridSummary);
            SummaryContentPage.Content = summaryLayout;
            Children.Add(SummaryContentPage);

            // By product tab
            SummaryByProductContentPage = new ContentPage { Title = "By Product" };
            var byProductLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            gridHeaderBP = new Grid { BackgroundColor = Color.Aqua };
            gridHeaderBP.RowDefinitions.Add(CreateRow());
            AddStarColumns(gridHeaderBP, 30, 40, 15, 45, 45);
            lblHeaderProductBP = CreateHeaderLabel("Product", 0, 10, false);
            lblHeaderTypeBP = CreateHeaderLabel("Type", 1, 10, false);
            lblHeaderGuestsBP = CreateHeaderLabel("", 2, 10, false);
            lblHeaderCADBP = CreateHeaderLabel("CAD", 3, 10, false);
            lblHeaderUSDBP = CreateHeaderLabel("USD", 4, 10, false);
            foreach (var label in new[] { lblHeaderProductBP, lblHeaderTypeBP, lblHeaderGuestsBP, lblHeaderCADBP, lblHeaderUSDBP })
                gridHeaderBP.Children.Add(label);
            byProductLayout.Children.Add(gridHeaderBP);

            OptionalsListViewBP = new ListView
            {
                HasUnevenRows = true,
                SeparatorColor = Color.Black,
                ItemTemplate = new DataTemplate(LoadProductItemTemplate)
            };
            byProductLayout.Children.Add(OptionalsListViewBP);

            SummaryByProductContentPage.Content = byProductLayout;
            Children.Add(SummaryByProductContentPage);
        }

        private static StackLayout CreateHorizontalLayout(LayoutOptions horizontalOptions)
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Center
            };
        }

        private static Label CreateFilterLabel(string text, double fontSize)
        {
            return new Label
            {
                Text = text,
                FontSize = fontSize,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
        }

        private static Button CreateActionButton(string text, LayoutOptions horizontalOptions)
        {
            return new Button
            {
                Margin = new Thickness(0),
                IsVisible = true,
                IsEnabled = true,
                BackgroundColor = Color.FromRgb(216, 216, 216),
                Opacity = 1,
                Text = text,
                TextColor = Color.Black,
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Center
            };
        }

        private static RowDefinition CreateRow()
        {
            return new RowDefinition { Height = new GridLength(25) };
        }

        /// <summary>
        /// Star widths are proportional, not fixed: for 35, 80, 60, 25 and 50 the total is 250, so
        /// the first column gets 35/250, or 14% of the width.
        /// </summary>
        private static void AddStarColumns(Grid grid, params double[] widths)
        {
            foreach (var width in widths)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Star) });
        }

        private Label CreateHeaderLabel(string text, int column, double fontSize, bool sortable)
        {
            var label = new Label
            {
                Text = text,
                FontSize = fontSize,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(label, column);

            // Only the four list headers pass true, and HeaderTapped's switch matches just their
            // texts; the by-product headers are never tappable.
            if (sortable)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += HeaderTapped;
                label.GestureRecognizers.Add(tap);
            }

            return label;
        }

        private static Label CreateSummaryLabel(string text, int row, int column, bool bold)
        {
            var label = new Label
            {
                Text = text,
                FontSize = 10,
                FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// The summary grid adds these boxes before its labels, and later Grid children draw on
        /// top, so the text stays visible over the colour.
        /// </summary>
        private static BoxView CreateCellBackground(Color color, int row, int column)
        {
            var box = new BoxView { Color = color };
            Grid.SetRow(box, row);
            Grid.SetColumn(box, column);
            return box;
        }

        private async void InitComponents()
        {
            // The "All" entries use Value "0" and are selected before any load, so
            // LoadSalesAsync's guard passes once the options have loaded.
            var optionalPickerItem = new SelectPickerItem { Text = "All", Value = "0" };
            OptionalPicker.Items.Add(optionalPickerItem);
            OptionalPicker.SelectedItem = optionalPickerItem;

            var typePicklerItem = new SelectPickerItem { Text = "All", Value = "0" };
            TypePicker.Items.Add(typePicklerItem);
            TypePicker.SelectedItem = typePicklerItem;
            
            // The two option loads run one after another, then the first sales fetch, so that
            // fetch sees the filled pickers.
            await CustomServices.LoadOptionalsAsync(OptionalPicker);
            await CustomServices.LoadGuideOptionalTypesAsync(TypePicker);
            
            await LoadSalesAsync();
        }

        private async Task LoadSalesAsync()
        {
            // Returns without a request while either picker's selection is null or not a
            // SelectPickerItem.
            if (!(OptionalPicker.SelectedItem is SelectPickerItem) || !(TypePicker.SelectedItem is SelectPickerItem))
                return;

            var http = new HttpClient();
            var body = new
            {
                DateFrom = datePickerFrom.Date.ToString("yyyy-MM-dd"),
                DateTo = datePickerTo.Date.ToString("yyyy-MM-dd"),
                OptionalId = (OptionalPicker.SelectedItem as SelectPickerItem).Value,
                OptionalType = (TypePicker.SelectedItem as SelectPickerItem).Value,
                GuideId =  AccountEntity.Current.RoleId == 2 ? AccountEntity.Current.PersonId.ToString() : "0"
            };

            var response = await http.PostAsync(Const.URL_LIST_SALE_OPTIONAL_FOR_GUIDE, CustomServices.GetContent(body));
            var respstr = await response.Content.ReadAsStringAsync();
            // A literal "null" body or a failed status gives a null list, which clears the
            // ListView; there is no error message.
            var list = (respstr == "null" || !response.IsSuccessStatusCode) ? null : JsonConvert.DeserializeObject<List<GuideOptionalEntity>>(respstr);
            // The tab title shows the row count, for example "List (12)" for 12 rows, and drops
            // back to "List" when there is no list.
            ListContentPage.Title = list == null ? "List" : string.Format("List ({0})", list.Count);

            OptionalsListView.ItemsSource = list;
        }

        private async void OnDateChangedFrom(object sender, DateChangedEventArgs e)
        {
            await LoadSalesAsync();
        }

        private async void OnDateChangedTo(object sender, DateChangedEventArgs e)
        {
            await LoadSalesAsync();
        }

        private async void OptionalPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            await LoadSalesAsync();
        }

        private async void TypePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            await LoadSalesAsync();
        }

        private async void HeaderTapped(object sender, EventArgs e)
        {
            var label = sender as Label;
            var list = OptionalsListView.ItemsSource as List<GuideOptionalEntity>;

            // Nothing is sorted until a load has produced a list.
            if (list == null) return;

            // The direction alternates from the arrow now on the label: a plain or "▼" label turns
            // to ascending (true, "▲"), and a "▲" label turns to descending (false, "▼").
            bool valueToUpdate = !label.Text.EndsWith("▲");

            // Removes the arrows and spaces to get back the base header text that the cases below
            // match.
            switch (label.Text.Trim('▲', '▼', ' '))
            {
                case "#Ref":
                    // Every branch first resets the other three headers to plain text, so only the
                    // tapped column shows an arrow.
                    lblHeaderOptional.Text = "Optional";
                    lblHeaderType.Text = "Type";
                    lblHeaderPriceCommissionCurrency.Text = "Pr+Com.";

                    // The same flag value is written to every loaded item; the sort below reads
                    // these flags.
                    foreach (var item in list)
                        item.OrderList = valueToUpdate;

                    lblHeaderReference.Text = string.Format(valueToUpdate ? "#Ref ▲" : "#Ref ▼");
                    break;
                case "Optional":
                    lblHeaderReference.Text = "#Ref";
                    lblHeaderType.Text = "Type";
                    lblHeaderPriceCommissionCurrency.Text = "Pr+Com.";

                    foreach (var item in list)
                        item.OptionalList = valueToUpdate;

                    lblHeaderOptional.Text = valueToUpdate ? "Optional ▲" : "Optional ▼";
                    break;
                case "Type":
                    lblHeaderReference.Text = "#Ref";
                    lblHeaderOptional.Text = "Optional";
                    lblHeaderPriceCommissionCurrency.Text = "Pr+Com.";

                    foreach (var item in list)
                        item.TypeList = valueToUpdate;

                    lblHeaderType.Text = valueToUpdate ? "Type ▲" : "Type ▼";
                    break;
                case "Pr+Com.":
                    lblHeaderReference.Text = "#Ref";
                    lblHeaderOptional.Text = "Optional";
                    lblHeaderType.Text = "Type";

                    foreach (var item in list)
                        item.PriceCommissionCurrencyList = valueToUpdate;

                    lblHeaderPriceCommissionCurrency.Text = valueToUpdate ? "Pr+Com. ▲" : "Pr+Com. ▼";
                    break;
            }

            // The old list is cleared before the reordered one is assigned.
            OptionalsListView.ItemsSource = null;
            // LINQ sorting is stable, so each later OrderBy becomes the main key and the earlier
            // keys only break ties. ToList keeps the source a List, so the cast at the top works
            // on the next tap.
            OptionalsListView.ItemsSource = list.OrderByDescending(i => i.OrderList).OrderBy(i => i.OptionalList)
                .OrderBy(i => i.TypeList).OrderBy(i => i.PriceCommissionCurrencyList).ToList();
        }

        void OnButtonMailClicked(object sender, EventArgs args)
        {
            // The summary page is saved before the redirect so the mail screen can reach it
            // through AccountEntity.
            AccountEntity.SaveSummaryPage(SummaryContentPage);
            CustomServices.RedirectByClassPage(CustomServices.ClassPage.Mail);
        }

        async void OnButtonSearchClicked(object sender, EventArgs args)
        {
            // Only the date parts are compared: From 5 March and To 4 March shows the alert, while
            // equal dates fetch a single day.
            if (datePickerFrom.Date.Date > datePickerTo.Date.Date)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Invalid date range.", "Error", "Continue");
                return;
            }

            await LoadSalesAsync();
        }
    }
}
