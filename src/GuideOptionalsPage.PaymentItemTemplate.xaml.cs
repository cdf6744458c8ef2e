/*
 * Builds the row templates for the page's two list views. The By Product list gets a five-column
 * grid of small black labels, each bound to one property of the row's item; a template that is
 * already set is left alone.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using AppMobile.Models;

namespace AppMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuideOptionalsPage : TabbedPage
    {
        /// <summary>
        /// Puts the item templates on the two lists: one row per sale on the List tab and one row
        /// per product on the By Product tab. Runs on every appearance, so it sets them only once.
        /// </summary>
        private void pt()
        {
            // The null checks let pt run any number of times without replacing a template that is
            // already set.
            if (OptionalsListView.ItemTemplate == null)
                OptionalsListView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            if (OptionalsListViewBP.ItemTemplate == null)
                OptionalsListViewBP.ItemTemplate = new DataTemplate(new PagoItemTemplate().LoadDataTemplate);
        }

        private sealed class PagoItemTemplate
        {
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid { BackgroundColor = Color.White };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Star widths 30, 40, 15, 45 and 45 add up to 175, so column 0 gets 30/175, about
                // 17% of the row, and column 2 gets about 9%.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });

                // Only the first column is left-aligned, with 2 units of left padding; the other
                // four are centred.
                grid.Children.Add(CreateColumn("ProductName", 0, new Thickness(2, 0, 0, 0), LayoutOptions.Start));
                grid.Children.Add(CreateColumn("Type", 1, new Thickness(0, 0, 0, 0), LayoutOptions.Center));
                grid.Children.Add(CreateColumn("GuestsText", 2, new Thickness(0, 0, 0, 0), LayoutOptions.Center));
                grid.Children.Add(CreateColumn("TotalTextCAD", 3, new Thickness(0, 0, 0, 0), LayoutOptions.Center));
                grid.Children.Add(CreateColumn("TotalTextUSD", 4, new Thickness(0, 0, 0, 0), LayoutOptions.Center));

                return new ViewCell { View = grid };
            }

            /// <summary>
            /// Wraps one bound label in a horizontal stack and pins the stack to row 0 and the
            /// given column; the caller must add the stack to the grid.
            /// </summary>
            private static StackLayout CreateColumn(string path, int column, Thickness padding, LayoutOptions horizontal)
            {
                Label label = new Label
                {
                    FontSize = 10,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The path resolves against the row's BindingContext, which the list view sets to
                // that row's item.
                label.SetBinding(Label.TextProperty, path);

                StackLayout stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = padding,
                    HorizontalOptions = horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(stack, 0);
                Grid.SetColumn(stack, column);
                stack.Children.Add(label);
                return stack;
            }
        }
    }
}
