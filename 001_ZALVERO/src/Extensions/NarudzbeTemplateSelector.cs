/*
 * Picks the list-cell template for an order basket row by comparing the ordered quantity with
 * stock. Items that are not a Kosara, or whose quantity does not parse, get the danger cell. Stock
 * that does not parse, or a quantity above stock, gives the alert cell; all other rows get the
 * basic cell. The templates are built once and reused.
 */
using ZALVERO.Models;

using System;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Extensions
{
    [Preserve(AllMembers = true)]
    public class NarudzbeTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate basicDataTemplate;
        private readonly DataTemplate alertDataTemplate;
        private readonly DataTemplate dangerDataTemplate;

        public NarudzbeTemplateSelector()
        {
            basicDataTemplate = new DataTemplate(typeof(ViewCells.NAR.BasicDataCell));
            alertDataTemplate = new DataTemplate(typeof(ViewCells.NAR.AlertDataCell));
            dangerDataTemplate = new DataTemplate(typeof(ViewCells.NAR.DangerDataCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            Kosara dataModel = item as Kosara;

            if (dataModel == null)
                return dangerDataTemplate;

            decimal zaliha, kolicina, provjera;
            // This first parse only checks that the raw quantity is valid; its value is not used.
            if (!decimal.TryParse(dataModel.Kolicina, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out provjera))
                return dangerDataTemplate;
            // The culture's group separator is stripped before parsing: with "." as the decimal
            // separator commas are removed, otherwise dots are, so "1.250,5" in a comma culture
            // becomes "1250,5".
            if (!decimal.TryParse(App.CurrentCulture.NumberFormat.NumberDecimalSeparator == "." ? dataModel.Zaliha.Replace(",", "") : dataModel.Zaliha.Replace(".", ""), NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out zaliha))
                return alertDataTemplate;
            // If this parse fails, the row falls back to the basic cell rather than the danger
            // cell.
            if (!decimal.TryParse(App.CurrentCulture.NumberFormat.NumberDecimalSeparator == "." ? dataModel.Kolicina.Replace(",", "") : dataModel.Kolicina.Replace(".", ""), NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out kolicina))
                return basicDataTemplate;
            // E.g. a quantity of 12 against stock of 10 shows the alert cell, while equal values
            // show the basic cell.
            if (kolicina > zaliha)
                return alertDataTemplate;
            return basicDataTemplate;
        }
    }
}
