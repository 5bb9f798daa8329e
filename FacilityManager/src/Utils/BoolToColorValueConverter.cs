using System;
using System.Globalization;

using Xamarin.Forms;

namespace FacilityManager.Utils
{
	/// <summary>
	/// Converts bool to a color.
	/// </summary>
	public class BoolToColorValueConverter : IValueConverter
	{
		public Color TrueColor { get; set; }
		public Color FalseColor { get; set; }

		/// <summary>
		/// Initializes a new BoolToColorValueConverter
		/// </summary>
		/// <param name="trueColor">True color.</param>
		/// <param name="falseColor">False color.</param>
		public BoolToColorValueConverter(Color trueColor, Color falseColor)
		{
			TrueColor = trueColor;
			FalseColor = falseColor;
		}

		/// <summary>
		/// The bound value must be a bool; a null or other type throws on the cast.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (bool)value ? TrueColor : FalseColor;
		}

		/// <summary>
		/// Any color other than TrueColor converts back to false, not only FalseColor.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ((Color)(value)).Equals(TrueColor);
		}
	}
}
