/*
 * Maps any bound value to "Unavailable" when its string form contains that word, and to
 * "Available" otherwise; converting back from the target always throws.
 */
using SymeRia.Helpers;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace SymeRia.Pages
{
    public class TextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The match is case-sensitive, so a value containing "unavailable" yields "Available".
            if (SafeConvert.SafeString(value).Contains("Unavailable"))
                return "Unavailable";
            else
                return "Available";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Only one way bindings are supported with this converter");
        }
    }
}
