/*
 * Maps priority color names to fixed Xamarin.Forms colors and falls back to black for any name it
 * does not know.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FacilityManager.Utils
{
    public class FMColorMap
    {
        /// <summary>
        /// Lookups ignore case, so "red" and "RED" both hit the "Red" entry.
        /// </summary>
        private static Dictionary<string, Color> NameToColorMap = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            {"Black", Color.Black },
            {"Blue", Color.FromHex("#39a7c7") },
            {"Brown", Color.FromHex("#7a5230") },
            {"Cyan", Color.FromHex("#00b7b7") },
            {"Green", Color.FromHex("#5cb85c") },
            {"Magenta", Color.FromHex("#FF00FF") },
            {"Orange", Color.FromHex("#F0af0e") },
            {"Purple", Color.FromHex("#776bc1") },
            {"Red", Color.FromHex("#c9370a")  },
            {"Yellow", Color.FromHex("#CCCC00") }
        };


        public static Color GetPriorityColor(string priorityColor)
        {
            // The null check guards ContainsKey, which throws on a null key. Null, empty and
            // unknown names all give black.
            if (priorityColor != null && NameToColorMap.ContainsKey(priorityColor))
            {
                return NameToColorMap[priorityColor];
            }
            return Color.Black;
        }
    }
}
