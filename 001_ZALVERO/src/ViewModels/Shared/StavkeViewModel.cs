/*
 * Merges Kosara, StavkaPovrata or Stavke items into one list of StavkaDokumenta for display, with
 * one constructor for each input type. All three merges have the same shape. Items with a non-zero
 * article id are grouped by that id, and items with id 0 are grouped by their code. The id groups
 * come first. Each merged line sums its quantities, joins the non-blank notes with newlines,
 * counts its source items in BrojStavki and gets a 1-based RedniBroj by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Models.Povrati;
using ZALVERO.Models.Shared;
using ZALVERO.Views.Povrati;

namespace ZALVERO.ViewModels.Shared
{
    public class StavkeViewModel : BaseViewModel
    {
        /// <summary>
        /// Assigned once in each constructor from the merged sequence.
        /// </summary>
        public ObservableCollection<StavkaDokumenta> Stavke { get; set; }

		public StavkeViewModel(IEnumerable<Kosara> stavke)
        {
            Stavke = new ObservableCollection<StavkaDokumenta>(MergeStavkeKosara(stavke));
        }

        private IEnumerable<StavkaDokumenta> MergeStavkeKosara(IEnumerable<Kosara> input)
        {
            var rezultat = new List<StavkaDokumenta>();

            //With RobaID
            var g1 = input.Where(stavka => stavka.RobaID != 0).OrderBy(stavka => stavka.Index).GroupBy(stavka => stavka.RobaID)
                .Select(gStavka => new StavkaDokumenta
                {
                    Ident = gStavka.FirstOrDefault().SifraKosare,
                    Naziv = gStavka.Max(s => s.Naziv),
                    Kolicina = gStavka.Sum(s => Decimal.Parse(s.Kolicina)),
                    Napomena = String.Join("\n", gStavka.Where(x => !string.IsNullOrWhiteSpace(x.Napomena)).Select(i => i.Napomena)),
                    RobaId = gStavka.Key,
                    BrojStavki = gStavka.Count()
                });

            // Sorting before GroupBy puts the groups in order of their first item and makes
            // FirstOrDefault the lowest-Index item, which supplies Ident. Naziv is instead the
            // greatest name by default string comparison.
            rezultat.AddRange(g1);

            //Without RobaID
            var g2 = input.Where(stavka => stavka.RobaID == 0).OrderBy(stavka => stavka.Index).GroupBy(stavka => stavka.SifraKosare)
                .Select(gStavka => new StavkaDokumenta
                {
                    Ident = gStavka.FirstOrDefault().SifraKosare,
                    Naziv = gStavka.Max(s => s.Naziv),
                    Kolicina = gStavka.Sum(s => Decimal.Parse(s.Kolicina)),
                    Napomena = String.Join("\n", gStavka.Where(x => !string.IsNullOrWhiteSpace(x.Napomena)).Select(i => i.Napomena)),
                    RobaId = 0,
                    BrojStavki = gStavka.Count()
                });

            // Code-only groups are added after all id groups, so they always follow them in the
            // numbering.
            rezultat.AddRange(g2);

            // Numbering runs inside Select only when the sequence is read. The constructor reads
            // it once into the collection, so each line keeps its 1-based position.
            return rezultat.Select((x, i) => { x.RedniBroj = i + 1; return x; });
        }

        /// <summary>
        /// Return items already hold Kolicina as a decimal, so nothing is parsed here. Order
        /// follows the items' RedniBroj, and code-only groups are keyed by Ident.
        /// </summary>
        public StavkeViewModel(IEnumerable<StavkaPovrata> stavke)
        {
            Stavke = new ObservableCollection<StavkaDokumenta>(MergeStavkePovrata(stavke));
        }

        private IEnumerable<StavkaDokumenta> MergeStavkePovrata(IEnumerable<StavkaPovrata> input)
        {
            var rezultat = new List<StavkaDokumenta>();

            //With RobaID
            var g1 = input.Where(stavka => stavka.RobaId != 0).OrderBy(stavka => stavka.RedniBroj).GroupBy(stavka => stavka.RobaId)
                .Select(gStavka => new StavkaDokumenta
                {
                    Ident = gStavka.FirstOrDefault().Ident,
                    Naziv = gStavka.Max(s => s.Naziv),
                    Kolicina = gStavka.Sum(s => s.Kolicina),
                    Napomena = String.Join("\n", gStavka.Where(x => !string.IsNullOrWhiteSpace(x.Napomena)).Select(i => i.Napomena)),
                    RobaId = gStavka.Key,
                    BrojStavki = gStavka.Count()
                });

            rezultat.AddRange(g1);

            //Without RobaID
            var g2 = input.Where(stavka => stavka.RobaId == 0).OrderBy(stavka => stavka.RedniBroj).GroupBy(stavka => stavka.Ident)
                .Select(gStavka => new StavkaDokumenta
                {
                    Ident = gStavka.FirstOrDefault().Ident,
                    Naziv = gStavka.Max(s => s.Naziv),
                    Kolicina = gStavka.Sum(s => s.Kolicina),
                    Napomena = String.Join("\n", gStavka.Where(x => !string.IsNullOrWhiteSpace(x.Napomena)).Select(i => i.Napomena)),
                    RobaId = 0,
                    BrojStavki = gStavka.Count()
                });

            rezultat.AddRange(g2);

            // The merged lines get fresh numbers from 1; the source items' RedniBroj only sets the
            // order.
            return rezultat.Select((x, i) => { x.RedniBroj = i + 1; return x; });
        }

        /// <summary>
        /// Quantities here are strings read with Decimal.Parse as in the Kosara merge; items are
        /// ordered by Index and grouped by RobaId or Ident.
        /// </summary>
        public StavkeViewModel(IEnumerable<Stavke> stavke)
        {
            Stavke = new ObservableCollection<StavkaDokumenta>(MergeStavkePOS(stavke));
        }

        private IEnumerable<StavkaDokumenta> MergeStavkePOS(IEnumerable<Stavke> input)
        {
            var rezultat = new List<StavkaDokumenta>();

            //With RobaID
            var g1 = input.Where(stavka => stavka.RobaId != 0).OrderBy(stavka => stavka.Index).GroupBy(stavka => stavka.RobaId)
                .Select(gStavka => new StavkaDokumenta
                {
                    Ident = gStavka.FirstOrDefault().Ident,
                    Naziv = gStavka.Max(s => s.Naziv),
                    Kolicina = gStavka.Sum(s => Decimal.Parse(s.Kolicina)),
                    Napomena = String.Join("\n", gStavka.Where(x => !string.IsNullOrWhiteSpace(x.Napomena)).Select(i => i.Napomena)),
                    RobaId = gStavka.Key,
                    BrojStavki = gStavka.Count()
                });

            rezultat.AddRange(g1);

            //Without RobaID
            var g2 = input.Where(stavka => stavka.RobaId == 0).OrderBy(stavka => stavka.Index).GroupBy(stavka => stavka.Ident)
                .Select(gStavka => new StavkaDokumenta
                {
                    Ident = gStavka.FirstOrDefault().Ident,
                    Naziv = gStavka.Max(s => s.Naziv),
                    Kolicina = gStavka.Sum(s => Decimal.Parse(s.Kolicina)),
                    Napomena = String.Join("\n", gStavka.Where(x => !string.IsNullOrWhiteSpace(x.Napomena)).Select(i => i.Napomena)),
                    RobaId = 0,
                    BrojStavki = gStavka.Count()
                });

            rezultat.AddRange(g2);

            // An empty input yields an empty list, since both groupings produce nothing.
            return rezultat.Select((x, i) => { x.RedniBroj = i + 1; return x; });
        }
    }
}
