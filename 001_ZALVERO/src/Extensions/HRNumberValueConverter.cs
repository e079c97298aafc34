/*
 * Binding converter that formats a decimal amount with two decimals and Croatian separators, then
 * appends App.Novac, e.g. 1234.5 becomes "1.234,50" followed by a space and that text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Extensions
{
    [Preserve(AllMembers = true)]
    public class HRNumberValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // The unboxing cast needs a boxed decimal; null or any other type throws here.
            return ((decimal)value).ToString("N2", new CultureInfo("hr-HR")) + " " + App.Novac;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
