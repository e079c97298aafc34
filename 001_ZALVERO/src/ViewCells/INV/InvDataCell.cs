/*
 * Builds, in code, the list cell for one Inventura entry: a row for Index, SifraKosare and
 * Kolicina, then Naziv and JM, an optional Zaliha row and an optional Napomena. Each value is
 * bound by property name to the cell's BindingContext. A context-menu delete action casts that
 * whole context to Models.Kosara and passes it to InventuraPage.ContextParam.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System;
using ZALVERO.Shared.Constants;

namespace ZALVERO.ViewCells.INV
{
    [Preserve(AllMembers = true)]
    public class InvDataCell : ViewCell
    {
        /// <summary>
        /// Instance field read by every label below. Field initializers run before the constructor
        /// body, so it is already set when the labels use it.
        /// </summary>
        readonly Color TextColor = ColorZALVERO.Primary;

        public InvDataCell()
        {
            // The fixed width of 50 sizes the Auto first column, so the Index column lines up
            // across rows.
            Label indexLabel = new Label
            {
                TextColor = TextColor,
                WidthRequest = 50,
                FontSize = 15
            };
            // Bindings work by name string. A property missing on the bound object leaves the
            // label blank rather than raising an error.
            indexLabel.SetBinding(Label.TextProperty, "Index");

            Label skIdLabel = new Label
            {
                TextColor = TextColor,
                FontSize = 15
            };
            skIdLabel.SetBinding(Label.TextProperty, "SifraKosare");

            Label kolicinaLabel = new Label
            {
                TextColor = TextColor,
                FontSize = 15
            };
            kolicinaLabel.SetBinding(Label.TextProperty, "Kolicina");

            // The Auto outer columns size to their labels, while the Star middle column takes the
            // rest of the width and pushes Kolicina to the right edge.
            Grid orderGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition() {Width = GridLength.Auto }, new ColumnDefinition {Width = GridLength.Star }, new ColumnDefinition() { Width = GridLength.Auto } },
                RowDefinitions = new RowDefinitionCollection() { new RowDefinition { Height = GridLength.Auto } }
            };
            // Add without coordinates places the child at column 0, row 0.
            orderGrid.Children.Add(indexLabel);
            orderGrid.Children.Add(skIdLabel, 1, 0);
            orderGrid.Children.Add(kolicinaLabel, 2, 0);

            Label nazivHeader = new Label
            {
                Text = "Naziv:",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            Label nazivLabel = new Label
            {
                TextColor = TextColor,
                FontSize = 14
            };
            nazivLabel.SetBinding(Label.TextProperty, "Naziv");

            Label jmLabel = new Label
            {
                Text = "JM:",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            Label jmVal = new Label
            {
                TextColor = TextColor,
                FontSize = 14
            };
            jmVal.SetBinding(Label.TextProperty, "JM");

            // With four columns, the Star column for the Naziv value absorbs width pressure, so
            // the JM header and value stay on the right.
            Grid nazivGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition() { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition() { Width = GridLength.Auto }, new ColumnDefinition() { Width = GridLength.Auto} },
                RowDefinitions = new RowDefinitionCollection() { new RowDefinition { Height = GridLength.Auto } }
            };
            nazivGrid.Children.Add(nazivHeader);
            nazivGrid.Children.Add(nazivLabel, 1, 0);
            nazivGrid.Children.Add(jmLabel, 2, 0);
            nazivGrid.Children.Add(jmVal, 3, 0);

            Label zalihaHeader = new Label
            {
                Text = "Zaliha:",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            Label zalihaValueLabel = new Label
            {
                TextColor = TextColor,
                FontSize = 14
            };
            zalihaValueLabel.SetBinding(Label.TextProperty, "Zaliha");

            Grid zalihaGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition() { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = new RowDefinitionCollection() { new RowDefinition { Height = GridLength.Auto } },
                IsVisible = App.InventuraPrikazZalihe
            };
            zalihaGrid.Children.Add(zalihaHeader);
            zalihaGrid.Children.Add(zalihaValueLabel, 1, 0);

            Label napomenaHeader = new Label
            {
                Text = "Napomena: ",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                MinimumWidthRequest = 75
            };
            Label napomenaLabel = new Label
            {
                TextColor = TextColor,
                FontSize = 14
            };
            napomenaLabel.SetBinding(Label.TextProperty, "Napomena");

            StackLayout napomenaLayout = new StackLayout
            {
                Orientation = App.IsiOS ? StackOrientation.Vertical : StackOrientation.Horizontal,
                Children = { napomenaHeader, napomenaLabel }
            };
            // Unlike the Zaliha row, this visibility follows each item's ShowNapomena property, so
            // it can change per item at run time.
            napomenaLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowNapomena");

            StackLayout subLayout = new StackLayout
            {
                Padding = new Thickness(15, 5),
                Orientation = StackOrientation.Vertical,
                Children = { orderGrid, nazivGrid, zalihaGrid, napomenaLayout },
            };

            MenuItem menuDelete = new MenuItem()
            {
                Text = "Obriši",
                IsDestructive = true,
                IconImageSource = ImageSource.FromFile("delete"),
            };

            // The binding path "." makes the parameter the BindingContext itself, that is, the
            // whole row item.
            menuDelete.SetBinding(MenuItem.CommandParameterProperty, ".");
               
            ContextActions.Add(menuDelete);
            // The cast throws InvalidCastException if the item is not a Models.Kosara, and a null
            // context passes null through.
            menuDelete.Clicked += (sender, e) =>
            {
                InventuraPage.ContextParam((Models.Kosara)((MenuItem)sender).CommandParameter);
            };


            View = subLayout;
        }
    }
}
