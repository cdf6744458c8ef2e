/*
 * Builds a tabbed page for viewing meal vouchers and a reusable row template for a guest voucher
 * list. The constructor upper-cases the shared user identifier. The template factory makes a
 * four-column grid with its background bound to Color, and fills each column with one bound label
 * through CreateColumn.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ZXing.Mobile;
using ZXing;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using System.Net.Http;
using System.Net.Http.Headers;
using Acr.UserDialogs;

namespace AppMobile
{
    public partial class VoucherMealsViewPage : TabbedPage
    {
        public VoucherMealsViewPage()
        {
            InitializeComponent();
            // Rewrites the shared identifier in place, so every later reader of
            // General.ident_Usuario sees the upper-case form.
            General.ident_Usuario = General.ident_Usuario.ToString().ToUpper();
        }

        // Row layout of the guest voucher list.
        private static readonly DataTemplate GuestCellTemplate = new DataTemplate(CreateGuestCell);

        /// <summary>
        /// DataTemplate calls this factory for each cell it creates, so every row gets its own grid
        /// and labels rather than sharing views.
        /// </summary>
        private static ViewCell CreateGuestCell()
        {
            var grid = new Grid();
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color"));
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Column 0 has zero width. The star columns split the remaining width 10:80:20, so 330
            // units give 30, 240 and 60.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

            // ID_Guest is bound but hidden in the zero-width column.
            grid.Children.Add(CreateColumn(0, LayoutOptions.Start, false, "ID_Guest"));
            grid.Children.Add(CreateColumn(1, LayoutOptions.Start, true, "Counter"));
            grid.Children.Add(CreateColumn(2, LayoutOptions.CenterAndExpand, true, "FullName"));
            grid.Children.Add(CreateColumn(3, LayoutOptions.End, true, "ChildOrStaff"));

            return new ViewCell { View = grid };
        }

        private static StackLayout CreateColumn(int column, LayoutOptions horizontalOptions, bool isVisible, string path)
        {
            var label = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The path resolves against the cell's BindingContext, which is the list item for that
            // row.
            label.SetBinding(Label.TextProperty, new Binding(path));

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = isVisible
            };
            Grid.SetRow(stack, 0);
            Grid.SetColumn(stack, column);
            stack.Children.Add(label);
            return stack;
        }
    }
}
