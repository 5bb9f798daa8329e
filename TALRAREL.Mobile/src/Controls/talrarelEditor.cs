/*
 * Wraps an inner talrarelBaseEditor in the caption-and-input layout of talrarelBaseInput and
 * forwards most properties to it. Each bindable property pairs a static change callback with a CLR
 * property. The callback pushes the new value into the inner editor once it exists, and the CLR
 * property writes the editor directly and then stores the bindable value. The constructor builds
 * the editor, applies theme defaults, places it in the input area and wires the focus, text and
 * caption-tap events. Text edits flow from the editor back through TextChanged, which raises
 * ValueChanged, mirrors the text and checks MaxLength. Border and caption settings decide which
 * border element is visible and how the caption and input are arranged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.BaseApp;
using static TALRAREL.Mobile.Controls.talrarelBaseInput;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelEditor : talrarelBaseInput
    {
        /// <summary>
        /// The inner control that does all the text entry. It stays null until the constructor body
        /// runs, which is why every change callback checks it.
        /// </summary>
        private talrarelBaseEditor editor;
        /// <summary>
        /// Tapping the caption focuses the editor. The recognizer is kept in a field so IsEnabled
        /// can remove and re-add the same instance.
        /// </summary>
        private TapGestureRecognizer captionTapped;

        /// <summary>
        /// Holds the last HTML read from or written to the editor, and is touched only in rich-text
        /// mode.
        /// </summary>
        private string htmlText;
        private BorderTypes borderType;
        /// <summary>
        /// Backing value that the CaptionPosition setter compares against, so a repeated value is
        /// skipped once the control is rendered.
        /// </summary>
        private CaptionPositions captionPosition;

        public bool IsRichTextEditor
        {
            get => editor.IsRichTextEditor;
            set
            {
                editor.IsRichTextEditor = value;
            }
        }

        /// <summary>
        /// The default is the empty string, and changes reach the editor through OnTextChanged.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(String), typeof(talrarelEditor), "", BindingMode.TwoWay, propertyChanged: OnTextChanged);

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelEditor rt = (talrarelEditor)bindable;

            var _editor = rt.editor;
            // A null new value leaves the editor text as it is. A change arriving before the
            // constructor creates the editor is dropped, not queued.
            if (newValue != null && _editor != null)
            {
                _editor.Text = (string)newValue;
            }
        }

        public String Text
        {
            // Reads the stored bindable value rather than editor.Text, and TextChanged keeps the
            // two in step after user edits.
            get => (string)GetValue(TextProperty);
            set
            {
                // Writing the editor first and then calling SetValue makes OnTextChanged write the
                // same string again, which raises no further change because the value is
                // unchanged.
                editor.Text = value;
                SetValue(TextProperty, value);
            }
        }

        public string HtmlText
        {
            get
            {
                // Outside rich-text mode the getter returns the empty string and the setter
                // discards the value.
                if (IsRichTextEditor)
                {
                    htmlText = editor.GetHtmlText();
                    return htmlText;
                }
                return "";
            }
            set
            {
                if (IsRichTextEditor)
                {
                    htmlText = value;
                    editor.SetHtmlText(htmlText);
                }

            }
        }

        /// <summary>
        /// Defaults to black.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(talrarelEditor), Color.Black, BindingMode.TwoWay, propertyChanged: OnTextColorChanged);

        private static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelEditor rt = (talrarelEditor)bindable;

            var _editor = rt.editor;
            if (newValue != null && _editor != null)
            {
                _editor.TextColor = (Xamarin.Forms.Color)newValue;
            }
        }

        public Color TextColor
        {
            get => editor.TextColor;
            set
            {
                editor.TextColor = value;
                SetValue(TextColorProperty, value);
            }
        }

        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(talrarelEditor), Color.Black, BindingMode.TwoWay, propertyChanged: OnBackgroundColorChanged);

        private static void OnBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelEditor rt = (talrarelEditor)bindable;

            var _editor = rt.editor;
            if (newValue != null && _editor != null)
            {
                _editor.BackgroundColor = (Xamarin.Forms.Color)newValue;
            }
        }

        public Color BackgroundColor
        {
            get => editor.BackgroundColor;
            set
            {
                editor.BackgroundColor = value;
                SetValue(BackgroundColorProperty, value);
            }
        }

        public TextAlignment HorizontalTextAlignment
        {
            get => editor.HorizontalTextAlignment;
            set
            {
                editor.HorizontalTextAlignment = value;
            }
        }

        /// <summary>
        /// Zero or a negative value turns off the length check in TextChanged.
        /// </summary>
        public int MaxLength { get; set; }

        public Boolean IsEnabled
        {
            get => editor.IsEnabled;
            set
            {
                editor.IsEnabled = value;

                // Enabling applies the theme's default input text colour and restores the caption
                // tap. Disabling applies the theme's disabled text colour and removes the tap, so
                // a disabled editor cannot be focused through its caption. An empty theme colour
                // leaves the current colour in place.
                if (value)
                {
                    //Enabled
                    if (!String.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                    }

                    // The Contains check keeps repeated enabling from attaching the recognizer
                    // twice, and the null check skips the gesture step if the recognizer has not
                    // been created yet.
                    if (captionTapped != null && !CaptionLabelLayout.GestureRecognizers.Contains(captionTapped))
                    {
                        CaptionLabelLayout.GestureRecognizers.Add(captionTapped);
                    }
                }
                else
                {
                    //Disabled
                    if (!String.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                    {
                        TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                    }

                    if (captionTapped != null && CaptionLabelLayout.GestureRecognizers.Contains(captionTapped))
                    {
                        CaptionLabelLayout.GestureRecognizers.Remove(captionTapped);
                    }
                }
            }
        }

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(String), typeof(talrarelEditor), "", BindingMode.TwoWay, propertyChanged: OnPlaceHolderChanged);

        private static void OnPlaceHolderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelEditor rt = (talrarelEditor)bindable;

            var _editor = rt.editor;
            if (newValue != null && _editor != null)
            {
                _editor.Placeholder = (String)newValue;
            }
        }

        public String Placeholder
        {
            get => editor.Placeholder;
            set
            {
                editor.Placeholder = value;
                SetValue(PlaceholderProperty, value);
            }
        }

        /// <summary>
        /// Defaults to the stock Xamarin.Forms Editor font family.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(talrarelEditor),
            Xamarin.Forms.Editor.FontFamilyProperty.DefaultValue, BindingMode.TwoWay, propertyChanged: OnFontFamilyChanged);

        private static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelEditor rt = (talrarelEditor)bindable;

            var _editor = rt.editor;
            if (newValue != null && _editor != null)
            {
                _editor.FontFamily = (String)newValue;
            }
        }

        public string FontFamily
        {
            get => editor.FontFamily;
            set
            {
                // The incoming name is mapped through Util.GetFontFamily, and the mapped name, not
                // the original, is what both the editor and the bindable value receive.
                String fontFamily = Util.GetFontFamily(value);

                editor.FontFamily = fontFamily;
                SetValue(FontFamilyProperty, fontFamily);
            }
        }

        /// <summary>
        /// The default size is 16.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(Double), typeof(talrarelEditor), Convert.ToDouble(16), BindingMode.TwoWay, propertyChanged: OnFontSizeChanged);

        private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelEditor rt = (talrarelEditor)bindable;

            var _editor = rt.editor;
            if (newValue != null && _editor != null)
            {
                _editor.FontSize = (double)newValue;
            }
        }

        public Double FontSize
        {
            get => editor.FontSize;
            set
            {
                editor.FontSize = value;
                SetValue(FontSizeProperty, value);
            }
        }

        /// <summary>
        /// The TextArea border properties pass straight through to the inner editor's own border
        /// drawing, which is separate from the input border line that IsBorderLess shows or hides.
        /// </summary>
        public LineStyles TextAreaBorderStyle
        {
            get => editor.BorderStyle;
            set => editor.BorderStyle = value;
        }

        public Color TextAreaBorderColor
        {
            get => editor.BorderColor;
            set => editor.BorderColor = value;
        }

        public float TextAreaBorderThickness
        {
            get => editor.BorderThickness;
            set => editor.BorderThickness = value;
        }

        public float TextAreaCornerRadius
        {
            get => editor.CornerRadius;
            set => editor.CornerRadius = value;
        }

        public Boolean IsBorderLess
        {
            // Reads editor.IsBorderLess, so it also returns true for a non-Standard border type
            // even though a border line is shown.
            get => editor.IsBorderLess;
            set
            {
                // There are three outcomes. A borderless request hides both borders. Not
                // borderless with the Standard type keeps the editor's own border and hides the
                // input border line. Not borderless with any other type turns the editor border
                // off and shows the input border line instead.
                if (value)
                {
                    //Regardless of Textarea Border Type, set "IsBorderLess" on true
                    editor.IsBorderLess = true;

                    //We don't show input border if its Border == 'BorderLess'
                    boxViewInputBorder.IsVisible = false;
                }
                else
                {
                         if (BorderType == BorderTypes.Standard)
                         {
                                 //Set "IsBorderLess" on false if BorderType is Normal-Border
                                 editor.IsBorderLess = false;

                                //We don't show input border if its Border == 'Normal'
                                boxViewInputBorder.IsVisible = false;
                         }
                         else
                         {
                                 //Set "IsBorderLess" on true if BorderType is (Blue|Orange-Bottom) Border
                                 editor.IsBorderLess = true;

                        //Show input border if its Border != 'Normal|BorderLess'
                                boxViewInputBorder.IsVisible = true;
                         }
                }
            }
        }

        public BorderTypes BorderType
        {
            set
            {
                // The field is assigned before IsBorderLess is re-run so that the branches there
                // see the new type.
                borderType = value;
                // Re-applying the current borderless state re-applies the border rules for
                // the new type.
                IsBorderLess = editor.IsBorderLess && !boxViewInputBorder.IsVisible;
            }
            get
            {
                return borderType;
            }
        }

        public Boolean AutoSize
        {
            set
            {
                // True lets the editor grow as the text changes, and false fixes its height. The
                // property has no getter.
                editor.AutoSize = value == true ? EditorAutoSizeOption.TextChanges : EditorAutoSizeOption.Disabled;
            }
        }

        public CaptionPositions CaptionPosition
        {
            get => captionPosition;
            set
            {
                // A repeated value is re-applied only while the base class reports the control as
                // not yet rendered.
                if (captionPosition != value || !isRendered)
                {
                    captionPosition = value;

                    // Left and Right rebuild the layout here, while Top and Bottom are passed to
                    // the base class setter.
                    if (captionPosition == CaptionPositions.Left || captionPosition == CaptionPositions.Right)
                    {
                        RenderByCaptionPosition();
                    }
                    if (captionPosition == CaptionPositions.Top || captionPosition == CaptionPositions.Bottom)
                    {
                        base.CaptionPosition = captionPosition;
                    }
                }
            }
        }

        public String AccessibilityID
        {
            get => editor.AccessibilityID;
            set => editor.AccessibilityID = value;
        }

        public talrarelEditor()
        {
            // Created first because the theme defaults below go through setters that dereference
            // editor.
            editor = new talrarelBaseEditor();

            editor.VerticalOptions = LayoutOptions.FillAndExpand;
            editor.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Focus changes on the inner editor are re-raised through RaiseEvent as the control's
            // own Focused and Unfocused events.
            editor.Focused += (object o, FocusEventArgs e) => { RaiseEvent(o, e, talrarelBaseInputEvents.Focused); };
            editor.Unfocused += (object o, FocusEventArgs e) => { RaiseEvent(o, e, talrarelBaseInputEvents.Unfocused); };
            editor.TextChanged += TextChanged;

            // Theme defaults apply only when theming is enabled, and each setting is used only if
            // it is non-blank, turned into its enum by Util.GetEnum.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.BorderType))
                {
                    BorderType = Util.GetEnum<BorderTypes>(Theme.talrarelStyle.Input.DefaultValues.BorderType);
                }

                if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment))
                {
                    HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment);
                }

                if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition))
                {
                    CaptionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition);
                }
            }

            // Sets the inner editor directly, so the colour and caption-tap changes of the
            // IsEnabled property are not applied here.
            editor.IsEnabled = !RenderAsReadOnly;
            // The editor joins the visual tree only at this point.
            input.Children.Add(editor);

            // Repeats the Left/Right layout for a position that never went through the setter,
            // such as the field's default value when theming is off.
            if (captionPosition == CaptionPositions.Left || captionPosition == CaptionPositions.Right)
            {
                RenderByCaptionPosition();
            }

            // Tapping the caption moves focus to the editor.
            captionTapped = new TapGestureRecognizer();
            captionTapped.Tapped += (a, c) =>
            {
                editor.Focus();
            };
            CaptionLabelLayout.GestureRecognizers.Add(captionTapped);
        }
        /// <summary>
        /// Replaces the base layout with a one-row grid that holds the caption layout and the input
        /// layout side by side. Callers invoke it only for Left or Right, because any other
        /// position would add a grid with no columns or children.
        /// </summary>
        private void RenderByCaptionPosition()
        {
            layoutMaster.Children.Clear();

            var masterGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            masterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            masterGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            input.HorizontalOptions = LayoutOptions.FillAndExpand;
            input.VerticalOptions = LayoutOptions.FillAndExpand;

            if (captionPosition == CaptionPositions.Left)
            {
                // For Left, the caption column sizes to its content and the input takes the
                // remaining width.
                masterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                masterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                masterGrid.Children.Add(layoutLabel, 0, 0);
                masterGrid.Children.Add(layoutInput, 1, 0);
            }
            else if (CaptionPosition == CaptionPositions.Right)
            {
                // For Right, the input column takes the remaining width and the caption is aligned
                // to the far edge of its auto-sized column.
                labelCaption.HorizontalOptions = LayoutOptions.End;

                masterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                masterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                masterGrid.Children.Add(layoutInput, 0, 0);
                masterGrid.Children.Add(layoutLabel, 1, 0);
            }

            layoutMaster.Children.Add(masterGrid);
        }

        /// <summary>
        /// Handles every edit of the inner editor and is also overridable by subclasses.
        /// </summary>
        public virtual void TextChanged(object sender, TextChangedEventArgs e)
        {
            ValueChangedEventArgs args = new ValueChangedEventArgs();
            // Null old or new text is reported as the empty string.
            args.oValue = e.OldTextValue == null ? "" : e.OldTextValue;
            args.nValue = e.NewTextValue == null ? "" : e.NewTextValue;
            RaiseEvent(sender, args, talrarelBaseInputEvents.ValueChanged);

            // Errors are rebuilt on each change, so shortening an over-length text clears its
            // message.
            errorMessages.Clear();
            
            inputValue = editor.Text;

            // Copies the edit into the bindable Text so that bindings see user typing, and
            // OnTextChanged then writes the same string back to the editor.
            Text = editor.Text;

            // Example: with MaxLength 5 and the text "abcdef" (length 6), inputValue becomes the
            // ~INVALID~ marker and the message "<Caption> cannot have more than 5 characters." is
            // added. The editor still shows all six characters because nothing trims the text.
            if (MaxLength > 0 && inputValue != null && inputValue.Length > MaxLength)
            {
                inputValue = "~INVALID~";

                errorMessages.Add(Caption + " cannot have more than " + MaxLength + " characters.");
            }
        }
    }
}
