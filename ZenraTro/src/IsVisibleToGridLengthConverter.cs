/*
 * Turns a bool into a grid row or column size, so a hidden element takes no space.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenraTro
{
    public class IsVisibleToGridLengthConverter : IValueConverter
    {
        public object Convert (object value, Type targetType, object parameter, CultureInfo language)
        {
            try {
                
                GridUnitType gridType = GridUnitType.Star;

                if (parameter != null) {
                    
                    // Parsing ignores case, so "auto" gives Auto; an unknown name falls back to
                    // Star.
                    if (!Enum.TryParse ((string)parameter, true, out gridType))
                        gridType = GridUnitType.Star;
                }

                if (value != null) {
                    
                    // false gives 0 absolute; true gives 1 of the chosen unit, for example 1* for
                    // Star. A null value yields null.
                    return !(bool)value ? new GridLength (0, GridUnitType.Absolute) : new GridLength (1, gridType); 
                }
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
