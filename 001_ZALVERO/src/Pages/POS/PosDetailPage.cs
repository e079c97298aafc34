/*
 * Edits the line items of one POS document and sends them to a POS through the App.Solnevan
 * connection. The constructor loads the items for the document's Id through IFileHelper into
 * StavkeLista, which the ListView shows. Adding, tapping, scanning and deleting all change that
 * collection and persist each changed item straight away. After each change the code recomputes
 * the total label and passes the updated Dokument to PosPage.ContextParam so the document list
 * stays in step. A static reference to the most recently built instance lets the static
 * ContextParam, and the ScanPage that receives it, work on this page's list. The Pošalji toolbar
 * item runs the send sequence: check, confirm, echo, request, then interpret the reply.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using ZALVERO.Models.Db;
using ZALVERO.Helpers;
using ZALVERO.Extensions;
using ZALVERO.Interfaces;
using ZALVERO.Shared.Constants;
using ZALVERO.Models.SolnevanJson;
using System.Threading.Tasks;

namespace ZALVERO.Pages.POS
{
    public class PosDetailPage : ContentPage
    {
        /// <summary>
        /// Set by each constructor call, so it always points at the most recently built detail
        /// page. Static ContextParam relies on this.
        /// </summary>
        static PosDetailPage CurrentPosDetailPage { get; set; }
        Dokument CurrentDokument { get; set; }
        ListView StavkeListView { get; set; }
        /// <summary>
        /// Each item's Index is its 1-based position in this list. AddStavka and DeleteStavka keep
        /// that numbering in step with the position.
        /// </summary>
        public ObservableCollection<Stavke> StavkeLista { get; set; }
        Label TotalValue { get; set; }

        public PosDetailPage(Dokument doc)
        {
            CurrentPosDetailPage = this;
            Title = doc.Opis;
            CurrentDokument = doc;
            StavkeLista = new ObservableCollection<Stavke>(DependencyService.Get<IFileHelper>().GetStavkeByDocID(doc.Id.GetValueOrDefault()));
            StavkeListView = new ListView
            {
                SeparatorColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("fff"),
                ItemsSource = StavkeLista,
                HasUnevenRows = true,
            };

            InitializePage();
        }

        void InitializePage()
        {
            BackgroundColor = Color.FromHex("fff");
            ToolbarItems.Add(new ToolbarItem("Pošalji", "send", async () =>
            {
                try
                {
                    // IsBusy also works as a guard: while a send is running, another tap on
                    // Pošalji does nothing.
                    if (!IsBusy)
                    {
                        if (StavkeLista.Any() != true)
                        {
                            await DisplayAlert("Upozorenje", "Lista stavki je prazna.", "OK");
                            return;
                        }

                        var prov = DependencyService.Get<IMessage>().IsOnline();
                        if (prov != true)
                        {
                            await DisplayAlert("Upozorenje", "Nema internet veze. Pokušajte ponovno.", "OK");
                            return;
                        }
                        var posSifra = KeyValueHelper.GetValueByKey(TypeOfKey.SifraPOS);
                        var response = await DisplayAlert(
                                            "Slanje na POS",
                                            $"Šifra POS: {posSifra}\nDokument: {Title}\nBroj stavki: {StavkeLista.Count}\nGUID: {CurrentDokument.GUID}\n\n Želite li poslati dokument na POS?",
                                            "Da",
                                            "Ne"
                                            );
                        if (response)
                        {
                            IsBusy = true;
                            // An empty or whitespace echo reply is treated as the communicator
                            // being unreachable. The socket is closed before the alert so the next
                            // attempt starts over.
                            var echoResult = await App.Solnevan.EchoSolnevan();

                            if (string.IsNullOrWhiteSpace(echoResult))
                            {
                                IsBusy = false;

                                App.Solnevan.CloseSocket();
                                await DisplayAlert("Napomena", "4D Komunikator nije dostupan. Provjerite njegov status i pokušajte ponovno.", "OK");
                                return;
                            }

                            var poruka = new PorukaSendPOS(StavkeLista.ToList(), posSifra, CurrentDokument);

                            // The request carries the type PosaljiPOS, the target "POS", the fixed
                            // arguments 200 and 0, and the message built from a snapshot of the
                            // current items.
                            var trazenaPoruka = await App.Solnevan.PosaljiZahtjev(
                                                        TypeOfZahtjev.PosaljiPOS,
                                                        "POS",
                                                        200,
                                                        0,
                                                        poruka
                                                        );

                            if (string.IsNullOrWhiteSpace(trazenaPoruka))
                            {
                                IsBusy = false;
                                App.Solnevan.CloseSocket();
                                await DisplayAlert("Napomena", "4D Komunikator nije dostupan. Provjerite njegov status i pokušajte ponovno.", "OK");
                                return;
                            }

                            var procitanaPoruka = App.Solnevan.ProcitajProuku(trazenaPoruka);

                            // A reply with odgovor.status set counts as success: the document is
                            // marked Sent, PosPage is told to update it, and this page is popped.
                            // A reply with neither status nor error shows nothing and only clears
                            // IsBusy.
                            if (procitanaPoruka["odgovor"]["status"] != null)
                            {
                                CurrentDokument.Status = TypeOfDocStatus.Sent;

                                PosPage.ContextParam(CurrentDokument, "update");

                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Navigation.PopAsync(true);
                                    DependencyService.Get<IMessage>().ShortAlert("Stavke za POS" + posSifra + " uspješno poslane.");
                                });
                            }
                            else if (procitanaPoruka["odgovor"]["error"] != null)
                            {
                                var error = procitanaPoruka["odgovor"]["error"].ToString();
                                // For the "nedostaje pravo" error the alert also shows the
                                // odgovor.requiredRight value, if there is one. Any other error
                                // text gets the generic credentials hint.
                                if (error == "nedostaje pravo")
                                {
                                    await DisplayAlert("Greška", $"Opis: {error} broj  {procitanaPoruka["odgovor"]["requiredRight"]?.ToString()}\n\nProvjerite prava pristupa za upisanog korisnika u 4D Wand-u.", "OK");
                                }
                                else
                                    await DisplayAlert("Greška", $"Opis: {error}\n\nProvjerite upisane podatke (4D Wand Korisnik i Šifra) u postavkama mobilne aplikacije.", "OK");
                            }

                            IsBusy = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every exception in the send sequence ends up here, so IsBusy is reset and
                    // the next send is not blocked.
                    IsBusy = false;
                    await DisplayAlert("Greška: SlanjePosDoc", ex.Message, "OK");
                }
            }, ToolbarItemOrder.Primary, 0));

            StavkeListView.ItemTemplate = new POSTemplateSelector();
            StavkeListView.ItemSelected += (sender, e) =>
            {
                var myItem = (ListView)sender;
                myItem.SelectedItem = null;
            };

            StavkeListView.ItemTapped += StavkeListView_ItemTapped;

            var boxView = new BoxView
            {
                HeightRequest = 2,
                Opacity = .9,
                BackgroundColor = ColorZALVERO.Primary,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = App.IsiOS ? new Thickness(0) : new Thickness(5, 0)
            };
            var label3 = new Label
            {
                Text = "Ukupno:",
                FontSize = 18,
                TextColor = Color.FromHex("333"),
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            // The starting total is the sum of MPIznos, formatted N2 with the app culture and
            // followed by App.Novac: two items of 10.5 and 2 show 12.50, with the culture's
            // separators. The label is not bound to the list, so SetTotalText must run after every
            // change.
            TotalValue = new Label
            {
                Text = StavkeLista.Sum(x => x.MPIznos).ToString("N2", App.CurrentCulture.NumberFormat) + " " + App.Novac,
                FontSize = 18,
                TextColor = Color.FromHex("333"),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var bottomLabels = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5, 10, 10),
                Children = {
                    label3,TotalValue
                },
            };

            var btnMore = ViewHelper.CreateBottomMenuButton("more_horizontal", "Više");
            btnMore.Clicked += MoreButton_Clicked;

            var btnMultiScan = ViewHelper.CreateBottomMenuButton("barcode_scan_24", "Scan");
            btnMultiScan.Clicked += MultiScanBtn_Clicked;

            var btnAdd = ViewHelper.CreateBottomMenuButton("add", "Dodaj");
            btnAdd.Clicked += AddButton_Clicked;

            Grid gridCol = new Grid()
            {
                IsClippedToBounds = true,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                BackgroundColor = ColorZALVERO.Primary,
                MinimumHeightRequest = App.ScreenSize < 800 ? 50 : 70,
                Padding = App.IsiOS && App.ScreenSize > 800 ? new Thickness(2, 2, 2, 20) : new Thickness(2),
                ColumnSpacing = 0,
            };
            gridCol.Children.Add(btnMore, 0, 0);
            gridCol.Children.Add(btnMultiScan, 1, 0);
            gridCol.Children.Add(btnAdd, 2, 0);



            var content = new StackLayout { Padding = new Thickness(0, 5, 0, 0), Spacing = 5 };
            content.Children.Add(ZALVERO.Helpers.ViewHelper.HeaderDokumenta());
            content.Children.Add(StavkeListView);
            content.Children.Add(boxView);
            content.Children.Add(bottomLabels);
            content.Children.Add(gridCol);
            var absContent = new AbsoluteLayout();
            // Both children use proportional bounds of 0,0,1,1, so the busy overlay from ObradaAI
            // covers the whole content area on top of it.
            absContent.Children.Add(content, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            absContent.Children.Add(ViewHelper.ObradaAI("Molimo pričekajte...", this), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Content = absContent;
        }

        /// <summary>
        /// Recomputes the same sum and format as the initial label. Callers invoke it after adding,
        /// editing or deleting an item.
        /// </summary>
        void SetTotalText()
            => TotalValue.Text = StavkeLista.Sum(x => x.MPIznos).ToString("N2", App.CurrentCulture.NumberFormat) + " " + App.Novac;

        void MultiScanBtn_Clicked(object sender, EventArgs e)
        {
            // IsBusy is raised and the short delay yields before the push. ScrollToEndOfList then
            // runs once PushAsync completes, which is when the ScanPage has been pushed, not when
            // it is closed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IsBusy = true;
                await Task.Delay(10);
                await Navigation.PushAsync(new ScanPage(CurrentPosDetailPage), false);
                ScrollToEndOfList();
                IsBusy = false;
            });
        }
        async void StavkeListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = e.Item as Stavke;
                if (item != null)
                {
                    // The position is taken before the edit dialog opens, so the write-back and
                    // the delete use the item's position at tap time.
                    int index = StavkeLista.IndexOf(item);
                    var editItem = await App.Taskmania.InputBoxPOS(Navigation, "Izmjena artikla", item, this);
                    // A null result from InputBoxPOS leaves the item as it was.
                    if (editItem != null)
                    {
                        // Only the exact string "0" deletes the line. Any other quantity text is
                        // applied as an update.
                        if (editItem.Kolicina == "0")
                        {
                            DeleteStavka(item, index);
                        }
                        else
                        {
                            item.UpdateProperties(editItem);
                            DependencyService.Get<IFileHelper>().InsertOrUpdateStavke(item);
                            // Assigning the same object back raises a Replace notification, so the
                            // ListView redraws the row with the new values.
                            StavkeLista[index] = item;
                            SetTotalText();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Greška: StavkeListView_ItemTapped | POSDetail", $"Pokušajte ponovno.\n***\n{ex.Message}\n***\n{ex.InnerException?.ToString()}", "OK");
            }
        }

        async void AddButton_Clicked(object sender, EventArgs e)
        {
            try
            {

                // An empty Stavke is passed to InputBoxPOS as the starting input for a new line.
                var response = await App.Taskmania.InputBoxPOS(Navigation, "Unos novog artikla", new Stavke(), this);
                if (response != null)
                {
                    AddStavka(response.Ident, response.Kolicina, response.Naziv, response.RobaId, response);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Greška: AddButton_Clicked | POSDetail", $"Pokušajte ponovno.\n***{ex.Message} *** {ex.InnerException?.ToString()}", "OK");
            }
        }

        async void MoreButton_Clicked(object sender, EventArgs e)
        {
            // Choosing Prekid, or closing the sheet, falls through to the default case and does
            // nothing.
            var action = await DisplayActionSheet("Više...", "Prekid", null, "Pregled spojenih stavki", "Izbriši dokument");

            switch (action)
            {
                case "Pregled spojenih stavki":
                    await Navigation.PushAsync(new ZALVERO.Views.General.MergeStavkeView(StavkeLista));
                    break;
                case "Izbriši dokument":
                    var response = await DisplayAlert("Brisanje", $"Jeste li sigurni da želite obrisati dokument {Title}?", "DA", "NE");
                    if (response)
                    {
                        // PosPage is told about the delete first, then the stored document is
                        // removed, and finally this page is popped.
                        PosPage.ContextParam(CurrentDokument, "delete");
                        DependencyService.Get<IFileHelper>().DeleteDokument(CurrentDokument);
                        await Navigation.PopAsync();
                    }
                    break;
                default:
                    break;
            }



        }

        /// <summary>
        /// Lets other classes delete a line from the page in CurrentPosDetailPage. The line is
        /// found by its Index value, not by reference, so a different object with the same Index
        /// matches. Any action other than "delete" only shows an error alert.
        /// </summary>
        public static void ContextParam(Stavke stavka, string action)
        {
            if (action == "delete")
            {
                var indexToDelete = CurrentPosDetailPage.StavkeLista.IndexOf(CurrentPosDetailPage.StavkeLista.Where(i => i.Index == stavka.Index).FirstOrDefault());
                CurrentPosDetailPage.DeleteStavka(stavka, indexToDelete);
            }
            else
            {
                CurrentPosDetailPage.DisplayAlert("Neočekivana greška: ContextParam", "Došlo je do neočekivane greške. Pokušajte ponovno.", "OK");
            }
        }

        /// <summary>
        /// Sums the quantities of all lines for one RobaId, leaving out the line whose Id equals
        /// id. With lines of "2" and "1,5" under a comma culture the result is 3.5. Text that does
        /// not parse counts as 0. AllowDecimalPoint rejects signs and group separators.
        /// </summary>
        public decimal GetKolicinaFromStavkeByRobaId(int robaId, int? id = null)
        {
            return StavkeLista.Where(x => (x.RobaId == robaId && x.Id != id)).Sum(x => decimal.TryParse(x.Kolicina, System.Globalization.NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal value) ? value : 0);
        }

        public void AddStavka(string ident, string kolicina, string naziv, int robaid, Stavke _stavka)
        {
            try
            {
                // The parse only checks the quantity. The stored Kolicina keeps the user's text,
                // and a failed parse shows an alert and adds nothing.
                if (decimal.TryParse(kolicina, System.Globalization.NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal value))
                {
                    var item = new Stavke()
                    {
                        Index = StavkeLista.Count + 1,
                        Ident = ident,
                        Naziv = naziv,
                        Kolicina = kolicina,
                        MPCijena = _stavka.MPCijena,
                        Zaliha = _stavka.Zaliha,
                        RobaId = robaid,
                        DocId = CurrentDokument.Id.GetValueOrDefault()
                    };

                    // Order of steps: show the line, refresh the total, persist it, update the
                    // document's line count for PosPage, then scroll so the new line is visible.
                    StavkeLista.Add(item);
                    SetTotalText();
                    DependencyService.Get<IFileHelper>().InsertOrUpdateStavke(item);

                    CurrentDokument.BrojStavki = StavkeLista.Count;
                    PosPage.ContextParam(CurrentDokument, "update");
                    ScrollToEndOfList();
                }
                else
                {
                    DisplayAlert("Greška:", $"Nije moguće unijeti traženu količinu.\nKoličina: {kolicina}\nPokušajte ponovno.", "OK");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Greška: AddStavka | POSDetail",
                    $"Pokušajte ponovno.\n***{ex.Message} *** {ex.InnerException?.ToString()}",
                    "OK");
            }

        }

        void DeleteStavka(Stavke item, int index)
        {
            // The deleted line is removed from storage before the list, and the lines after it are
            // renumbered from the removed position.
            DependencyService.Get<IFileHelper>().DeleteStavke(item);
            StavkeLista.RemoveAt(index);

            SetTotalText();

            CurrentDokument.BrojStavki = StavkeLista.Count;
            PosPage.ContextParam(CurrentDokument, "update");

            // With lines numbered 1 to 5, deleting position 1 (Index 2) renumbers the three lines
            // after it to 2, 3 and 4. Each is written back to the collection to refresh its row,
            // and persisted.
            for (int i = index; i < StavkeLista.Count; i++)
            {
                StavkeLista[i].Index = i + 1;
                StavkeLista[i] = StavkeLista[i];
                DependencyService.Get<IFileHelper>().InsertOrUpdateStavke(StavkeLista[i]);
            }
        }

        void ScrollToEndOfList()
        {
            try
            {
                var lastItem = StavkeLista.LastOrDefault();
                // An empty list gives null, and then no scroll is attempted.
                if (lastItem != null)
                {
                    StavkeListView.ScrollTo(lastItem, ScrollToPosition.End, true);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Greška: ScrollToEndOfList", $"Došlo je do greške. Pokušajte ponovno.\n\nOpis: {ex.Message}", "OK");
            }

        }
    }
}
