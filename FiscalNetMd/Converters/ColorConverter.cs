/*
 * Maps a bound value to a color, using the converter parameter to pick the shade: under
 * "connectionp" or "connections", true gives that mode's own color and anything else gives a
 * shared second color. A null value or any other parameter yields an empty string instead of a
 * Color, and ConvertBack ignores its input.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FiscalNetMd.Converters
{
    /// <summary>
    /// Converter from a connection state to a color
    /// </summary>
    public class ColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {


            // Returned when no mode matches or the value is null, so the binding receives a
            // string, not a Color.
            var strTemp = "";
            var mode = parameter as string;

            if (value != null)
            {
              

                if (mode == "connectionp")
                {

                    // Non-bool values, such as a string "True", fall into the else branch.
                    if (value is bool && (bool)value == true)
                    {

                        return Color.FromHex("#0db0ff");
                    }
                    else
                    {
                        return Color.FromHex("#cacacaca");
                    }
                }

                if (mode == "connections")
                {

                    if (value is bool && (bool)value == true)
                    {

                        return Color.FromHex("#7ed4fe");
                    }
                    else
                    {
                        return Color.FromHex("#cacacaca");
                    }
                }

            }
            return strTemp;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new object();
        }
    }
}
