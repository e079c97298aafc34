/*
 * Builds a list row for a Dokument. The top line shows Opis in bold beside the DateCreated
 * timestamp, and the BrojStavki count sits right-aligned beneath, all on a white padded
 * background. Two context actions, rename and delete, each bind their CommandParameter to the
 * row's own binding context. Each passes that item to the static PosPage.ContextParam with an
 * action key, and PosPage decides what the action does.
 */
using ZALVERO.Models.Db;
using ZALVERO.Pages;
using ZALVERO.Shared.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.ViewCells
{
    [Preserve(AllMembers = true)]
    public class DokumentCell : ViewCell
    {
        public DokumentCell()
        {
            Label opisLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = ColorZALVERO.Primary
            };
            opisLabel.SetBinding(Label.TextProperty, "Opis");

            Label dateLabel = new Label
            {
                TextColor = Color.FromHex("666")
            };
            // The format renders day, month and year separated by dots, then 24-hour time with
            // seconds; it only takes effect when DateCreated is a value that accepts this date
            // format.
            dateLabel.SetBinding(Label.TextProperty, "DateCreated", stringFormat: "{0:dd.MM.yyyy HH:mm:ss}");

            Label brojStavkiLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = ColorZALVERO.Primary
            };
            // The count is embedded in the label text, so a BrojStavki of 7 shows as "Broj stavki:
            // 7".
            brojStavkiLabel.SetBinding(Label.TextProperty, "BrojStavki", stringFormat: "Broj stavki: {0}");

            StackLayout view = new StackLayout
            {
                BackgroundColor = Color.FromHex("fff"),
                Padding = new Thickness(25, 15),
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Children =
                        {
                            new StackLayout
                            {
                                // Opis and the date sit side by side in this row, and
                                // StartAndExpand lets it take the spare width; brojStavkiLabel
                                // below is pushed right by its own End option.
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Children =
                                {
                                    opisLabel,
                                    dateLabel
                                }
                            },
                            brojStavkiLabel
                        }
                    },
                }
            };

            #region ContextActions

            MenuItem mi_rename = new MenuItem
            {
                Text = "Preimenuj",
                IsDestructive = false,
                IconImageSource = "pencil"
            };
            // Binding to "." makes the parameter the whole bound item rather than one of its
            // properties; the Clicked handler casts it to Dokument, so the cell must be bound to
            // Dokument items.
            mi_rename.SetBinding(MenuItem.CommandParameterProperty, ".");
            ContextActions.Add(mi_rename);
            mi_rename.Clicked += (sender, e) =>
            {
                PosPage.ContextParam((Dokument)((MenuItem)sender).CommandParameter, "rename");
            };

            MenuItem mi_delete = new MenuItem
            {
                Text = "Obriši",
                IsDestructive = true,
                IconImageSource = "delete"
            };
            mi_delete.SetBinding(MenuItem.CommandParameterProperty, ".");
            ContextActions.Add(mi_delete);
            mi_delete.Clicked += (sender, e) =>
            {
                // Same hand-off as rename, only with the "delete" key; IsDestructive above marks
                // this action as destructive.
                PosPage.ContextParam((Dokument)((MenuItem)sender).CommandParameter, "delete");
            };

            #endregion

            // The layout becomes the cell's content only after both context actions are attached.
            View = view;
        }
    }
}
