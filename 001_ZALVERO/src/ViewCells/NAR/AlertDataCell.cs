/*
 * Builds a list row for a Models.Kosara item, with every label drawn in the single
 * ColorZALVERO.Alert color. The top line holds Index, SifraKosare and Kolicina, followed by Naziv
 * with JM, then Zaliha, then an optional Napomena, all in one vertical wrapper. Values come from
 * string binding paths on the row's BindingContext, so the cell keeps no state beyond its color.
 * The "Obriši" context action passes the bound item to NarudzbaPage.ContextParam.
 */
using System;
using Xamarin.Forms;
using ZALVERO.Shared.Constants;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;

namespace ZALVERO.ViewCells.NAR
{
    /// <summary>
    /// Preserve(AllMembers = true) keeps the linker from stripping this type's members in linked
    /// builds.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AlertDataCell : ViewCell
    {

        /// <summary>
        /// Every label below uses this one value, so changing it recolors the whole row.
        /// </summary>
        readonly Color TextColor = ColorZALVERO.Alert;

        public AlertDataCell()
        {
            // WidthRequest 50 sizes the Auto Index column, so SifraKosare starts at the same
            // offset in each row as long as the Index text fits.
            Label countLabel = new Label()
            {
                TextColor = TextColor,
                WidthRequest = 50,
                FontSize = 15
            };

            // Binding paths are plain strings resolved only at runtime; a misspelled or absent
            // property leaves the label empty instead of failing the build.
            countLabel.SetBinding(Label.TextProperty, "Index");


            Label docLabel = new Label()
            {
                TextColor = TextColor,
                FontSize = 15
            };

            docLabel.SetBinding(Label.TextProperty, "SifraKosare");



            Label qtyLabel = new Label()
            {
                TextColor = TextColor,
                FontSize = 15
            };

            qtyLabel.SetBinding(Label.TextProperty, "Kolicina");


            // With Auto, Star, Auto columns, the outer labels size to their content and
            // SifraKosare takes the leftover width, which pushes Kolicina against the right edge.
            Grid EntryGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Adding without coordinates places the label at column 0, row 0.
            EntryGrid.Children.Add(countLabel);
            EntryGrid.Children.Add(docLabel, 1, 0);
            EntryGrid.Children.Add(qtyLabel, 2, 0);

            Label nameLabel2 = new Label()
            {
                Text = "Naziv: " ,
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 50,
                
            };

            Label nameLabel = new Label()
            {
                TextColor = TextColor,
                FontSize = 14,
            };

            nameLabel.SetBinding(Label.TextProperty, "Naziv");

            Label dimLabel2 = new Label()
            {
                Text = "JM:",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            Label dimLabel = new Label()
            {
                TextColor = TextColor,
                FontSize = 14,
            };

            dimLabel.SetBinding(Label.TextProperty, "JM");

            // Only the Naziv value sits in a Star column, so long names take up the slack while
            // the JM caption and value stay packed at the right.
            Grid descriptionGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            descriptionGrid.Children.Add(nameLabel2);
            descriptionGrid.Children.Add(nameLabel, 1, 0);
            descriptionGrid.Children.Add(dimLabel2, 2, 0);
            descriptionGrid.Children.Add(dimLabel, 3, 0);

            Label zaliha2 = new Label()
            {
                Text = "Zaliha: ",
                TextColor = TextColor,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };

            Label zaliha = new Label()
            {
                TextColor = TextColor,
                FontSize = 14
            };

            zaliha.SetBinding(Label.TextProperty, "Zaliha");
            Grid zalihaGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            zalihaGrid.Children.Add(zaliha2);
            zalihaGrid.Children.Add(zaliha, 1, 0);

            // Ako je desktop layout potrbno je za iOS-a da se okrene
            StackLayout napomenaStack = new StackLayout
            {
                Orientation = (App.IsiOS) 
                    ? StackOrientation.Vertical : StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        // MinimumWidthRequest 75 lets a horizontal stack shrink this caption no
                        // further than that width.
                        Text = "Napomena: ",
                        TextColor = TextColor,
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        MinimumWidthRequest = 75

                    },
                    new Label()
                    {
                        TextColor = TextColor,
                        FontSize = 14
                    }

                }
            };
            // IsVisible is bound on the whole stack, so the caption and value hide together when
            // ShowNapomena is false; Label.IsVisibleProperty is the VisualElement property, so it
            // applies to a StackLayout too.
            napomenaStack.SetBinding(Label.IsVisibleProperty, "ShowNapomena");
            // The value label is reached by index, so it must stay the second child; reordering
            // the children would bind Napomena onto the caption.
            napomenaStack.Children[1].SetBinding(Label.TextProperty, "Napomena");

            
            // Ovde pakuj sve u jedan prikaz
            StackLayout cellWrapper = new StackLayout
            {
                Padding = new Thickness(15, 10),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    EntryGrid,
                    descriptionGrid,
                    zalihaGrid,
                    napomenaStack
                }
            };


            

            MenuItem delete = new MenuItem() { Text = "Obriši", IsDestructive = true, IconImageSource = "delete" };
            // Binding to "." makes CommandParameter the row's whole item rather than one of its
            // properties.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);
            delete.Clicked += (sender, e) => {

                // The cast requires the list items to be Models.Kosara; any other type throws
                // InvalidCastException here, while a null item is passed on as null.
                NarudzbaPage.ContextParam((Models.Kosara)((MenuItem)sender).CommandParameter);

            };

            View = cellWrapper;

        }


    }
}
