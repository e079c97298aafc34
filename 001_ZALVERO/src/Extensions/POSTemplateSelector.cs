/*
 * Picks the list-cell template for a POS line. Items that are not a Stavke, or whose quantity does
 * not parse with the current culture's decimal separator, get the danger cell. A line whose RobaId
 * is 0 gets the alert cell, and all others get the basic cell.
 */
using ZALVERO.Models.Db;

using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Extensions
{
    [Preserve(AllMembers = true)]
    public class POSTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate basicDataTemplate;
        private readonly DataTemplate alertDataTemplate;
        private readonly DataTemplate dangerDataTemplate;

        public POSTemplateSelector()
        {
            basicDataTemplate = new DataTemplate(typeof(ViewCells.POS.POSDataCell));
            alertDataTemplate = new DataTemplate(typeof(ViewCells.POS.POSAlertCell));
            dangerDataTemplate = new DataTemplate(typeof(ViewCells.POS.POSDangerCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            Stavke dataModel = item as Stavke;

            if (dataModel == null)
                return dangerDataTemplate;

            decimal kolicina;
            // A minus sign, a thousands separator or a null quantity fails this parse.
            if (!decimal.TryParse(dataModel.Kolicina, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out kolicina))
                return dangerDataTemplate;
            // Checked only after the quantity, so a line with a bad quantity and RobaId 0 shows as
            // danger, not alert.
            if (dataModel.RobaId == 0)
                return alertDataTemplate;
            return basicDataTemplate;
        }
    }
}
