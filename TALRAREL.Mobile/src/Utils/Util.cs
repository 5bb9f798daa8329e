/*
 * Static helpers shared across the app. They cover regex checks for input, parsing of theme
 * strings into thickness, color and font values, and builders for small input-row and
 * section-title views. Platform actions are routed through DependencyService or Launcher, and
 * there are reflection and JSON/XML serialization wrappers. The theme-driven helpers read
 * Theme.talrarelStyle, and GetColor relies on GetHEXFromMSS and GetTransparencyHEX to turn names
 * and percentages into hex. ImportProfiles deserializes an ImportSettings payload and matches each
 * profile against stored ones through talrarelConnectionProfileDAL. It saves each profile and may
 * then replace the main page with a new login page.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Essentials;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using ConnectionProfile = TALRAREL.Mobile.Models.ConnectionProfile;

namespace TALRAREL.Mobile.Utils
{
    public static class Util
    {
        /// <summary>
        /// Each pattern here is matched case-insensitively with a 250 ms timeout, so a pathological
        /// input throws RegexMatchTimeoutException instead of running on. This one accepts a quoted
        /// or dotted local part, and either a bracketed IPv4 literal or a dotted domain after the
        /// @.
        /// </summary>
        private const string sEmailRegex = @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        /// <summary>
        /// The http or https scheme is optional, but a host must be followed by at least one slash
        /// and a final segment of two or more characters, so a bare host name does not match.
        /// </summary>
        private const string sURLRegex = @"^((http[s]?):\/)?\/?([^:\/\s]+)((\/\w+)*\/)([\w\-\.]+[^#?\s]+)(.*)?(#[\w\-]+)?$";

        /// <summary>
        /// Every part is optional, so an empty string matches; any letter makes the match fail.
        /// </summary>
        private const string sPhoneRegex = @"^(\(?\+?[0-9]*\)?)?[0-9_\- \(\)]*$";
        public static bool IsEmailValid(string email)
        {
            // A null argument makes Regex.IsMatch throw ArgumentNullException, and SendEmail
            // passes its input straight here.
            return Regex.IsMatch(email, sEmailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
        }
        public static bool IsURLValid(string url)
        {
            return Regex.IsMatch(url, sURLRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
        }
        public static bool IsPhoneValid(string phoneNo)
        {
            return Regex.IsMatch(phoneNo, sPhoneRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
        }

        /// <summary>
        /// This method verifies whether given number is a valid number considering
        /// decimal places to the value entered.
        /// </summary>
        /// <param name="number">number to be validated</param>
        /// <param name="decimalPlaces">number of decimal places</param>
        /// <returns></returns>
        public static bool IsDecimalNumberValid(string number, string decimalPlaces)
        {
            // decimalPlaces is spliced into the quantifier. With "2", the pattern takes one to ten
            // integer digits, an optional separator followed by one or two digits, and an optional
            // trailing percent sign: "-12,5%" matches, while "1.234" fails because three decimals
            // exceed the limit.
            string _Regex = "^-?[0-9]\\d{0,9}([\\.|\\,]\\d{1," + decimalPlaces + "})?%?$";
            return Regex.IsMatch(number, _Regex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
        }

        /// <summary>
        /// Clones the given source, resulting in an effectively deep copy as long as the type being
        /// cloned is serializable
        /// </summary>
        /// <typeparam name="T">Type of the object being cloned</typeparam>
        /// <param name="source">Source object being cloned</param>
        /// <returns>Returns a deep copy of the provided source object</returns>
        public static T Clone<T>(this T source)
        {
            // The copy is a JSON round trip through NewtonsoftUtil, so only the state that
            // Json.NET writes and can read back is carried over; anything it skips comes back at
            // its default.
            if (source == null)
                return default(T);

            string serializedObject = NewtonsoftUtil<T>.SerializeObject(source);
            return NewtonsoftUtil<T>.DeserializeObject(serializedObject);
        }

        /// <summary>
        /// Returns a number whithin the speciified range
        /// </summary>
        /// <param name="self"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static double Clamp(this double self, double min, double max)
        {
            // Max first lifts self to min, then Min caps the result at max. For example,
            // 5.Clamp(0, 3) gives 3 and -1 gives 0. If min is greater than max, max wins:
            // 4.Clamp(5, 3) gives 3.
            return System.Math.Min(max, System.Math.Max(self, min));
        }

        /// <summary>
        /// Gets the long value
        /// </summary>
        /// <param name="value"></param>
        public static long GetLong(string value = "")
        {
            // TryParse leaves i at 0 on failure, so null, empty, non-numeric text such as "12a"
            // and out-of-range numbers all return 0 instead of throwing.
            Int64 i;
            Int64.TryParse(value, out i);
            return i;
        }

        /// <summary>
        /// Gets the string value
        /// </summary>
        /// <param name="value"></param>
        public static string GetString(string value)
        {
            // Null or whitespace-only input becomes an empty string, so the result is never null
            // and always trimmed.
            if (string.IsNullOrWhiteSpace(value))
            {
                value = "";
            }
            return value.Trim();
        }

        /// <summary>
        /// Gets the framework message stored under the key in FXResources.
        /// </summary>
        public static string GetMessage(string key)
        {
            // The lookup uses the resource class's Culture, and ResourceManager returns null for a
            // key it does not have.
            return Resources.FXResources.ResourceManager.GetString(key, Resources.FXResources.Culture);
        }

        /// <summary>
        /// Gets the enum value.
        /// </summary>
        /// <returns>The enum.</returns>
        /// <param name="value">Value.</param>
        public static T GetEnum<T>(string value)
        {
            // The parse ignores case, so "circle" matches a member named Circle. A null, empty or
            // unknown name makes Enum.Parse throw, and T must be an enum type.
            return (T)System.Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Returns the shpae from the string.
        /// </summary>
        /// <returns>The shape.</returns>
        /// <param name="shape">Shape.</param>
        public static Shapes GetShape(string shape)
        {
            // ToUpper makes the match case-insensitive, and any other text gives Shapes.Default. A
            // null shape throws on ToUpper.
            switch (shape.ToUpper())
            {
                case "CIRCLE":
                    return Shapes.Circle;
                case "SQUARE":
                    return Shapes.Square;
                default:
                    return Shapes.Default;
            }
        }

        public static string GetFormatPhone(string text)
        {
            var digitsOnly = new Regex(@"[^\d]");
            text = digitsOnly.Replace(text, "");
            if (text.Length > 0)
            {
                // All non-digits are stripped first. The custom format then fills the # slots from
                // the right, and extra digits go into the first group: "+1 (555) 123-4567" becomes
                // 15551234567 and then "(1555) 123-4567". Leading zeros are lost in the Int64
                // conversion.
                text = System.Convert.ToInt64(text).ToString("(###) ###-####");
            }
            return text;
        }

        public static void MakePhoneCall(string text, string blockcode = "", bool callAutomatically = false)
        {
            var digitsOnly = new Regex(@"[^\d]");
            text = digitsOnly.Replace(text, "");
            // blockcode is prefixed after the non-digits are stripped, so it is kept verbatim:
            // "555-1234" with blockcode "*67" becomes "tel:*675551234".
            text = "tel:" + blockcode + text;
            if (text.Length > 0)
            {
                // With callAutomatically, the platform IServices implementation receives the URI;
                // otherwise Launcher hands it to the OS. The returned task is not awaited.
                if (callAutomatically)
                {
                    DependencyService.Get<IServices>().MakePhoneCall(text);
                }
                else
                {
                    Launcher.OpenAsync(text);
                }
            }
        }

        public static void SendSMS(string text, string blockcode = "", bool sendSMSAutomatically = false)
        {
            var digitsOnly = new Regex(@"[^\d]");
            text = digitsOnly.Replace(text, "");
            // Android uses the smsto: scheme and every other platform uses sms:. For example,
            // "555-1234" on iOS gives "sms:5551234".
            text = (Device.RuntimePlatform == "Android" ? "smsto:" : "sms:") + blockcode + text;
            if (text.Length > 0)
            {
                if (sendSMSAutomatically)
                {
                    DependencyService.Get<IServices>().SendSMS(text);
                }
                else
                {
                    Launcher.OpenAsync(text);
                }
            }
        }

        public static void SendEmail(string emailID)
        {
            // An address that fails IsEmailValid is silently ignored: nothing is sent and nothing
            // is reported.
            if (IsEmailValid(emailID))
            {
                DependencyService.Get<IServices>().SendEmail(emailID);
            }
        }

        public static void CloseApp()
        {
            DependencyService.Get<IServices>().CloseApplication();
        }

        //We just put the label and the contrl inside a stacklayout and return it.
        public static talrarelStackLayout GetInputCell(IconSet icon, View control, bool isActionCell = false)
        {
            talrarelStackLayout stack = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 20 };
            // Only Android gets a leading icon. iOS gets no leading icon, and only for action
            // cells it gets a trailing arrow, a Cell stack type and the theme padding.
            if (Device.RuntimePlatform == "Android")
            {
                talrarelIcon iconCtrl = new talrarelIcon("FontAwesome.otf") { Icon = icon, HorizontalOptions = LayoutOptions.Start };
                stack.Children.Add(iconCtrl);
            }
            // The control fills the space between the optional leading and trailing icons.
            control.HorizontalOptions = LayoutOptions.FillAndExpand;
            stack.Children.Add(control);
            if (Device.RuntimePlatform == "iOS" && isActionCell)
            {
                talrarelIcon iconCtrl = new talrarelIcon("FontAwesome.otf")
                {
                    Icon = IconSet.md_Keyboard_Arrow_Right,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    IconBackgroundColor = Color.Transparent,
                    IconColor = Theme.GetColor (Theme.talrarelStyle.Variables.Colors.Caption)
                };
                stack.Children.Add(iconCtrl);
                stack.StackType = StackTypes.Cell;
                // OuterPadding is a theme string parsed by GetThickness, so the phone/tablet split
                // made there applies to it.
                stack.Padding = Util.GetThickness(Theme.talrarelStyle.Input.DefaultValues.OuterPadding);
            }

            return stack;
        }

        public static talrarelLabel GetSection(string labelCaption)
        {
            // The caption is upper-cased with the current culture, and a null caption throws.
            return new talrarelLabel
            {
                Text = labelCaption.ToUpper(),
                LabelType = LabelTypes.SectionTitle
            };
        }

        public static Thickness GetThickness (string thickness)
        {
            // The string is split twice. A comma separates the phone value from the value used on
            // every other idiom, and the dots inside the chosen value separate one, two or four
            // numbers. For "10.5,20", a phone gets horizontal 10 and vertical 5, while a tablet
            // gets a uniform 20. With one comma-free value, every idiom uses it.
            if (!string.IsNullOrWhiteSpace(thickness))
            {
                var parts = thickness.Split(',');
                if (parts.Length == 1)
                {
                    thickness = parts[0].Trim();
                }
                else if (Device.Idiom == TargetIdiom.Phone)
                {
                    thickness = parts[0].Trim();
                }
                else
                {
                    thickness = parts[1].Trim();
                }
                // Because '.' is the separator, fractional values cannot be written here. Three
                // numbers, or more than four, fall to the default case, and a non-numeric part
                // makes double.Parse throw.
                parts = thickness.Split('.');
                switch (parts.Length)
                {
                    // Uniform
                    case 1:
                        return new Thickness(double.Parse(parts[0].Trim()));
                    // Left and Right (Horizontal), Top and Bottom (Vertical)
                    case 2:
                        return new Thickness(double.Parse(parts[0].Trim()), double.Parse(parts[1].Trim()));
                    // Left, Top, Right, Bottom
                    case 4:
                        return new Thickness(double.Parse(parts[0].Trim()), double.Parse(parts[1].Trim()), double.Parse(parts[2].Trim()), double.Parse(parts[3].Trim()));
                    default:
                        return new Thickness();
                }
            }
            // Null or blank input gives zero thickness.
            return new Thickness(0);
        }

        public static string GetFontFamily (string fontFamily)
        {
			if (!string.IsNullOrEmpty(fontFamily))
			{
                // Mono font is not working on Apple devices so as we know that the fonts are named as *-[*-]*.ext
                // where * is the font name 'extension can be anything (otf, ttf, etc) we will get the last occurance of '.' and 
                // trim the string to get the font name with '-' 
                if (Device.RuntimePlatform == Device.iOS)
				{
					// Only the text after the last dot is cut, so "Font-Bold.otf" becomes
					// "Font-Bold". A name without a dot is kept, and other platforms get the value
					// unchanged.
					int retVal = fontFamily.LastIndexOf(".");
					if(retVal >= 0)
					{
						fontFamily = fontFamily.Substring(0, retVal);
					}
				}
            }
			
            return fontFamily;
        }

        public static string GetAssemblyVersion(Type obj)
        {
            string version = "";
            try
            {
                // The version is read out of the assembly-qualified name: "…, Version=a.b.c.d,
                // Culture=…" is cut to "Version=a.b.c.d" and then to "a.b.c.d". Any failure, such
                // as a null type or a name with no "Version=", is swallowed and yields an empty
                // string.
                version = obj.GetTypeInfo().AssemblyQualifiedName;
                version = version.Substring(version.IndexOf("Version="));
                version = version.Substring(0, version.IndexOf(","));
                version = version.Replace("Version=", "");
            }
            catch
            { }
            return version.Trim();
        }

        public static IEnumerable<TypeInfo> GetAllClassesInAssembly(Type typeClass)
        {
            // AppDomain.CurrentDomain is reached through reflection on the core library's
            // assembly, and GetAssemblies is then invoked the same way.
            object domain = typeof(string).GetTypeInfo().Assembly.GetType("System.AppDomain").GetRuntimeProperty("CurrentDomain").GetMethod.Invoke(null, new object[0]);
            // The result keeps only concrete, non-sealed classes assignable to typeClass. Types
            // whose names contain "TALRAREL.Mobile" come first. A type that throws on load makes
            // DefinedTypes throw here.
            return (from t in (domain.GetType().GetRuntimeMethod("GetAssemblies", new Type[0]).Invoke(domain, new object[0]) as System.Reflection.Assembly[]).SelectMany(a => a.DefinedTypes).ToList()
                     where t.IsClass && !t.IsAbstract && !t.IsSealed && typeClass.GetTypeInfo().IsAssignableFrom(t)
                    select t).OrderBy(x => x.AssemblyQualifiedName.Contains("TALRAREL.Mobile") ? 1 : 2);
        }

        internal static double GetSettingScreensWidthRequest()
        {
            // Widths below 350 return 0. The second if starts a new chain, so a width from 350 up
            // to 700 is set by the first block and left alone by the rest. Traced: 500 gives 500,
            // 750 gives 700, 900 gives 600, and 1200 gives 700.
            double width = 0;

            //For screen width in between 350 to 700 set full width
            if (ScreenSizeHelper.ScreenWidth >= 350 && ScreenSizeHelper.ScreenWidth < 700)
            {
                width = ScreenSizeHelper.ScreenWidth;
            }
            //For screen width in between 700 to 800 set width - 50
            if (ScreenSizeHelper.ScreenWidth >= 700 && ScreenSizeHelper.ScreenWidth < 800)
            {
                width = ScreenSizeHelper.ScreenWidth - 50;
            }
            //For screen width in between 800 to 1000 set width - 300
            else if (ScreenSizeHelper.ScreenWidth >= 800 && ScreenSizeHelper.ScreenWidth < 1000)
            {
                width = ScreenSizeHelper.ScreenWidth - 300;
            }
            //For screen width in larger than 1000 set width - 500
            else if (ScreenSizeHelper.ScreenWidth >= 1000)
            {
                width = ScreenSizeHelper.ScreenWidth - 500;
            }
            return width;
        }

        public static Color GetColor(string colorCode)
        {
            // Accepted inputs are blank (Color.Default), "transparent" in any case, a theme color
            // name, a named or hex color, or "percent%color" for alpha. For "50%primary" with a
            // theme primary of "#112233", the alpha "80" joins "#112233" to give "80#112233".
            // Stripping every '#' and adding one back yields "#80112233", which Color.FromHex
            // reads as ARGB.
            if (string.IsNullOrWhiteSpace(colorCode))
            {
                return Color.Default;
            }
            if (colorCode.ToLower() == "transparent")
            {
                return Color.Transparent;
            }
            string[] parts = colorCode.Split('%');
            if (parts.Length > 1)
            {
                // Only the first two parts of a '%' split are used. A percentage not listed in
                // GetTransparencyHEX adds nothing, so the color code is used alone.
                colorCode = GetTransparencyHEX(parts[0].Trim()) + GetHEXFromMSS(parts[1].Trim());
            }
            else
            {
                colorCode = GetHEXFromMSS(parts[0].Trim());
            }
            // Removing '#' here is what lets the alpha prefix and a "#RRGGBB" value join into one
            // hex string.
            colorCode = colorCode.Replace("#", "");

            return Color.FromHex("#" + colorCode);
        }
        private static string RgbConverter(Color c)
        {
            return string.Format("RGB({0},{1},{2})", c.R, c.G, c.B);
        }

        internal static string HexConverter(Color c)
        {
            // Channels are doubles from 0 to 1; scaling by 255 and truncating gives 0 to 255, so
            // 0.5 becomes 127. Alpha is dropped, except that a fully transparent color returns the
            // eight-digit zero code, which GetColor then reads as transparent.
            int redConv = (int)(c.R * 255);
            int greenConv = (int)(c.G * 255);
            int blueConv = (int)(c.B * 255);

            if (c.A == 0)
                return "#00000000";

            return string.Format("#{0:X2}{1:X2}{2:X2}", redConv, greenConv, blueConv);
        }

        private static string GetHEXFromMSS(string colorname)
        {
            // A theme color name, matched case-insensitively, is swapped for the theme's value;
            // any other text passes through as given.
            string colorcode = colorname;
            string colorname1 = colorname.ToLower();

            switch (colorname1)
            {
                case "darkprimary":
                    colorcode = Theme.talrarelStyle.Variables.Colors.DarkPrimary;
                    break;

                case "primary":
                    colorcode = Theme.talrarelStyle.Variables.Colors.Primary;
                    break;

                case "secondary":
                    colorcode = Theme.talrarelStyle.Variables.Colors.Secondary;
                    break;

                case "divider":
                    colorcode =  Theme.talrarelStyle.Variables.Colors.Divider;
                    break;

                case "primarytext":
                    colorcode = Theme.talrarelStyle.Variables.Colors.PrimaryText;
                    break;

                case "secondarytext":
                    colorcode = Theme.talrarelStyle.Variables.Colors.SecondaryText;
                    break;

                case "basetext":
                    colorcode = Theme.talrarelStyle.Variables.Colors.BaseText;
                    break;

                case "caption":
                    colorcode = Theme.talrarelStyle.Variables.Colors.Caption;
                    break;

                case "screenbackground":
                    colorcode =  Theme.talrarelStyle.Variables.Colors.ScreenBackground;
                    break;

                case "barbackground":
                    colorcode =  Theme.talrarelStyle.Variables.Colors.BarBackground;
                    break;

                case "cellbackground":
                    colorcode = Theme.talrarelStyle.Variables.Colors.CellBackground;
                    break;

                case "disabledtext":
                    colorcode = Theme.talrarelStyle.Variables.Colors.DisabledText;
                    break;

                case "success":
                    colorcode = Theme.talrarelStyle.Variables.Colors.Success;
                    break;

                case "info":
                    colorcode = Theme.talrarelStyle.Variables.Colors.Info;
                    break;

                case "warning":
                    colorcode = Theme.talrarelStyle.Variables.Colors.Warning;
                    break;

                case "danger":
                    colorcode = Theme.talrarelStyle.Variables.Colors.Danger;
                    break;
            }

            // Any casing of "transparent" is normalized to "Transparent" before conversion, and
            // that then becomes the eight-digit transparent code through HexConverter.
            if (colorcode.ToLower() == "transparent")
            {
                colorcode = "Transparent";
            }

            //as the color value in Theme serice may be wrong it returns exception in runtime hence fault handling is added in this method
            try
            {
                // Only values without '#' are converted. Names such as "Red" go through
                // ColorTypeConverter and HexConverter into "#RRGGBB", while values that already
                // carry '#' are returned as they are.
                string[] parts = colorcode.Split('#');
                if (parts.Length == 1)
                {
                    colorcode = HexConverter((Color)new ColorTypeConverter().ConvertFromInvariantString(colorcode));
                }
            }
            catch (Exception ex)
            {
                // On a conversion error the value is logged and returned unconverted, and GetColor
                // then hands it to Color.FromHex as is.
                talrarelDatabaseLogging.LogMessage("Error while assigning color: " + colorcode + " ", talrarelDatabaseLogging.talrarelLogType.ERROR, ex.StackTrace, ex.Message, ex.InnerException?.ToString() ?? "", "");
            }

            return colorcode;
        }

        public static string GetTransparencyHEX(string transparencyPercent)
        {
            string TransparencyHEX = "";
            // Only the percentages listed below are mapped, matched as exact strings: "50" gives
            // "80". Text such as "33" or "50.0" gives an empty string.
            switch (transparencyPercent)
            {
                case "100":
                    TransparencyHEX = "FF";
                    break;

                case "95":
                    TransparencyHEX = "F2";
                    break;

                case "90":
                    TransparencyHEX = "E6";
                    break;

                case "85":
                    TransparencyHEX = "D9";
                    break;

                case "80":
                    TransparencyHEX = "CC";
                    break;

                case "75":
                    TransparencyHEX = "BF";
                    break;

                case "70":
                    TransparencyHEX = "B3";
                    break;

                case "65":
                    TransparencyHEX = "A6";
                    break;

                case "60":
                    TransparencyHEX = "99";
                    break;

                case "55":
                    TransparencyHEX = "8C";
                    break;

                case "50":
                    TransparencyHEX = "80";
                    break;

                case "45":
                    TransparencyHEX = "73";
                    break;

                case "40":
                    TransparencyHEX = "66";
                    break;

                case "35":
                    TransparencyHEX = "59";
                    break;

                case "30":
                    TransparencyHEX = "4D";
                    break;

                case "25":
                    TransparencyHEX = "40";
                    break;

                case "20":
                    TransparencyHEX = "33";
                    break;

                case "15":
                    TransparencyHEX = "26";
                    break;

                case "10":
                    TransparencyHEX = "1A";
                    break;

                case "5":
                    TransparencyHEX = "0D";
                    break;

                case "0":
                    TransparencyHEX = "00";
                    break;
            }

            return TransparencyHEX;
        }

        /// <summary>
        /// Prevents the double click.
        /// </summary>
        /// <returns>Double click prvented control.</returns>
        /// <param name="controlObj">View Control.</param>
        /// <param name="duration">Toast Durattion in seconds if not passes picks up from talrarelCongiguration.</param>
        public static async void PreventDoubleClick(View controlObj, int duration = 0)
        {
            // Because the method is async void, the caller regains control at the first await and
            // cannot observe completion or exceptions. The control stays disabled for duration
            // seconds, and 0 means the configured toast duration.
            if (duration == 0)
            {
                duration = talrarelConfigurations.ToastDuration;
            }
            // These are exact type checks, so a subclass of talrarelIcon or talrarelIconTile takes
            // the general branch, which toggles IsEnabled through View.
            if (controlObj.GetType() == typeof(talrarelIcon))
            {
                talrarelIcon _icon = (talrarelIcon)controlObj;
                _icon.IsEnabled = false;
                await Task.Delay(TimeSpan.FromSeconds(duration));
                _icon.IsEnabled = true;
            }
            else if (controlObj.GetType() == typeof(talrarelIconTile))
            {
                talrarelIconTile _iconTile = (talrarelIconTile)controlObj;
                _iconTile.IsEnabled = false;
                await Task.Delay(TimeSpan.FromSeconds(duration));
                _iconTile.IsEnabled = true;
            }
            else
            {
                controlObj.IsEnabled = false;
                await Task.Delay(TimeSpan.FromSeconds(duration));
                controlObj.IsEnabled = true;
            }
        }

        internal static double GetDefaultIconTileHeight()
        {
            // The height sums icon size, text size, spacing, the tile's top and bottom padding,
            // and icon padding. Each padding string goes through GetThickness, so its phone/tablet
            // split applies and a non-numeric part throws.
            return Convert.ToDouble(Theme.talrarelStyle.IconTile.DefaultValues.IconSize)
               + Convert.ToDouble(Theme.talrarelStyle.IconTile.DefaultValues.TextSize)
               + Convert.ToDouble(Theme.talrarelStyle.IconTile.DefaultValues.Spacing)
               + Util.GetThickness(Theme.talrarelStyle.IconTile.DefaultValues.Padding).Bottom
               + Util.GetThickness(Theme.talrarelStyle.IconTile.DefaultValues.Padding).Top
               + Util.GetThickness(Theme.talrarelStyle.Icon.DefaultValues.IconPadding).Top
               + Util.GetThickness(Theme.talrarelStyle.Icon.DefaultValues.IconPadding).Top;
        }

        internal static void ImportProfiles(string profilesFileJsonString)
        {
            // Invalid JSON throws from Json.NET, and a JSON null makes the ConnectionProfiles
            // access throw. A null or empty list does nothing, not even the login-page reset at
            // the end.
            List<ConnectionProfile> importprofiles = NewtonsoftUtil<ImportSettings>.DeserializeObject(profilesFileJsonString).ConnectionProfiles;
            int count = 0;
            if (importprofiles != null && importprofiles.Count > 0)
            {
                foreach (ConnectionProfile profile in importprofiles)
                {
                    if (!string.IsNullOrWhiteSpace(profile.Alias)) //for loop is iterating with blank values 
                    {
                        var currentShare = profile.WebShareType;
                        // Any WebShareType outside the three named cases is reset to None.
                        if (!string.IsNullOrEmpty(currentShare.ToString()))
                        {
                            switch (currentShare)
                            {
                                case WebshareTypes.RentCafé:
                                    profile.WebShareType = WebshareTypes.RentCafé;
                                    break;
                                case WebshareTypes.VoyagerPlus:
                                    profile.WebShareType = WebshareTypes.VoyagerPlus;
                                    break;
                                case WebshareTypes.Voyager:
                                    profile.WebShareType = WebshareTypes.Voyager;
                                    break;
                                default:
                                    profile.WebShareType = WebshareTypes.None;
                                    break;
                            }
                        }
                        //Pull in Authentication Type
                        profile.AuthenticationMethod = profile.IsCaldanexOne ? AuthenticationMethods.CaldanexOne : AuthenticationMethods.Manual;
                        //LoginType injection
                        profile.LoginType = profile.IsCaldanexOne ? "YAUTH" : profile.IsAdvancedSecurity ? "SEVEN" : "SIX";
                        // Matching only copies a stored record's ID onto the imported profile, so
                        // the later Save carries that ID. With no match, the imported ID is left
                        // as it was.
                        talrarelConnectionProfileDAL objConDAL = new talrarelConnectionProfileDAL();
                        List<ConnectionProfile> existingprofiles = new List<ConnectionProfile>();
                        if (profile.IsCaldanexOne)
                        {
                            // Profiles flagged IsCaldanexOne are matched by the DAL query on
                            // webshare, database name, alias and the login type just set.
                            ConnectionProfile existingyardi = objConDAL.GetCaldanexOneProfile(profile.WebShare, profile.DatabaseName, profile.Alias, profile.LoginType);
                            if (existingyardi != null)
                            {
                                profile.ID = existingyardi.ID;
                            }
                        }
                        else
                        {
                            existingprofiles = objConDAL.GetAllProfiles();
                            if (existingprofiles != null && existingprofiles.Count > 0)
                            {
                                foreach (ConnectionProfile conprof in existingprofiles)
                                {
                                    // Advanced-security profiles match on alias, credential name
                                    // and webshare; the others must also agree on database name
                                    // and server. Every comparison ignores case through ToLower,
                                    // and the first match wins.
                                    if (profile.IsAdvancedSecurity)
                                    {
                                        if (profile.Alias.ToLower() == conprof.Alias.ToLower() && profile.CredentialName.ToLower() == conprof.CredentialName.ToLower() && profile.WebShare.ToLower() == conprof.WebShare.ToLower())
                                        {
                                            profile.ID = conprof.ID;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if (profile.Alias.ToLower() == conprof.Alias.ToLower() && profile.WebShare.ToLower() == conprof.WebShare.ToLower() && profile.DatabaseName.ToLower() == conprof.DatabaseName.ToLower() && profile.DatabaseServer.ToLower() == conprof.DatabaseServer.ToLower() && profile.CredentialName.ToLower() == conprof.CredentialName.ToLower())
                                        {
                                            profile.ID = conprof.ID;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // The stored profiles are reloaded, and each is saved with IsDefault false
                        // before the current profile is saved, so the defaults are cleared once
                        // per imported profile.
                        existingprofiles = objConDAL.GetAllProfiles();
                        if (existingprofiles != null && existingprofiles.Count > 0)
                        {
                            foreach (ConnectionProfile conprof in existingprofiles)
                            {
                                conprof.IsDefault = false;
                                objConDAL.Save(conprof, true);
                            }
                        }
                        count++;
                        // count grows only for profiles with an alias but is compared with the
                        // full list length. The profile saved when they are equal becomes the
                        // default.
                        if (count == importprofiles.Count)
                        {
                            profile.IsDefault = true;
                        }
                        objConDAL.Save(profile, true);
                    }
                }
                // When a login page is configured, the user is logged out and the main page
                // becomes a navigation page over a fresh instance of that page's type. The
                // instance is created through its parameterless constructor.
                if (talrarelConfigurations.LoginPage != null)
                {
                    Views.talrarelLoginPage.ForceLogOut();
                    Application.Current.MainPage = new Views.talrarelNavigationPage((Views.talrarelBaseContentPage)Activator.CreateInstance(talrarelConfigurations.LoginPage.GetType()));
                }
            }
        }

        public static string StripHTML(string HTMLText)
        {
            // Null or empty input is returned as given. Otherwise the following are removed in
            // order: comments, blank lines and tags. Entities are then decoded, and any tags
            // revealed by decoding are stripped again. Text in curly braces and every newline, tab
            // and carriage return are dropped before the trim.
            if (!string.IsNullOrEmpty(HTMLText))
            {
                var text = HTMLText;
                //Remove comments
                text = Regex.Replace(text, @"<!--.*?-->", string.Empty, RegexOptions.Singleline);
                // The Singleline pass lets '.' match newlines, so comments that span several lines
                // are removed.
                text = Regex.Replace(text, @"<!--.*?-->", string.Empty, RegexOptions.Multiline);
                //Remove empty lines
                text = Regex.Replace(text, @"^\s*$\n", string.Empty, RegexOptions.Multiline);
                // Newlines become spaces before tags are removed, so words on separate lines stay
                // apart.
                text = text.Replace("\n", " ");
                // Most tags are gone from here on. The later tag patterns only catch
                // entity-decoded text such as "&lt;b&gt;", which turns into "<b>" after decoding.
                text = Regex.Replace(text, @"<[^>]*>", string.Empty);

                var reg = new Regex(@"<(br|BR)\s{0,1}\/{0,1}>", RegexOptions.Multiline);
                var stripTags = new Regex(@"<[^>]*(>|$)", RegexOptions.Multiline);
                var stripAllTags = new Regex(@"(>|$)(\W|\n|\r)+<", RegexOptions.Multiline);

                //Decode html specific characters
                text = System.Net.WebUtility.HtmlDecode(text);
                //Remove tag whitespace/line breaks
                text = stripAllTags.Replace(text, "><");
                //Replace <br /> & <br> with \n
                text = reg.Replace(text, System.Environment.NewLine);
                //Strip formatting
                text = stripTags.Replace(text, string.Empty);
                text = text.Replace("&nbsp;", string.Empty);
                text = Regex.Replace(text, @"<.*?>", string.Empty);

                // Any span in braces goes, braces included: "Hi {name}!" becomes "Hi !".
                Regex _leadingTags = new Regex(@"\{([^\}]+)\}");
                text = _leadingTags.Replace(text, string.Empty);

                text = text.Replace("\n", string.Empty)
                .Replace("\t", string.Empty)
                .Replace("\r", string.Empty);
                return text.Trim();
            }

            return HTMLText;
        }
    }

    /// <summary>
    /// Thin generic wrappers over JsonConvert, so callers such as Clone and ImportProfiles fix T
    /// once. The overloads that take settings pass them straight through.
    /// </summary>
    public static class NewtonsoftUtil<T>
    {
        public static string SerializeObject(T obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        public static string SerializeObject(T obj, Newtonsoft.Json.JsonSerializerSettings settings)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, settings);
        }

        public static T DeserializeObject(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        public static T DeserializeObject(string json, Newtonsoft.Json.JsonSerializerSettings settings)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json, settings);
        }

    }

    public static class XMLSerializer<T>
    {
        public static string SerializeObject(T obj)
        {
            // The serializer is built from the runtime type, so a derived instance is written with
            // its own members, and a null obj throws on GetType. DeserializeObject below builds
            // its serializer from typeof(T) instead.
            var xs = new System.Xml.Serialization.XmlSerializer(obj.GetType());

            using (StringWriter writer = new StringWriter())
            {
                xs.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T DeserializeObject(string xml)
        {
            var xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)xs.Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// Shape of the import JSON read by ImportProfiles: a single ConnectionProfiles array.
    /// </summary>
    class ImportSettings
    {
       public List<ConnectionProfile> ConnectionProfiles { get; set; }
    }
}
