/*
 * Binding converter that turns text into a bool for visibility. It returns true only for a string
 * with at least one non-whitespace character; null, non-string values and blank strings give
 * false.
 */
using System;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Converters
{
    [Preserve(AllMembers = true)]
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string val = value as string;

            if(val != null)
            {
                // The result is a boxed bool, so it suits a bool target such as IsVisible.
                return !string.IsNullOrWhiteSpace(val);
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
