using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Base of the input controls: a caption (layoutLabel) and an input area (layoutInput, holding
    /// the input stack and its bottom border) placed according to CaptionPosition. Subclasses put
    /// their control in input, keep inputValue and errorMessages up to date and report changes
    /// through RaiseEvent.
    /// </summary>
    public class talrarelBaseInput : talrarelStackLayout
    {
        public enum CaptionPositions
        {
            Top,
            Bottom,
            Left,
            Right,
            Center,
            CaptionOff
        }

        public enum talrarelBaseInputEvents
        {
            Focused,
            Unfocused,
            ValueChanged
        }

        #region Variables
        protected StackLayout layoutMaster;
        protected StackLayout layoutLabel;
        protected StackLayout layoutInput;
        protected StackLayout input;
        protected talrarelLabel labelCaption;
        protected talrarelBoxView boxViewInputBorder;
        protected List<string> errorMessages = new List<string>();
        protected string inputValue = "";
        protected bool isRendered = false;

        private string caption = "";
        private bool isRequired = false;
        private string isRequiredSymbol = "*";
        private double captionWidth = 0;
        private bool isCaptionVisible = true;
        private CaptionPositions captionPosition = CaptionPositions.Top;
        #endregion

        #region Public Events
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public new event EventHandler<FocusEventArgs> Focused;
        public new event EventHandler<FocusEventArgs> Unfocused;
        #endregion

        #region Constructor
        public talrarelBaseInput() : base()
        {
            // The control itself is the master layout, so its children are the caption and input
            // layouts.
            layoutMaster = this;
            Spacing = 0;

            labelCaption = new talrarelLabel()
            {
                LabelType = LabelTypes.Caption,
                VerticalTextAlignment = TextAlignment.Center
            };
            layoutLabel = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { labelCaption }
            };

            input = new StackLayout()
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            boxViewInputBorder = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider
            };
            layoutInput = new StackLayout()
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { input, boxViewInputBorder }
            };

            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.InactiveBorderWeight))
                {
                    boxViewInputBorder.BorderThickness = double.Parse(Theme.talrarelStyle.Input.DefaultValues.InactiveBorderWeight);
                }
                if (Theme.talrarelStyle.ContentPage.DefaultValues.CaptionWidth > 0)
                {
                    captionWidth = Theme.talrarelStyle.ContentPage.DefaultValues.CaptionWidth;
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition))
                {
                    captionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition);
                }
            }

            CaptionPosition = captionPosition;
        }
        #endregion

        #region Public Properties
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
                UpdateCaptionText();
            }
        }

        /// <summary>
        /// A required input shows IsRequiredSymbol after its caption.
        /// </summary>
        public bool IsRequired
        {
            get
            {
                return isRequired;
            }
            set
            {
                isRequired = value;
                UpdateCaptionText();
            }
        }

        public string IsRequiredSymbol
        {
            get
            {
                return isRequiredSymbol;
            }
            set
            {
                isRequiredSymbol = value;
                UpdateCaptionText();
            }
        }

        /// <summary>
        /// Width of the caption when it sits left or right of the input; 0 or less sizes it to its
        /// text.
        /// </summary>
        public double CaptionWidth
        {
            get
            {
                return captionWidth;
            }
            set
            {
                captionWidth = value;
                RenderCaption();
            }
        }

        public bool IsCaptionVisible
        {
            get
            {
                return isCaptionVisible;
            }
            set
            {
                isCaptionVisible = value;
                RenderCaption();
            }
        }

        public CaptionPositions CaptionPosition
        {
            get
            {
                return captionPosition;
            }
            set
            {
                captionPosition = value;
                RenderCaption();
            }
        }

        /// <summary>
        /// Set before the subclass builds its control to render it disabled.
        /// </summary>
        public bool RenderAsReadOnly { get; set; }

        /// <summary>
        /// The current value as text; "~INVALID~" when the last change failed validation.
        /// </summary>
        public string Value
        {
            get
            {
                return inputValue;
            }
        }

        public List<string> ErrorMessages
        {
            get
            {
                return errorMessages;
            }
        }

        /// <summary>
        /// The tappable caption area.
        /// </summary>
        protected StackLayout CaptionLabelLayout
        {
            get
            {
                return layoutLabel;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Focuses the control inside the input area, which is its first child.
        /// </summary>
        public new bool Focus()
        {
            if (input.Children.Count > 0)
                return input.Children[0].Focus();

            return false;
        }
        #endregion

        #region Protected Functions
        protected void RaiseEvent(object sender, EventArgs e, talrarelBaseInputEvents inputEvent)
        {
            switch (inputEvent)
            {
                case talrarelBaseInputEvents.Focused:
                    Focused?.Invoke(sender, e as FocusEventArgs);
                    break;
                case talrarelBaseInputEvents.Unfocused:
                    Unfocused?.Invoke(sender, e as FocusEventArgs);
                    break;
                case talrarelBaseInputEvents.ValueChanged:
                    ValueChanged?.Invoke(sender, e as ValueChangedEventArgs);
                    break;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            isRendered = true;
        }
        #endregion

        #region Private Functions
        private void UpdateCaptionText()
        {
            labelCaption.Text = isRequired ? caption + isRequiredSymbol : caption;
        }

        /// <summary>
        /// Places the caption and input layouts for the current position; Left and Right put them
        /// side by side, the others one above the other.
        /// </summary>
        private void RenderCaption()
        {
            Detach(layoutLabel);
            Detach(layoutInput);
            layoutMaster.Children.Clear();

            layoutLabel.IsVisible = isCaptionVisible && captionPosition != CaptionPositions.CaptionOff;
            layoutLabel.HorizontalOptions = captionPosition == CaptionPositions.Center ? LayoutOptions.Center : LayoutOptions.Start;
            layoutLabel.WidthRequest = -1;

            switch (captionPosition)
            {
                case CaptionPositions.Left:
                case CaptionPositions.Right:
                    layoutMaster.Orientation = StackOrientation.Horizontal;
                    if (captionWidth > 0)
                    {
                        layoutLabel.WidthRequest = captionWidth;
                    }
                    break;
                default:
                    layoutMaster.Orientation = StackOrientation.Vertical;
                    break;
            }

            if (captionPosition == CaptionPositions.Bottom || captionPosition == CaptionPositions.Right)
            {
                layoutMaster.Children.Add(layoutInput);
                layoutMaster.Children.Add(layoutLabel);
            }
            else
            {
                layoutMaster.Children.Add(layoutLabel);
                layoutMaster.Children.Add(layoutInput);
            }
        }

        /// <summary>
        /// Takes the view out of another layout it was moved into, such as a subclass's grid.
        /// </summary>
        private void Detach(View view)
        {
            if (view.Parent is Layout<View> parent && parent != layoutMaster)
            {
                parent.Children.Remove(view);
            }
        }
        #endregion
    }
}
