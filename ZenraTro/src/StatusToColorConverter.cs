/*
 * Maps a status text to a display colour for bindings; ConvertBack returns null, so it works one
 * way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenraTro
{
    public class StatusToColorConverter : IValueConverter
    {
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Matching is case-sensitive: "", "NEW", "PENDING" and "COMPLETED" get fixed colours,
            // while any other text, such as "new" or "#123456", is passed to Color.FromHex as a
            // colour itself.
            switch (value.ToString ()) {
                    
                case "":
                    
                    return Color.FromHex ("#379FB4");
                    
                case "NEW":
                    
                    return Color.FromHex ("#750000");

                case "PENDING":
                    
                    return Color.FromHex ("#D4B700");

                case "COMPLETED":
                    
                    return Color.FromHex ("#585858");
                    
                default:
                    
                    return Color.FromHex (value.ToString ());
            }
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
