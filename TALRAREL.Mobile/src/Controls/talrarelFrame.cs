/*
 * A Frame subclass that carries extra appearance settings and a size-notification event.
 * BackgroundColor hides the base property: it stores the color locally, forwards it to
 * Frame.BackgroundColor and raises PropertyChanged explicitly. The constructor takes Elevation
 * from talrarelConfigurations and, when theming is on, the themed background and divider colors.
 * It then sets fixed values: transparent border and background, zero border thickness and corner
 * radius, padding 2 and no shadow. Code with internal access reports a size through
 * RaiseDimensionAppliedEvent, which passes the height and width to OnDimensionApplied subscribers.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// To create Parent Container
    /// </summary>
    public class talrarelFrame : Frame
    {
        public event EventHandler<DimensionArgs> OnDimensionApplied;
        Color backgroundColor;
        public Color BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
            set
            {
                // Any exception while storing the color or notifying is swallowed, so setting the
                // color does not throw to the caller.
                try
                {
                    backgroundColor = value;
                    base.BackgroundColor = backgroundColor;
                    // Context menu popup require background update to bind with other element
                    OnPropertyChanged("BackgroundColor");
                }
                catch {; }
            }
        }

        /// <summary>
        /// Passes the frame as sender; nothing happens when there are no subscribers.
        /// </summary>
        internal void RaiseDimensionAppliedEvent(double Height, double Width)
        {
            talrarelFrame.DimensionArgs evArgs = new talrarelFrame.DimensionArgs()
            {
                Height = Height,
                Width = Width,
            };
            this.OnDimensionApplied?.Invoke(this, evArgs);
        }

        public LineStyles BorderStyle { get;  set; }
        public float Elevation { get; set; }
        /// <summary>
        /// ShadowColor starts transparent; the other auto-properties start at their type defaults.
        /// </summary>
        public Color ShadowColor { get; set; } = Color.Transparent;

        public Color BorderColor { get; set; }

        public float BorderThickness { get; set; }

        internal Shapes Shape { get; set; }

        public string AccessibilityID { get; set; }

        public talrarelFrame() : base()
        {
            this.Elevation = TALRAREL.Mobile.BaseApp.talrarelConfigurations.DefaultElevation;
            if (TALRAREL.Mobile.BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.BackgroundColor) == false)
                {
                    BackgroundColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Input.DefaultValues.BackgroundColor);
                }

                if (string.IsNullOrWhiteSpace(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Divider) == false)
                {
                    BorderColor = TALRAREL.Mobile.Utils.Theme.GetColor(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Divider);
                }
            }
            
            
            BorderColor = Color.Transparent;
            BorderThickness = 0;
            CornerRadius = 0;
            Padding = 2;
            HasShadow = false;
            BackgroundColor = Color.Transparent;

        }

        public class DimensionArgs : EventArgs
        {
            public double Height { get; set; }
            public double Width { get; set; }

        }


    }



}
