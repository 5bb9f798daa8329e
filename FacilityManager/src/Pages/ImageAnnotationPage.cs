/*
 * Shows an attachment image on a SkiaSharp canvas and lets the user draw freehand strokes, place
 * text, and move the image or text boxes by touch, then flattens the result into the attachment
 * and uploads it. The constructor decodes the Base64 image and builds three view groups: the
 * canvas with its button row, a color, opacity and width picker overlay, and a text entry overlay,
 * and OnSizeAllocated mounts the picker and text layouts in a portrait or landscape frame. Canvas
 * touches pass through OnImageTouch, which grows strokes or forwards the touch to a text box or to
 * the image transform item, and each committed annotation is pushed on Operations, the stack
 * shared by the undo and redo buttons and by both renderers. The picker edits only the Temp fields
 * until its OK button copies them to the current values. Save redraws Operations onto a full-size
 * bitmap, encodes it as JPEG and raises ImageUpdated unless the server asks for a new login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Xamarin.Forms;

using TALRAREL.Mobile.Views;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

using TouchTracking;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Interfaces;
using FacilityManager.DAL;

namespace FacilityManager.Pages
{
    /// <summary>
    /// Editor page; callers subscribe to ImageUpdated to receive the edited attachment once Save
    /// has finished.
    /// </summary>
    public class ImageAnnotationPage : talrarelBaseContentPage
    {
        TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// The theme stylesheet is fetched on first use and cached in _talrarelStyle; the Info and
        /// DisabledText colors used for buttons come from it.
        /// </summary>
        TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet talrarelStyle => _talrarelStyle ?? (_talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle);

        /// <summary>
        /// Kept as a field so Save can disable it while the bitmap is rendered and uploaded, which
        /// blocks a second tap from starting another save.
        /// </summary>
        private ToolbarItem SaveButton;
        /// <summary>
        /// Raised by Save with the same Attachment object that came into the constructor, after its
        /// Data has been replaced by the edited image.
        /// </summary>
        public event EventHandler<ImageUpdatedEventArgs> ImageUpdated;

        /// <summary>
        /// Builds the whole page before it is shown; the order of the three initializers matters
        /// because the text OK handler uses Paint, which InitializePaletteView creates, and all of
        /// them add to BaseGrid or use buttons created in InitializeBaseView.
        /// </summary>
        public ImageAnnotationPage(Attachment originalImage) : base(0L, "", "")
        {
            try
            {
                ActualImage = originalImage;
                // The attachment stores its image as Base64 text, so it is turned back into bytes
                // and decoded into the bitmap that every paint and Save draw from.
                ImageBitmap = SKBitmap.Decode(Convert.FromBase64String(ActualImage.Data));
                InitializeBaseView();
                InitializePaletteView();
                InitializeTextInputView();

                // Each flag makes one paint handler run its one-time setup on its first paint,
                // when the real pixel sizes of the canvases are known; the handlers clear the
                // flags.
                ImageInit = true;
                PaletteInit = true;
                AlphaInit = true;
                WidthInit = true;

                // BaseGrid is a single-cell root so that the palette and text overlays, when added
                // later, stack on top of BaseLayout and cover it.
                Content = BaseGrid;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates the image canvas, the toolbar save item, the five tool buttons with their
        /// handlers, and the grids that hold them, ending with BaseGrid.
        /// </summary>
        private void InitializeBaseView()
        {
            ImageCanvas = new SKCanvasView();
            // Every InvalidateSurface call on ImageCanvas leads back to OnCanvasViewPaintSurface,
            // which redraws the image and all annotations from scratch.
            ImageCanvas.PaintSurface += OnCanvasViewPaintSurface;

            SaveButton = new ToolbarItem()
            {
                Text = LocalizationResources.Locale.save,
                Command = new Command(Save),
            };
            ToolbarItems.Add(SaveButton);

            //Set up the lower button row
            UndoButton = new talrarelButton()
            {
                Text = "\uf0e2",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DisabledText),
                IsEnabled = false,
                FontSize = 24,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Undo and redo start disabled with the disabled text color because both stacks are
            // empty until the first annotation is committed.
            RedoButton = new talrarelButton()
            {
                Text = "\uf01e",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DisabledText),
                IsEnabled = false,
                FontSize = 24,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            BrushButton = new talrarelButton()
            {
                Text = "\uf1fc",
                TextColor = Color.Black,
                FontSize = 24,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            TextButton = new talrarelButton()
            {
                Text = IconSet.md_Text_Fields.GetDescription().ToString(),
                TextColor = Color.Black,
                FontSize = 28,
                FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            PaletteButton = new talrarelButton()
            {
                Text = IconSet.md_Format_Color_Fill.GetDescription().ToString(),
                TextColor = Color.Black,
                FontSize = 28,
                FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Moves the newest annotation from Operations to RedoOperations; the renderers only
            // walk Operations, so the item vanishes on the next paint.
            UndoButton.Clicked += (sender, e) =>
            {
                // Pop throws on an empty stack; the button is disabled as soon as Operations
                // empties below and is enabled only after something is pushed, which keeps this
                // call safe from that.
                RedoOperations.Push(Operations.Pop());
                if (Operations.Count == 0)
                {
                    ToggleButton(UndoButton, false);
                }
                if (!RedoButton.IsEnabled)
                {
                    ToggleButton(RedoButton, true);
                }
                // Forces a repaint so the removed annotation is no longer drawn.
                ImageCanvas.InvalidateSurface();
            };
            // The reverse of undo: the newest undone item returns to Operations and is drawn
            // again.
            RedoButton.Clicked += (sender, e) =>
            {
                Operations.Push(RedoOperations.Pop());
                if (RedoOperations.Count == 0)
                {
                    ToggleButton(RedoButton, false);
                }
                if (!UndoButton.IsEnabled)
                {
                    ToggleButton(UndoButton, true);
                }
                ImageCanvas.InvalidateSurface();
            };
            // Brush mode decides what OnImageTouch does with a touch: on, touches draw strokes;
            // off, they move text boxes or the image itself.
            BrushButton.Clicked += (sender, e) =>
            {
                BrushEnabled = !BrushEnabled;
                if (BrushEnabled)
                {
                    BrushButton.TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info);
                }
                else
                {
                    BrushButton.TextColor = Color.Black;
                }
            };
            // Opening the text dialog only adds the overlay to BaseGrid; the dialog layout inside
            // it was mounted by OnSizeAllocated for the current orientation.
            TextButton.Clicked += (sender, e) =>
            {
                BaseGrid.Children.Add(TextInputOverlay);
            };
            PaletteButton.Clicked += (sender, e) =>
            {
                // The overlay carries the picker layout; its Temp values stay as they were last
                // left by OK or Cancel.
                BaseGrid.Children.Add(PaletteOverlay);
            };

            //StackLayout
            ButtonStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.White,
                Children = {
                    UndoButton,
                    RedoButton,
                    BrushButton,
                    TextButton,
                    PaletteButton
                }
            };

            //Main Layout
            BaseLayout = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Color.Black
            };

            //Add children to main layout
            BaseLayout.Children.Add(ImageCanvas, 0, 0);
            // The canvas takes the star row and fills all space left over after the auto-height
            // button row at the bottom.
            BaseLayout.Children.Add(ButtonStack, 0, 1);

            //Add Touch Effect to canvas
            var canvasTouchEffect = new TouchEffect();
            // The touch effect reports positions in the canvas view's device-independent units;
            // OnImageTouch turns them into canvas pixels and then into image pixels.
            canvasTouchEffect.TouchAction += OnImageTouch;
            // With Capture on, a touch keeps being reported to this handler after it leaves the
            // image area, which is what lets the out-of-bounds branch of OnImageTouch finish
            // strokes and drags.
            canvasTouchEffect.Capture = true;
            ImageCanvas.Effects.Add(canvasTouchEffect);

            // Root grid with one star cell; BaseLayout fills it and the overlays are later added
            // to the same cell.
            BaseGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                }
            };
            BaseGrid.Children.Add(BaseLayout, 0, 0);
        }

        /// <summary>
        /// Builds the color picker: two orientation frames, the dialog layout, the shared drawing
        /// Paint, three canvases for hue square, opacity slider and width slider, and the OK and
        /// Cancel logic between Temp and current values.
        /// </summary>
        private void InitializePaletteView()
        {
            //Initialize palette views
            LandscapeSizedPalette = new Grid
            {
                BackgroundColor = Color.FromHex("88444444"),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            // Portrait frame: 1:4:1 columns give the centre cell two thirds of the width, and
            // equal rows give it a third of the height.
            PortraitSizedPalette = new Grid
            {
                BackgroundColor = Color.FromHex("88444444"),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            // Four equal columns let Cancel sit in the first and OK in the last; row 0 holds the
            // picker and row 1 sizes to the buttons.
            PaletteLayout = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                BackgroundColor = Color.White
            };

            //Initialize colors
            CurrentColor = SKColors.Black;
            // Opacity starts fully opaque in both the pending and the committed value.
            TempAlpha = 0xff;
            CurrentAlpha = 0xff;

            //Initialize paint
            Paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Black.WithAlpha(CurrentAlpha),
                StrokeWidth = CurrentStroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            };

            //Initialize canvas views
            Palette = new SKCanvasView();
            AlphaSlider = new SKCanvasView();
            WidthSlider = new SKCanvasView();

            Palette.PaintSurface += OnPalettePaintSurface;
            AlphaSlider.PaintSurface += OnAlphaSliderPaintSurface;
            // Each slider redraws itself from the Temp touch positions, and the palette's paint
            // handler invalidates both sliders after choosing a new TempColor.
            WidthSlider.PaintSurface += OnWidthSliderPaintSurface;

            //Bitmap creation
            using (SKBitmap bitmap = new SKBitmap(20, 20))
            using (SKCanvas canvas = new SKCanvas(bitmap))
            using (SKPaint paint = new SKPaint())
            {
                // A 20 by 20 tile with grey squares in two opposite 10 by 10 quarters on white;
                // repeated by the alpha slider's shader it gives a checkerboard that shows through
                // transparent colors.
                paint.Color = new SKColor(0xCC, 0xCC, 0xCC);
                canvas.Clear(SKColors.White);
                canvas.DrawRect(new SKRect(0, 0, 10, 10), paint);
                canvas.DrawRect(new SKRect(10, 10, 20, 20), paint);
                // A copy is kept because the bitmap in the using block is disposed when the block
                // ends.
                AlphaTileTemplate = bitmap.Copy();
            }

            //Initialize view layout
            talrarelButton OKButton = new talrarelButton()
            {
                Text = LocalizationResources.Locale.ok,
                FontSize = 16,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
            };
            talrarelButton CancelButton = new talrarelButton()
            {
                Text = LocalizationResources.Locale.cancel,
                FontSize = 16,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
            };
            // Commits the picker: every Temp value becomes the current value, the chosen color
            // takes the chosen opacity, and the palette button's icon shows the new color as a
            // preview.
            OKButton.Clicked += (s, e) =>
            {
                PaletteTouchPosition.X = TempPaletteTouchPosition.X;
                PaletteTouchPosition.Y = TempPaletteTouchPosition.Y;
                PaletteSize = TempPaletteSize;
                CurrentAlpha = TempAlpha;
                AlphaTouchPosition.X = TempAlphaTouchPosition.X;
                AlphaTouchPosition.Y = TempAlphaTouchPosition.Y;
                // TempColor is read from the hue square's pixels, and the opacity is applied only
                // here, so CurrentColor carries both.
                CurrentColor = TempColor.WithAlpha(CurrentAlpha);
                PaletteButton.TextColor = CurrentColor.ToFormsColor();
                CurrentStroke = TempStroke;
                WidthTouchPosition.X = TempWidthTouchPosition.X;
                WidthTouchPosition.Y = TempWidthTouchPosition.Y;
                BaseGrid.Children.Remove(PaletteOverlay);
            };
            // Discards the pending choice by copying the committed touch positions back into the
            // Temp positions; the colors, opacity and width derived from them are recomputed when
            // the picker views next paint.
            CancelButton.Clicked += (s, e) =>
            {
                TempPaletteTouchPosition.X = PaletteTouchPosition.X;
                TempPaletteTouchPosition.Y = PaletteTouchPosition.Y;
                TempAlphaTouchPosition.X = AlphaTouchPosition.X;
                TempAlphaTouchPosition.Y = AlphaTouchPosition.Y;
                TempWidthTouchPosition.X = WidthTouchPosition.X;
                TempWidthTouchPosition.Y = WidthTouchPosition.Y;
                BaseGrid.Children.Remove(PaletteOverlay);
            };

            // The hue square takes 8 of 9 parts of the width next to the opacity slider, and both
            // take 5 of 6 parts of the height above the width slider; OnPaletteTouch relies on
            // this layout to tell the three areas apart.
            var paletteGrid = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(8, GridUnitType.Star) },
                        new ColumnDefinition{ Width = GridLength.Star }
                    },
                RowDefinitions =
                    {
                        new RowDefinition{ Height = new GridLength(5, GridUnitType.Star) },
                        new RowDefinition{ Height = GridLength.Star }
                    },
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = 0,
                Padding = 0
            };
            paletteGrid.Children.Add(Palette, 0, 0);
            paletteGrid.Children.Add(AlphaSlider, 1, 0);
            // The width slider spans both columns of the bottom row, so its left edge lines up
            // with the palette's and touch X needs no offset for it.
            Grid.SetColumnSpan(WidthSlider, 2);
            Grid.SetRow(WidthSlider, 1);
            Grid.SetColumn(WidthSlider, 0);
            paletteGrid.Children.Add(WidthSlider);
            var paletteTouchEffect = new TouchEffect();
            // Attached to the whole grid, so OnPaletteTouch gets positions relative to paletteGrid
            // and compares them against each child's offset inside it.
            paletteTouchEffect.TouchAction += OnPaletteTouch;
            paletteTouchEffect.Capture = true;
            paletteGrid.Effects.Add(paletteTouchEffect);
            // The picker spans all four columns of row 0 in PaletteLayout, above the Cancel and OK
            // buttons.
            Grid.SetColumnSpan(paletteGrid, 4);
            Grid.SetRow(paletteGrid, 0);
            Grid.SetColumn(paletteGrid, 0);
            PaletteLayout.Children.Add(paletteGrid);

            PaletteLayout.Children.Add(CancelButton, 0, 1);
            PaletteLayout.Children.Add(OKButton, 3, 1);

            // Portrait is the default; OnSizeAllocated replaces it with the right frame and adds
            // PaletteLayout to it.
            PaletteOverlay = PortraitSizedPalette;
        }

        /// <summary>
        /// Builds the text entry dialog in the same pattern as the picker: two orientation frames,
        /// a layout with the entry above Cancel and OK, and an OK handler that turns the text into
        /// an annotation.
        /// </summary>
        private void InitializeTextInputView()
        {
            //Grids
            LandscapeSizedTextInput = new Grid
            {
                BackgroundColor = Color.FromHex("88444444"),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            // Portrait frame: 1:4:1 columns and 2:1:2 rows put a wide, short dialog in the middle
            // of the screen.
            PortraitSizedTextInput = new Grid
            {
                BackgroundColor = Color.FromHex("88444444"),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) }
                }
            };
            TextInputLayout = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                BackgroundColor = Color.White
            };

            TextInput = new talrarelEntry
            {
                FontSize = 16,
                Padding = 10,
                Margin = 0,
                InputType = talrarelEntry.talrarelInputType.Text,
                Placeholder = "Enter text"
            };

            //Confirmation layout
            talrarelButton OKButton = new talrarelButton()
            {
                Text = LocalizationResources.Locale.ok,
                FontSize = 16,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
            };
            talrarelButton CancelButton = new talrarelButton()
            {
                Text = LocalizationResources.Locale.cancel,
                FontSize = 16,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
            };
            // Creates a text annotation sized to half the image width and centred on the image,
            // then records it for undo; blank or whitespace input adds nothing but still closes
            // the dialog.
            OKButton.Clicked += (s, e) =>
            {
                if (!string.IsNullOrWhiteSpace(TextInput.Text))
                {
                    SKRect bounds = new SKRect();
                    // Width of the text at the paint's present TextSize, used as a reference for
                    // scaling.
                    float widthRatio = Paint.MeasureText(TextInput.Text);
                    // Text width grows in proportion to text size, so scaling by target width over
                    // measured width hits the target; for example size 12 giving width 60 on a
                    // 4000 pixel wide image becomes 0.5 * 4000 * 12 / 60 = 400, about 2000 pixels
                    // wide. The new size stays on Paint, but since the formula is relative the
                    // next text box is still sized correctly.
                    Paint.TextSize = (0.5f * ImageBitmap.Width * Paint.TextSize) / widthRatio;
                    float width = Paint.MeasureText(TextInput.Text, ref bounds);
                    float height = Paint.TextSize;
                    // The box is centred in image pixel coordinates with the text size as its
                    // height; for a 3000 pixel tall image and size 400, top is 1300 and bottom
                    // 1700.
                    bounds.Top = (ImageBitmap.Height / 2) - (height / 2);
                    bounds.Left = (ImageBitmap.Width / 2) - (width / 2);
                    bounds.Bottom = bounds.Top + height;
                    bounds.Right = bounds.Left + width;
                    // The box gets the current color and stroke and the image bounds at creation;
                    // Save later compares these bounds with the bitmap size to decide whether to
                    // rescale the box.
                    AnnotationTextBox obj = new AnnotationTextBox(TextInput.Text, Paint.TextSize, bounds, CurrentColor, ImageBounds, CurrentStroke);
                    // TextBoxes is the list OnImageTouch hit-tests when brush mode is off, which
                    // is what lets this box be dragged afterwards.
                    TextBoxes.Add(obj);
                    ImageCanvas.InvalidateSurface();

                    TextInput.Text = "";
                    // Pushing onto Operations is what gets the box drawn and saved; a new edit
                    // makes any undone items unreachable, so the redo stack is cleared below.
                    Operations.Push(obj);
                    if (!UndoButton.IsEnabled)
                    {
                        ToggleButton(UndoButton, true);
                    }
                    if (RedoButton.IsEnabled)
                    {
                        RedoOperations.Clear();
                        ToggleButton(RedoButton, false);
                    }
                }
                BaseGrid.Children.Remove(TextInputOverlay);
            };
            CancelButton.Clicked += (s, e) =>
            {
                BaseGrid.Children.Remove(TextInputOverlay);
            };

            // The entry spans all four columns of row 0, with Cancel and OK below it in the first
            // and last columns.
            TextInputLayout.Children.Add(TextInput);
            Grid.SetColumnSpan(TextInput, 4);
            Grid.SetRow(TextInput, 0);
            Grid.SetColumn(TextInput, 0);
            TextInputLayout.Children.Add(CancelButton, 0, 1);
            TextInputLayout.Children.Add(OKButton, 3, 1);

            // Portrait is the default until OnSizeAllocated picks the frame for the real page size
            // and mounts TextInputLayout in it.
            TextInputOverlay = PortraitSizedTextInput;
        }

        /// <summary>
        /// Picks the portrait or landscape frames for both dialogs whenever the page size changes,
        /// mounts each dialog layout in the centre cell of its frame, and puts back any dialog that
        /// was open so a rotation doesn't close it.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The layout pass can run many times with the same size; this check limits the frame
            // swap to real size changes.
            if (PageWidth != width || PageHeight != height)
            {
                PageWidth = width;
                PageHeight = height;
                bool paletteShowing = false;
                bool textShowing = false;
                // The open frame must come off BaseGrid before the PaletteOverlay field is pointed
                // at the other frame, or the old one would stay on screen with no field left to
                // remove it.
                if (BaseGrid.Children.Contains(PaletteOverlay))
                {
                    BaseGrid.Children.Remove(PaletteOverlay);
                    paletteShowing = true;
                }
                if (BaseGrid.Children.Contains(TextInputOverlay))
                {
                    BaseGrid.Children.Remove(TextInputOverlay);
                    textShowing = true;
                }
                // A square page counts as portrait.
                if (height >= width)
                {
                    PaletteOverlay = PortraitSizedPalette;
                    TextInputOverlay = PortraitSizedTextInput;
                }
                else
                {
                    PaletteOverlay = LandscapeSizedPalette;
                    TextInputOverlay = LandscapeSizedTextInput;
                }
                // Cell (1, 1) is the centre of the 3 by 3 frame, so the dialog is surrounded by
                // the frame's backdrop on every side.
                PaletteOverlay.Children.Add(PaletteLayout, 1, 1);
                TextInputOverlay.Children.Add(TextInputLayout, 1, 1);
                if (paletteShowing)
                {
                    BaseGrid.Children.Add(PaletteOverlay);
                }
                if (textShowing)
                {
                    BaseGrid.Children.Add(TextInputOverlay);
                }
            }
        }

        /// <summary>
        /// Routes a canvas touch by the touch id: in brush mode it starts, extends and commits
        /// strokes; otherwise it drags the topmost text box under the finger or forwards the touch
        /// to the image transform item; a touch that wanders off the image ends whatever it was
        /// doing.
        /// </summary>
        void OnImageTouch(object sender, TouchActionEventArgs args)
        {
            // Converts view units to canvas pixels; for a canvas 1080 pixels wide in a 360 unit
            // wide view the factor is 3, so a touch at (100, 50) becomes (300, 150).
            float adjustScreenToContentRatio = Math.Min(ImageCanvas.CanvasSize.Width / (float)ImageCanvas.Width, ImageCanvas.CanvasSize.Height / (float)ImageCanvas.Height);
            SKPoint location = new SKPoint((float)args.Location.X * adjustScreenToContentRatio, (float)args.Location.Y * adjustScreenToContentRatio);
            // Undoing the image matrix turns a canvas pixel into a pixel of the original bitmap;
            // strokes and text boxes are stored in these coordinates so they stay attached to the
            // image under any pan or zoom.
            SKPoint imgLocation = ImageTransformManager.Matrix.Invert().MapPoint(location);
            // The bounds test uses the canvas point; it maps the point back through the image
            // matrix and checks it against ImageBounds.
            if (PointInImageBounds(location))
            {
                if (BrushEnabled)
                {
                    switch (args.Type)
                    {
                        case TouchActionType.Pressed:
                            // InProgressPaths is keyed by touch id, so several fingers can each
                            // draw their own stroke at the same time.
                            if (!InProgressPaths.ContainsKey(args.Id))
                            {
                                SKPath path = new SKPath();
                                path.MoveTo(imgLocation);
                                // The stroke keeps the color and width in force when it began,
                                // along with the image bounds used later by Save.
                                InProgressPaths.Add(args.Id, new AnnotationPath(path, CurrentColor, ImageBounds, CurrentStroke));
                                ImageCanvas.InvalidateSurface();
                            }
                            break;
                        case TouchActionType.Moved:
                            if (InProgressPaths.ContainsKey(args.Id))
                            {
                                // Moves for ids with no open stroke are ignored, such as a finger
                                // that went down outside the image and slid in.
                                InProgressPaths[args.Id].Path.LineTo(imgLocation);
                                ImageCanvas.InvalidateSurface();
                            }
                            break;
                        // Release and cancel both commit the stroke, so a cancelled touch keeps
                        // what was already drawn.
                        case TouchActionType.Released:
                        case TouchActionType.Cancelled:
                            if (InProgressPaths.ContainsKey(args.Id))
                            {
                                // Committing moves the path from the in-progress map to
                                // Operations, where the renderer draws it with its own color and
                                // width instead of the current ones.
                                AnnotationPath toAdd = InProgressPaths[args.Id];
                                Paths.Add(toAdd);
                                Operations.Push(toAdd);
                                if (!UndoButton.IsEnabled)
                                {
                                    ToggleButton(UndoButton, true);
                                }
                                if (RedoButton.IsEnabled)
                                {
                                    ToggleButton(RedoButton, false);
                                }
                                InProgressPaths.Remove(args.Id);
                                ImageCanvas.InvalidateSurface();
                            }
                            break;
                    };
                    // Any brush touch inside the image empties the redo stack once it holds items,
                    // so undone items can't be redone after drawing resumes.
                    if (RedoOperations.Count > 0)
                    {
                        RedoOperations.Clear();
                        ToggleButton(RedoButton, false);
                    }
                }
                else
                {
                    switch (args.Type)
                    {
                        case TouchActionType.Pressed:
                            bool didStartMove = false;
                            // Walks from the newest text box back to the oldest, so when boxes
                            // overlap the one drawn on top takes the touch.
                            for (int i = TextBoxes.Count - 1; i >= 0; i--)
                            {
                                AnnotationTextBox obj = TextBoxes[i];
                                if (obj.HitTest(imgLocation, ImageBounds))
                                {
                                    // From here on, moves and the release of this touch id go to
                                    // this text box rather than to the image.
                                    MovingTextBoxes.Add(args.Id, obj);
                                    obj.ProcessTouchEvent(args.Id, args.Type, imgLocation);
                                    ImageCanvas.InvalidateSurface();
                                    didStartMove = true;
                                    break;
                                }
                            }
                            if (!didStartMove)
                            {
                                // The transform item gets the canvas pixel point rather than the
                                // image point, because its matrix maps image space to canvas
                                // pixels.
                                ImageTransformManager.ProcessTouchEvent(args.Id, args.Type, location);
                                // ImageTouchPoints marks which ids belong to the image so that
                                // later moves and releases are forwarded only for touches the
                                // image saw start.
                                if (!ImageTouchPoints.ContainsKey(args.Id))
                                {
                                    ImageTouchPoints.Add(args.Id, location);
                                }
                                ImageCanvas.InvalidateSurface();
                            }
                            break;
                        case TouchActionType.Moved:
                            // A text box claim is checked first; an id is in at most one of the
                            // two maps because Pressed adds it to just one.
                            if (MovingTextBoxes.ContainsKey(args.Id))
                            {
                                MovingTextBoxes[args.Id].ProcessTouchEvent(args.Id, args.Type, imgLocation);
                                ImageCanvas.InvalidateSurface();
                            }
                            else if (ImageTouchPoints.ContainsKey(args.Id))
                            {
                                ImageTransformManager.ProcessTouchEvent(args.Id, args.Type, location);
                                ImageCanvas.InvalidateSurface();
                            }
                            break;
                        case TouchActionType.Released:
                        case TouchActionType.Cancelled:
                            // The release is passed on before the id is dropped so the text box or
                            // transform item can finish its own handling of the touch.
                            if (MovingTextBoxes.ContainsKey(args.Id))
                            {
                                MovingTextBoxes[args.Id].ProcessTouchEvent(args.Id, args.Type, imgLocation);
                                MovingTextBoxes.Remove(args.Id);
                                ImageCanvas.InvalidateSurface();
                            }
                            else if (ImageTouchPoints.ContainsKey(args.Id))
                            {
                                ImageTransformManager.ProcessTouchEvent(args.Id, args.Type, location);
                                ImageTouchPoints.Remove(args.Id);
                                ImageCanvas.InvalidateSurface();
                            }
                            break;
                    }
                }
            }
            else
            {
                // Leaving the image ends the touch early: an open stroke is committed as drawn so
                // far, and drags of text boxes or the image are closed with a synthetic Released
                // event.
                if (InProgressPaths.ContainsKey(args.Id))
                {
                    AnnotationPath toAdd = InProgressPaths[args.Id];
                    Paths.Add(toAdd);
                    Operations.Push(toAdd);
                    if (!UndoButton.IsEnabled)
                    {
                        ToggleButton(UndoButton, true);
                    }
                    if (RedoButton.IsEnabled)
                    {
                        ToggleButton(RedoButton, false);
                    }
                    InProgressPaths.Remove(args.Id);
                    ImageCanvas.InvalidateSurface();
                }
                if (MovingTextBoxes.ContainsKey(args.Id))
                {
                    // The type is forced to Released because the real event may still be a move
                    // while the finger is outside the image.
                    MovingTextBoxes[args.Id].ProcessTouchEvent(args.Id, TouchActionType.Released, imgLocation);
                    MovingTextBoxes.Remove(args.Id);
                    ImageCanvas.InvalidateSurface();
                }
                if (ImageTouchPoints.ContainsKey(args.Id))
                {
                    ImageTransformManager.ProcessTouchEvent(args.Id, TouchActionType.Released, location);
                    ImageTouchPoints.Remove(args.Id);
                    ImageCanvas.InvalidateSurface();
                }
            }
        }

        /// <summary>
        /// Works out which of the three picker areas a touch falls in and updates only the matching
        /// Temp position, leaving committed values to the OK button; touches in the gaps between
        /// areas are ignored.
        /// </summary>
        void OnPaletteTouch(object sender, TouchActionEventArgs args)
        {
            double X = args.Location.X;
            double Y = args.Location.Y;
            // Matches the square drawn by OnPalettePaintSurface, from 5 to 95 percent across and
            // 20 to 90 percent down; for a 300 by 250 unit palette that is X 15 to 285 and Y 50 to
            // 225.
            if (X <= Palette.Width * 0.95F && X >= PaletteSideMargin && Y <= Palette.Height * 0.9F && Y >= Palette.Height * 0.2F)
            {
                TempPaletteTouchPosition.X = X;
                TempPaletteTouchPosition.Y = Y;
                // Recording the size at touch time lets the paint handler rescale the marker if
                // the palette is resized before the next touch.
                PaletteSize = new Point(Palette.Width, Palette.Height);
                Palette.InvalidateSurface();
            }
            else if (X <= (Palette.Width + AlphaSlider.Width * 0.8F) && X >= (Palette.Width + AlphaSlider.Width * 0.2F) && Y <= AlphaSlider.Height * 0.9F && Y >= AlphaSlider.Height * 0.2F)
            {
                // The opacity slider sits to the right of the palette, so its band runs from 20 to
                // 80 percent of its own width past Palette.Width; only Y matters for the value
                // chosen.
                TempAlphaTouchPosition.X = X;
                TempAlphaTouchPosition.Y = Y;
                AlphaSlider.InvalidateSurface();
            }
            else if (X <= (WidthSlider.Width - PaletteSideMargin) && X >= PaletteSideMargin && Y <= (Palette.Height + WidthSlider.Height * 0.75F) && Y >= (Palette.Height + WidthSlider.Height * 0.25F))
            {
                // The width slider sits below the palette, hence the Palette.Height offset; only
                // the middle half of its height takes touches, and only X matters for the width.
                TempWidthTouchPosition.X = X;
                TempWidthTouchPosition.Y = Y;
                WidthSlider.InvalidateSurface();
            }
        }
        /// <summary>
        /// Redraws the bitmap and every annotation through the image matrix; that matrix combines
        /// the user's pan and zoom with a fit-to-canvas scale and centring offset, and the fit part
        /// is taken out and put back each paint so a canvas size change refits the image without
        /// losing the user's transform.
        /// </summary>
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            SKImageInfo info = args.Info;
            canvas.Clear();

            // Fit scale that shows the whole bitmap; a 4000 by 3000 image on a 1080 by 1920 canvas
            // gives min(0.27, 0.64) = 0.27.
            float ratio = Math.Min(info.Width / (float)ImageBitmap.Width, info.Height / (float)ImageBitmap.Height);
            // On the first paint there is no transform item yet, and PreviousScale is still 0, so
            // skipping this block avoids dividing by it.
            if (ImageTransformManager != null)
            {
                // Removes the centring offset and fit scale applied on the previous paint, leaving
                // only what the user's touches added.
                ImageTransformManager.Matrix.TransX -= PreviousOffset.X;
                ImageTransformManager.Matrix.TransY -= PreviousOffset.Y;
                ImageTransformManager.Matrix = ImageTransformManager.Matrix.PreConcat(SKMatrix.CreateScale(1 / PreviousScale, 1 / PreviousScale));
                // Zoom is limited to between the fit scale and ten times it, both updated for the
                // new canvas size.
                ImageTransformManager.MinScale = ratio;
                ImageTransformManager.MaxScale = ratio * 10;
            }

            // Centres the scaled image; in the example the image becomes 1080 by 810, so the
            // offset is (0, 555).
            PreviousOffset = new SKPoint((info.Width - ratio * ImageBitmap.Width) / 2, (info.Height - ratio * ImageBitmap.Height) / 2);
            PreviousScale = ratio;

            if (ImageInit)
            {
                // Initial brush width is 11 view units expressed in canvas pixels; with 3 pixels
                // per unit that is 33, the same width the width slider gives at its midpoint.
                CurrentStroke = Math.Min(ImageCanvas.CanvasSize.Width / (float)ImageCanvas.Width, ImageCanvas.CanvasSize.Height / (float)ImageCanvas.Height) * 11;
                ImageBounds = new SKRect(0, 0, ImageBitmap.Width, ImageBitmap.Height);
                // ImageBounds is the bitmap in its own pixel space; strokes, text boxes and bounds
                // checks all use this space.
                ImageTransformManager = new AnnotationItem(ImageBounds, ratio, ratio * 10, false, true);
                ImageInit = false;
            }

            // Reapplies the current centring offset and fit scale on top of the user's transform;
            // the scale is pre-concatenated so it acts on image points before the translation.
            ImageTransformManager.Matrix.TransX += PreviousOffset.X;
            ImageTransformManager.Matrix.TransY += PreviousOffset.Y;
            ImageTransformManager.Matrix = ImageTransformManager.Matrix.PreConcat(SKMatrix.CreateScale(ratio, ratio));

            // Drawing into the mapped rectangle places and scales the bitmap exactly as the
            // annotations will be, so they line up with it.
            canvas.DrawBitmap(ImageBitmap, ImageTransformManager.Matrix.MapRect(ImageBounds));

            // A Stack enumerates newest first, so it is reversed to paint oldest first and leave
            // newer annotations on top; undone items sit in RedoOperations and are not drawn.
            foreach (var obj in ((IEnumerable<object>)Operations).Reverse())
            {
                // Operations holds only paths and text boxes, so anything that is not a path is
                // treated as a text box.
                if (typeof(AnnotationPath).IsAssignableFrom(obj.GetType()))
                {
                    AnnotationPath toDraw = obj as AnnotationPath;
                    toDraw.TransformPath = new SKPath(toDraw.Path);
                    toDraw.TransformPath.Transform(ImageTransformManager.Matrix);
                    Paint.Color = toDraw.Color;
                    // The stroke grows with zoom relative to the fit scale; zoomed to twice the
                    // fit size, ScaleX / MinScale is 2 and a 33 pixel stroke draws 66 wide.
                    Paint.StrokeWidth = toDraw.StrokeWidth * (ImageTransformManager.Matrix.ScaleX / ImageTransformManager.MinScale);
                    canvas.DrawPath(toDraw.TransformPath, Paint);
                }
                else
                {
                    // The matrix change is made on a new AnnotationTextBox built from the stored
                    // one, so the stored box's own Matrix field is not reassigned by drawing.
                    AnnotationTextBox toDraw = new AnnotationTextBox(obj as AnnotationTextBox);
                    toDraw.Matrix = toDraw.Matrix.PostConcat(ImageTransformManager.Matrix);
                    toDraw.Paint(canvas, Paint);
                }
            }

            // Strokes still being drawn use the current color and width, scaled for zoom in the
            // same way as committed ones.
            Paint.Color = CurrentColor;
            Paint.StrokeWidth = CurrentStroke * (ImageTransformManager.Matrix.ScaleX / ImageTransformManager.MinScale);
            foreach (AnnotationPath path in InProgressPaths.Values)
            {
                path.TransformPath = new SKPath(path.Path);
                path.TransformPath.Transform(ImageTransformManager.Matrix);
                canvas.DrawPath(path.TransformPath, Paint);
            }
        }

        /// <summary>
        /// Paints the hue square, reads back the pixel under the Temp marker to set TempColor,
        /// draws the marker, and asks both sliders to repaint because they show TempColor.
        /// </summary>
        void OnPalettePaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            SKImageInfo info = args.Info;
            canvas.Clear();

            using (SKPaint paint = new SKPaint())
            {
                // Canvas pixels per view unit; touch positions are in units and are multiplied by
                // this to address pixels.
                float ratio = info.Width / (float)Palette.Width;
                SKColor[] hueColors = new SKColor[]
                {
                    new SKColor(0xFF, 0x00, 0x00),
                    new SKColor(0xFF, 0xFF, 0x00),
                    new SKColor(0x00, 0xFF, 0x00),
                    new SKColor(0x00, 0xFF, 0xFF),
                    new SKColor(0x00, 0x00, 0xFF),
                    new SKColor(0xFF, 0x00, 0xFF)
                };
                // Laid over the hues from top to bottom, this lightens toward white at the top and
                // darkens toward black at the bottom, with the middle showing the pure hues.
                SKColor[] whiteBlackColors = new SKColor[]
                {
                    SKColors.White,
                    SKColors.Transparent,
                    SKColors.Transparent,
                    SKColors.Black
                };

                //Create a square path
                SKPath pathSquare = new SKPath();
                // The square spans 5 to 95 percent of the width and 20 to 90 percent of the
                // height; OnPaletteTouch accepts touches in the same region.
                SKPoint topLeft = new SKPoint(info.Width * 0.05F, info.Height * 0.2F);
                SKPoint topRight = new SKPoint(info.Width * 0.95F, info.Height * 0.2F);
                SKPoint bottomRight = new SKPoint(info.Width * 0.95F, info.Height * 0.9F);
                SKPoint bottomLeft = new SKPoint(info.Width * 0.05F, info.Height * 0.9F);
                pathSquare.MoveTo(topLeft);
                pathSquare.LineTo(topRight);
                pathSquare.LineTo(bottomRight);
                pathSquare.LineTo(bottomLeft);
                pathSquare.Close();

                //Set the overlay
                paint.Shader = SKShader.CreateLinearGradient(
                                    topLeft,
                                    topRight,
                                    hueColors,
                                    null,
                                    SKShaderTileMode.Clamp);
                // Hues run left to right across the square, repeating the first only through
                // clamping outside it.
                canvas.DrawPath(pathSquare, paint);
                //Darken the color view with a gradient
                paint.Shader = SKShader.CreateLinearGradient(
                                    topLeft,
                                    bottomLeft,
                                    whiteBlackColors,
                                    null,
                                    SKShaderTileMode.Clamp);
                canvas.DrawPath(pathSquare, paint);

                // First paint only: the marker starts one unit inside the bottom-right corner,
                // where the vertical gradient ends in black, matching the black starting
                // CurrentColor, and the side margin is stored in view units, for example 15 for a
                // 300 unit palette.
                if (PaletteInit)
                {
                    TempPaletteTouchPosition = new Point(bottomRight.X * (1 / ratio) - 1, bottomRight.Y * (1 / ratio) - 1);
                    PaletteTouchPosition = TempPaletteTouchPosition;
                    PaletteSize = new Point(Palette.Width, Palette.Height);
                    PaletteSideMargin = topLeft.X * (1 / ratio);
                    PaletteInit = false;
                }
                float tempRatioX = ratio, tempRatioY = ratio;
                // If the palette changed size in both dimensions since the last touch, the stored
                // position is scaled by new size over old for this paint so the marker stays at
                // the same relative spot; going from 300 to 500 units wide multiplies X by 500 /
                // 300.
                if (TempPaletteSize.X != Palette.Width || TempPaletteSize.Y != Palette.Height)
                {
                    if (PaletteSize.X != Palette.Width && PaletteSize.Y != Palette.Height)
                    {
                        tempRatioX *= (float)(Palette.Width / TempPaletteSize.X);
                        tempRatioY *= (float)(Palette.Height / TempPaletteSize.Y);
                    }
                }
                using (SKBitmap bitmap = new SKBitmap(info))
                {
                    IntPtr p = bitmap.GetPixels();
                    // Reads the surface starting at the marker's pixel into a full-size bitmap, so
                    // the bitmap's first pixel is the color just painted under the marker.
                    args.Surface.ReadPixels(info, p, info.RowBytes, (int)(TempPaletteTouchPosition.X * tempRatioX), (int)(TempPaletteTouchPosition.Y * tempRatioY));
                    // The color is read from the pixels, not computed, so it reflects both
                    // gradients exactly as drawn.
                    TempColor = bitmap.GetPixel(0, 0);
                }
                //Draw the selection circle
                using (SKPaint paint2 = new SKPaint())
                {
                    paint2.Style = SKPaintStyle.Fill;
                    paint2.Color = SKColors.White;
                    paint2.IsAntialias = true;
                    // Radii are in view units scaled to pixels; the 5 unit white ring around a 3
                    // unit dot in the chosen color keeps the marker visible on any hue.
                    float radiusOuter = 5 * ratio;
                    canvas.DrawCircle((float)(TempPaletteTouchPosition.X * tempRatioX), (float)(TempPaletteTouchPosition.Y * tempRatioY), radiusOuter, paint2);
                    paint2.Color = TempColor;
                    float radiusInner = 3 * ratio;
                    canvas.DrawCircle((float)(TempPaletteTouchPosition.X * tempRatioX), (float)(TempPaletteTouchPosition.Y * tempRatioY), radiusInner, paint2);
                }
                // Stored so the next paint can tell whether the palette has been resized since
                // this one.
                TempPaletteSize = new Point(Palette.Width, Palette.Height);
                AlphaSlider.InvalidateSurface();
                WidthSlider.InvalidateSurface();
            }
        }

        /// <summary>
        /// Paints the opacity slider: a checkerboard under a gradient of TempColor fading to
        /// transparent, plus a thumb previewing the color at the pending opacity, which is computed
        /// here from the thumb's height.
        /// </summary>
        void OnAlphaSliderPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            canvas.Clear();
            SKColor[] shaderColors = new SKColor[]
            {
                TempColor,
                SKColors.Transparent
            };

            if (AlphaInit)
            {
                // First paint only: the thumb starts at the top edge of the slider, which gives
                // full opacity.
                TempAlphaTouchPosition = new Point(0, AlphaSlider.Height * 0.2F);
                AlphaTouchPosition = TempAlphaTouchPosition;
                AlphaInit = false;
            }

            int leftMargin = 10;
            float topSlider = info.Height * 0.2F;
            float rightSlider = info.Width - PaletteSideMargin;
            float bottomSlider = info.Height * 0.9F;
            SKRect rectSlider = new SKRect(leftMargin, topSlider, rightSlider, bottomSlider);
            // Converts the touch Y from view units to slider pixels.
            float touchPosition = (float)(TempAlphaTouchPosition.Y * ((float)info.Height / AlphaSlider.Height));
            SKRect rectThumb = new SKRect(leftMargin - 5, touchPosition - 10, rightSlider + 5, touchPosition + 10);

            // Opacity is the share of the slider lying below the thumb; with a 300 pixel tall view
            // the slider runs from 60 to 270, so a thumb at 165 gives 255 * 105 / 210 = 127.5, cut
            // to 127 by the byte cast.
            TempAlpha = (byte)(0xFF * (((float)bottomSlider - touchPosition) / rectSlider.Height));
            using (SKPaint paint = new SKPaint())
            {
                //Draw the alpha slider
                paint.Shader = SKShader.CreateBitmap(AlphaTileTemplate, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat);
                // The checkerboard underneath makes the transparent part of the gradient visible.
                canvas.DrawRect(rectSlider, paint);
                // The gradient starts between the top and middle of the slider, so the part above
                // it stays solid TempColor because of the clamp mode.
                paint.Shader = SKShader.CreateLinearGradient(
                                new SKPoint(rectSlider.Left, (rectSlider.MidY + rectSlider.Top) / 2),
                                new SKPoint(rectSlider.Left, rectSlider.Bottom),
                                shaderColors,
                                null,
                                SKShaderTileMode.Clamp);
                canvas.DrawRect(rectSlider, paint);
                //Draw the alpha thumb
                paint.Shader = null;
                paint.Color = SKColors.Black;
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = 5;
                // The thumb is outlined in black, filled white, and then covered with the chosen
                // color at its opacity, so the white shows through as the opacity drops.
                canvas.DrawRect(rectThumb, paint);
                paint.Style = SKPaintStyle.Fill;
                paint.Color = SKColors.White;
                canvas.DrawRect(rectThumb, paint);
                paint.Color = TempColor.WithAlpha(TempAlpha);
                canvas.DrawRect(rectThumb, paint);
            }
        }

        /// <summary>
        /// Paints the width slider and derives the pending stroke width from the thumb's X
        /// position, previewing it as a dot of that diameter in TempColor.
        /// </summary>
        void OnWidthSliderPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            int midHeight = info.Rect.MidY;
            // Pixels per view unit for this slider, used to turn the stored touch X and side
            // margin into pixels.
            float adjustScreenToContentRatio = (float)(info.Height / WidthSlider.Height);
            float start = PaletteSideMargin * adjustScreenToContentRatio;
            float end = info.Width - PaletteSideMargin * adjustScreenToContentRatio;

            if (WidthInit)
            {
                // First paint only: the thumb starts at the horizontal middle of the slider.
                TempWidthTouchPosition = new Point(info.Rect.MidX * (1 / adjustScreenToContentRatio), midHeight);
                WidthTouchPosition = TempWidthTouchPosition;
                WidthInit = false;
            }

            float touchPosition = (float)TempWidthTouchPosition.X * adjustScreenToContentRatio;
            // Fraction of the full slider width to the right of the left end of the line; it goes
            // from 0 at the left end to a little under 1 at the right end.
            float strokePosition = (touchPosition - start) / info.Width;

            // Width runs from 2 to 20 view units, converted to canvas pixels with the image
            // canvas's pixels per unit; with 3 pixels per unit, the left end gives 6 and a
            // fraction of 0.5 gives 33.
            TempStroke = Math.Min(ImageCanvas.CanvasSize.Width / (float)ImageCanvas.Width, ImageCanvas.CanvasSize.Height / (float)ImageCanvas.Height) * (2 + 18 * strokePosition);

            canvas.Clear();
            using (SKPaint paint = new SKPaint())
            {
                SKPath horizontalLine = new SKPath();
                horizontalLine.MoveTo(start, midHeight);
                horizontalLine.LineTo(end, midHeight);
                paint.Color = SKColors.Black;
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = 5;
                canvas.DrawPath(horizontalLine, paint);

                paint.Color = TempColor;
                paint.Style = SKPaintStyle.Fill;
                // The dot's radius is half the width, so its diameter shows the stroke size in
                // canvas pixels.
                canvas.DrawCircle(new SKPoint(touchPosition, midHeight), TempStroke / 2F, paint);
            }
        }

        /// <summary>
        /// Renders the annotations at the bitmap's own resolution, stores the JPEG bytes in the
        /// attachment as Base64, then tries to upload it and leaves the page; it is async void
        /// because it runs as the save item's command.
        /// </summary>
        public async void Save()
        {
            // Disabled for the whole save; it is enabled again only on the path that pops this
            // page.
            SaveButton.IsEnabled = false;
            using (var bitmap = new SKBitmap(ImageBitmap.Width, ImageBitmap.Height, false))
            {
                // Drawing happens in bitmap pixels rather than through the screen matrix, so the
                // result does not depend on the current pan or zoom.
                SKCanvas canvas = new SKCanvas(bitmap);
                try
                {
                    canvas.DrawBitmap(ImageBitmap, 0, 0);
                    //draw the pen path again
                    foreach (var obj in ((IEnumerable<object>)Operations).Reverse())
                    {
                        // Same oldest-first order as the screen renderer, so the saved image
                        // stacks annotations just as they appeared.
                        if (typeof(AnnotationPath).IsAssignableFrom(obj.GetType()))
                        {
                            AnnotationPath toDraw = obj as AnnotationPath;
                            toDraw.TransformPath = new SKPath(toDraw.Path);
                            Paint.Color = toDraw.Color;
                            // Scales a path from the image bounds it was created with to the
                            // bitmap size; those bounds are the bitmap's own, so the factors are
                            // normally 1.
                            float scaleX = (float)ImageBitmap.Width / toDraw.OnCreatedBounds.Width;
                            float scaleY = (float)ImageBitmap.Height / toDraw.OnCreatedBounds.Height;
                            // Moving the bounds' origin to zero before scaling keeps the scale
                            // from shifting the path.
                            toDraw.TransformPath.Transform(SKMatrix.CreateTranslation(-toDraw.OnCreatedBounds.Left, -toDraw.OnCreatedBounds.Top)); //Translate back to origin
                            toDraw.TransformPath.Transform(SKMatrix.CreateScale(scaleX, scaleY));
                            // Strokes were sized in canvas pixels at fit zoom, so they are
                            // multiplied by the inverse of the fit scale; for a 4000 by 3000 image
                            // on a 1080 by 1920 canvas that is 3.70, and a 33 pixel stroke is
                            // saved about 122 pixels wide.
                            Paint.StrokeWidth = toDraw.StrokeWidth * (float)Math.Max((float)ImageBitmap.Width / ImageCanvas.CanvasSize.Width, (float)ImageBitmap.Height / ImageCanvas.CanvasSize.Height);
                            canvas.DrawPath(toDraw.TransformPath, Paint);
                        }
                        else
                        {
                            // The same origin and scale correction as for paths is applied to a
                            // new AnnotationTextBox built from the stored box, and only when the
                            // factors differ from 1.
                            AnnotationTextBox toDraw = new AnnotationTextBox(obj as AnnotationTextBox);
                            float scaleX = (float)ImageBitmap.Width / toDraw.OnCreatedBounds.Width;
                            float scaleY = (float)ImageBitmap.Height / toDraw.OnCreatedBounds.Height;
                            if (scaleX != 1 || scaleY != 1)
                            {
                                toDraw.Matrix = toDraw.Matrix.PostConcat(SKMatrix.CreateTranslation(-toDraw.OnCreatedBounds.Left, -toDraw.OnCreatedBounds.Top));
                                toDraw.Matrix = toDraw.Matrix.PostConcat(SKMatrix.CreateScale(scaleX, scaleY));
                            }
                            toDraw.Paint(canvas, Paint);
                        }
                    }
                    using (SKImage img = SKImage.FromBitmap(bitmap))
                    {
                        // Encodes at JPEG quality 100; the saved image has no transparency,
                        // whatever the source format was.
                        SKData imgData = img.Encode(SKEncodedImageFormat.Jpeg, 100);
                        using (MemoryStream memstream = new MemoryStream())
                        {
                            imgData.SaveTo(memstream);
                            byte[] data = memstream.ToArray();
                            // Images over 1,000,000 bytes are passed to the platform compression
                            // service registered with DependencyService before they are stored.
                            if (data.Length > 1000000)
                            {
                                data = DependencyService.Get<IFileCompression>().CompressFile(data);
                            }
                            // The attachment is changed in place, so the caller's Attachment
                            // object already holds the new image when ImageUpdated is raised.
                            ActualImage.Data = Convert.ToBase64String(data);
                        }
                    }
                }
                finally
                {
                    // The canvas is disposed before the bitmap's using block ends, since it draws
                    // into that bitmap.
                    if (canvas != null)
                        ((IDisposable)canvas).Dispose();
                }
            }
            AttachmentDAL aDAL = new AttachmentDAL();
            // The upload result decides the rest: a failure keeps a local copy, and a login
            // requirement sends the user to the root page.
            var result = await aDAL.UpdateAttachmentOnServer(ActualImage);
            if (!result.Success)
            {
                // A failed upload stores the edited attachment locally so the edit is kept.
                aDAL.SaveAttachmentLocal(ActualImage, true);
            }
            // An expired login takes the user back to the root page and does not raise
            // ImageUpdated.
            if (result.AuthenticationRequired)
            {
                await DisplayAlert(LocalizationResources.Locale.tokenExpired,
                    LocalizationResources.Locale.loginRedirect,
                    LocalizationResources.Locale.ok);
                await Navigation.PopToRootAsync();
            }
            else
            {
                // Listeners hear about the update before the page is popped.
                ImageUpdated?.Invoke(this, new ImageUpdatedEventArgs(ActualImage));
                await Navigation.PopAsync();
                SaveButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Enables or disables a tool button and gives it the matching text color, black when on
        /// and the theme's disabled color when off.
        /// </summary>
        void ToggleButton(talrarelButton button, bool enable)
        {
            if (enable)
            {
                button.IsEnabled = true;
                button.TextColor = Color.Black;
            }
            else
            {
                button.IsEnabled = false;
                button.TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DisabledText);
            }
        }

        /// <summary>
        /// True only when the canvas point maps back inside the bitmap; a matrix that can't be
        /// inverted makes every point count as outside, which ends any open stroke or drag.
        /// </summary>
        bool PointInImageBounds(SKPoint location)
        {
            return ImageTransformManager.Matrix.TryInvert(out SKMatrix inverse) && ImageBounds.Contains(inverse.MapPoint(location));
        }

        /// <summary>
        /// Every committed stroke is added here as well; drawing and saving walk Operations, so
        /// this list does not decide what appears.
        /// </summary>
        List<AnnotationPath> Paths = new List<AnnotationPath>();
        /// <summary>
        /// Strokes being drawn, keyed by touch id, until their touch is released, cancelled or
        /// leaves the image.
        /// </summary>
        Dictionary<long, AnnotationPath> InProgressPaths = new Dictionary<long, AnnotationPath>();
        /// <summary>
        /// Text boxes in creation order, hit-tested newest first to choose which box a touch drags.
        /// </summary>
        List<AnnotationTextBox> TextBoxes = new List<AnnotationTextBox>();
        /// <summary>
        /// Touch ids currently dragging a text box, mapped to that box.
        /// </summary>
        Dictionary<long, AnnotationTextBox> MovingTextBoxes = new Dictionary<long, AnnotationTextBox>();
        /// <summary>
        /// Touch ids currently forwarded to the image transform item, with the canvas point where
        /// each began.
        /// </summary>
        Dictionary<long, SKPoint> ImageTouchPoints = new Dictionary<long, SKPoint>();
        Attachment ActualImage;
        SKBitmap ImageBitmap;
        /// <summary>
        /// Holds the matrix that maps bitmap pixels to canvas pixels; it is created on the first
        /// canvas paint, so OnImageTouch and PointInImageBounds rely on that paint having happened.
        /// </summary>
        AnnotationItem ImageTransformManager;
        /// <summary>
        /// The bitmap's rectangle in its own pixels, set on the first canvas paint.
        /// </summary>
        SKRect ImageBounds;
        /// <summary>
        /// Committed paths and text boxes, newest on top; the screen renderer and Save draw only
        /// what is here.
        /// </summary>
        Stack<System.Object> Operations = new Stack<object>();
        /// <summary>
        /// Items taken off Operations by undo, waiting for redo; a new text box or brush touch
        /// clears it.
        /// </summary>
        Stack<System.Object> RedoOperations = new Stack<object>();

        //UI Initialization
        Grid BaseGrid;
        Grid BaseLayout;

        /// <summary>
        /// Whichever frame, portrait or landscape, currently carries PaletteLayout; the same rule
        /// applies to TextInputOverlay.
        /// </summary>
        Grid PaletteOverlay;
        Grid PaletteLayout;
        Grid LandscapeSizedPalette;
        Grid PortraitSizedPalette;

        Grid TextInputOverlay;
        Grid TextInputLayout;
        Grid LandscapeSizedTextInput;
        Grid PortraitSizedTextInput;

        talrarelStackLayout ButtonStack;

        SKCanvasView ImageCanvas;
        SKCanvasView Palette;
        SKCanvasView AlphaSlider;
        SKCanvasView WidthSlider;

        talrarelButton UndoButton;
        talrarelButton RedoButton;
        talrarelButton BrushButton;
        talrarelButton PaletteButton;
        talrarelButton TextButton;

        talrarelEntry TextInput;

        /// <summary>
        /// Shared paint whose TextSize also carries over between text boxes.
        /// </summary>
        SKPaint Paint;
        SKBitmap AlphaTileTemplate;
        /// <summary>
        /// Committed drawing color including opacity.
        /// </summary>
        SKColor CurrentColor;
        /// <summary>
        /// Committed hue square position in view units, copied back into the Temp position on
        /// Cancel.
        /// </summary>
        Point PaletteTouchPosition;
        /// <summary>
        /// Palette size at the last touch or first paint, used to rescale the marker after a
        /// resize.
        /// </summary>
        Point PaletteSize;

        Point AlphaTouchPosition;
        Point WidthTouchPosition;
        byte CurrentAlpha;
        /// <summary>
        /// Committed stroke width in canvas pixels at fit zoom.
        /// </summary>
        float CurrentStroke;

        /// <summary>
        /// Pending values edited by the picker; OK copies them to the committed fields above.
        /// </summary>
        SKColor TempColor;
        Point TempPaletteTouchPosition;
        Point TempPaletteSize;
        Point TempAlphaTouchPosition;
        Point TempWidthTouchPosition;
        byte TempAlpha;
        float TempStroke;
        /// <summary>
        /// Five percent of the palette width in view units, used as the side margin by the palette
        /// and both sliders.
        /// </summary>
        float PaletteSideMargin;

        bool BrushEnabled;
        /// <summary>
        /// One-time setup flags for the image canvas and the three picker canvases, set in the
        /// constructor and cleared on each view's first paint.
        /// </summary>
        bool ImageInit;
        bool PaletteInit;
        bool AlphaInit;
        bool WidthInit;
        /// <summary>
        /// Last page size handled by OnSizeAllocated.
        /// </summary>
        double PageWidth;
        double PageHeight;

        /// <summary>
        /// Fit scale and centring offset last applied to the image matrix, so the next paint can
        /// remove them before applying new ones.
        /// </summary>
        float PreviousScale;
        SKPoint PreviousOffset;
    }
}
