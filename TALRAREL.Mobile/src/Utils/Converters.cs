/*
 * Value converters for Xamarin.Forms bindings. One flips a boolean in both directions and passes
 * any non-bool value through unchanged. One reports whether a string has visible text. One wraps a
 * byte array as an image source and supports only the forward direction.
 */
using System;
using System.IO;
using System.Globalization;
using Xamarin.Forms;
namespace TALRAREL.Mobile.Utils
{
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;
            return value;
        }
    }
    public class EmptyStringBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast turns any non-string value into null, so a bound number or object
            // converts to false.
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value as string);
        }
    }



    public class ArrayToImageConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var bmp = value as byte[];
            if (bmp == null)
                return null;

            // The factory makes a new MemoryStream over the same array on each call, so the image
            // source can read the bytes again after an earlier stream was closed.
            return ImageSource.FromStream(()=> new MemoryStream(bmp));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
