/*
 * Binding converter that shows a dash in place of missing text. Null, non-string values and
 * whitespace-only strings all become "-", and any other string passes through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Converters
{
    [Preserve(AllMembers = true)]
    public class StringNullOrWhiteSpaceToDashConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // A non-string value, such as a number, gives null here and so is shown as a dash.
            string val = value as string;

            if(val != null)
            {
                if (string.IsNullOrWhiteSpace(val))
                    return "-";
                return val;
            }
            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
