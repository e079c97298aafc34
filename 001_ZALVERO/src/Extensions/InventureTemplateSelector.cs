/*
 * Picks the list-cell template for an inventory basket row. Items that are not a Kosara, or whose
 * quantity does not parse, get the danger cell; rows with a blank, dash or placeholder article
 * name get the alert cell; all others get the basic cell. The three templates are built once in
 * the constructor and reused for every item.
 */
using ZALVERO.Models;

using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Extensions
{
    [Preserve(AllMembers = true)]
    public class InventureTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate basicDataTemplate;
        private readonly DataTemplate alertDataTemplate;
        private readonly DataTemplate dangerDataTemplate;

        public InventureTemplateSelector()
        {
            basicDataTemplate = new DataTemplate(typeof(ViewCells.INV.InvDataCell));
            alertDataTemplate = new DataTemplate(typeof(ViewCells.INV.InvAlertDataCell));
            dangerDataTemplate = new DataTemplate(typeof(ViewCells.INV.InvDangerDataCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            Kosara dataModel = item as Kosara;
            decimal kolicina;

            if (dataModel == null)
                return dangerDataTemplate;
            // Only digits and the current culture's decimal separator are allowed, so a minus
            // sign, a thousands separator or a null quantity makes the row show as danger.
            if (!decimal.TryParse(dataModel.Kolicina, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out kolicina))
                return dangerDataTemplate;
            // The quantity is checked first, so a row with both a bad quantity and a bad name
            // shows as danger, not alert.
            if (dataModel.Naziv == "-" || string.IsNullOrWhiteSpace(dataModel.Naziv) || dataModel.Naziv == "Nepoznati artikl" || dataModel.Naziv == "Provjera isključena")
                return alertDataTemplate;
            return basicDataTemplate;
        }
    }
}
