/*
 * Converts a bound value to a visibility flag: true for a string with at least one character, and
 * false for null, "" or any non-string. ConvertBack returns null, so the binding works one way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenraTro
{
    public class IsEmptyStringToIsVisibleConverter : IValueConverter
    {
        public object Convert (object value, Type targetType, object parameter, CultureInfo language)
        {
            try {
                
                string val;

                if ((val = value as string) != null) {
                    
                    return !string.IsNullOrEmpty (val);
                }

                return false;
            } catch (Exception) {
            }

            return null;
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo language)
        {
            return null;
        }
    }
}
