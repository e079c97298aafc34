/*
 * Builds a warning row for a Stavke item. A ColorZALVERO.Alert block shows Index, Ident and
 * Kolicina on one line, with fixed warning text beneath. Its "Obriši" context action sends the
 * bound item and "delete" to PosDetailPage.ContextParam, the same call POSDataCell makes.
 */
using System;
using Xamarin.Forms;
using ZALVERO.Pages.POS;
using ZALVERO.Models.Db;
using ZALVERO.Shared.Constants;

using PosDetailPage = ZALVERO.Pages.POS.PosDetailPage;

namespace ZALVERO.ViewCells.POS
{
    public class POSDangerCell : ViewCell
    {
        public POSDangerCell()
        {
            // White text, chosen to read on the ColorZALVERO.Alert background set on the outer
            // row.
            Color colorReadOnlyText = Color.FromHex("fff");


            // FillAndExpand makes Ident absorb the horizontal stack's spare width, which pushes
            // the Kolicina label to the right edge.
            Label countLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = colorReadOnlyText,
                Margin = new Thickness(5, 0 , 0 , 0),
                WidthRequest = 150
            };

            countLabel.SetBinding(Label.TextProperty, "Ident");

            // Right-aligned text in a fixed 80-wide label keeps quantities of different lengths
            // flush on their last digit.
            Label priceLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = colorReadOnlyText,
                WidthRequest = 80,
                HorizontalTextAlignment= TextAlignment.End
            };
            
            priceLabel.SetBinding(Label.TextProperty, "Kolicina");


            Label docLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = colorReadOnlyText,
                WidthRequest = 25
            };

            docLabel.SetBinding(Label.TextProperty, "Index");

            // This text is fixed, not bound, so every row shown with this cell carries the same
            // message.
            Label backgroundLabel = new Label()
            {
                Text = "Upozorenje: Neispravna stavka!\nIspravite unos stavke ili ju obrišite.",
                TextColor = colorReadOnlyText,
                FontSize=16,
                HorizontalOptions = LayoutOptions.Start

            };

            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    
                        docLabel,
                        countLabel,
                        priceLabel,
                        
                    }
            };

            
            StackLayout row = new StackLayout
            {
                Padding = new Thickness(15, 5),
                Orientation = StackOrientation.Vertical,
                BackgroundColor = ColorZALVERO.Alert,
                Children =
                {
                    layout,

                    backgroundLabel
                }
            };

            View = row;


            MenuItem delete = new MenuItem() { Text = "Obriši", IsDestructive = true, IconImageSource = "delete" };
            // Binding to "." passes the whole item; the cast below requires a Stavke and throws
            // InvalidCastException for any other type.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);
            delete.Clicked += (sender, e) => {

                PosDetailPage.ContextParam((Stavke)((MenuItem)sender).CommandParameter, "delete");

            };
        }
    }
}
