/*
 * Builds in code the row layout for a list on this tabbed page. It makes a white Grid with one row
 * and five star-sized columns, puts one horizontal StackLayout holding a single bound Label in
 * each column, and wraps the grid in a ViewCell. Each label's text comes from a binding path
 * resolved against the cell's BindingContext. The item shown in a row therefore needs to expose
 * IdReference, ShortDescription, FullName, PaymentTypeText and PriceCommissionCurrency.
 */
namespace AppMobile
{
    using Xamarin.Forms;
    public partial class GuideOptionalsPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Each call builds a fresh set of definitions, labels and grid and shares none of them
        /// with other calls, so every row gets its own view tree. The cell is returned typed as
        /// object.
        /// </summary>
        private object LoadDataTemplate()
        {
            var rowGrandTotal = new RowDefinition();
            var colId = new ColumnDefinition();
            var colRef = new ColumnDefinition();
            var colDescription = new ColumnDefinition();
            var colPaymentType = new ColumnDefinition();
            var colPrice = new ColumnDefinition();

            Label lblRef = new Label();
            Label lblDescription = new Label();
            Label lblFullName = new Label();
            Label lblIdPaymentType = new Label();
            Label lblPrice = new Label();

            var MainGridService = new Grid { BackgroundColor = Color.White };
            
            // The single 1-star row takes all the height the cell gives it, so every column is
            // centred vertically in the same band.
            rowGrandTotal.Height = new GridLength(1, GridUnitType.Star);
            MainGridService.RowDefinitions.Add(rowGrandTotal);
            
            // Star widths are shares of the total 35+80+60+25+50 = 250, not pixels. For example,
            // column 0 gets 35/250 = 14% of the row's width, column 1 gets 32%, column 2 24%,
            // column 3 10% and column 4 20%. The order of these Add calls sets the column indexes
            // used below.
            colId.Width = new GridLength(35, GridUnitType.Star);
            MainGridService.ColumnDefinitions.Add(colId);
            colRef.Width = new GridLength(80, GridUnitType.Star);
            MainGridService.ColumnDefinitions.Add(colRef);
            colDescription.Width = new GridLength(60, GridUnitType.Star);

            MainGridService.ColumnDefinitions.Add(colDescription);
            colPaymentType.Width = new GridLength(25, GridUnitType.Star);

            MainGridService.ColumnDefinitions.Add(colPaymentType);
            colPrice.Width = new GridLength(50, GridUnitType.Star);
            MainGridService.ColumnDefinitions.Add(colPrice);
            

            //Reference
            var stLabelIdRef = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(2, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };


            // The binding has no source, so it reads IdReference from whatever BindingContext the
            // cell receives for its item.
            lblRef.SetBinding(Label.TextProperty, new Binding("IdReference"));

            lblRef.FontSize = 12;
            lblRef.TextColor = Color.Black;
            lblRef.HorizontalTextAlignment = TextAlignment.Center;
            lblRef.VerticalTextAlignment = TextAlignment.Center;
            stLabelIdRef.Children.Add(lblRef);

            // In Children.Add(view, left, top) the column index comes first, so this puts the
            // reference label in column 0, the 35-star column, of row 0.
            MainGridService.Children.Add(stLabelIdRef, 0, 0);

            //ShortDescription
            var stLabelId = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            lblDescription.SetBinding(Label.TextProperty, new Binding("ShortDescription"));

            lblDescription.FontSize = 12;
            lblDescription.TextColor = Color.Black;
            lblDescription.HorizontalTextAlignment = TextAlignment.Center;
            lblDescription.VerticalTextAlignment = TextAlignment.Center;
            stLabelId.Children.Add(lblDescription);

            // Column 1, the 80-star column and the widest, holds the short description.
            MainGridService.Children.Add(stLabelId, 1, 0);

            //Passager or Passagers
            var stLabelName = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            lblFullName.SetBinding(Label.TextProperty, new Binding("FullName"));

            lblFullName.FontSize = 12;
            lblFullName.TextColor = Color.Black;
            lblFullName.HorizontalTextAlignment = TextAlignment.Center;
            lblFullName.VerticalTextAlignment = TextAlignment.Center;
            stLabelName.Children.Add(lblFullName);

            // Column 2 (60 stars) holds the name bound from FullName.
            MainGridService.Children.Add(stLabelName, 2, 0);

            //IdPaymentType
            var stLabelIdPaymentType = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            lblIdPaymentType.SetBinding(Label.TextProperty, new Binding("PaymentTypeText"));

            // This label uses size 10 instead of the 12 used by the others, and it sits in column
            // 3, the narrowest at 10% of the width.
            lblIdPaymentType.FontSize = 10;
            lblIdPaymentType.TextColor = Color.Black;
            lblIdPaymentType.HorizontalTextAlignment = TextAlignment.Center;
            lblIdPaymentType.VerticalTextAlignment = TextAlignment.Center;
            stLabelIdPaymentType.Children.Add(lblIdPaymentType);

            MainGridService.Children.Add(stLabelIdPaymentType, 3, 0);

            //PriceCommissionCurrency
            var stLabelPrice = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            lblPrice.SetBinding(Label.TextProperty, new Binding("PriceCommissionCurrency"));

            lblPrice.FontSize = 12;
            lblPrice.TextColor = Color.Black;
            lblPrice.HorizontalTextAlignment = TextAlignment.Center;
            lblPrice.VerticalTextAlignment = TextAlignment.Center;
            stLabelPrice.Children.Add(lblPrice);

            MainGridService.Children.Add(stLabelPrice, 4, 0);

            // Making the grid the cell's View lets the BindingContext set on the cell flow down to
            // the grid, its stacks and their labels.
            var valuesCell = new ViewCell
            {
                View = MainGridService,
            };
            return valuesCell;

        }
    }
}
