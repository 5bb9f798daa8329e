using System;
using System.Linq;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Represents the interactions possible on the contentview such as zooming (pinch to zoom and double tap zoom), swiping (left, right, up, down), panning
    /// </summary>
    public class InteractiveContentView : talrarelBaseContentView
    {         
        private double xOffset;
        private double yOffset;

        #region Pubic Members        

        /// <summary>
        /// The height of the screen (or visible page).
        /// Used for calculating how far the InteractiveContentView can pan when zoomed.
        /// </summary>
        public double ScreenHeight;

        /// <summary>
        /// The width of the screen (or visible page).
        /// Used for calculating how far the InteractiveContentView can pan when zoomed.
        /// </summary>
        public double ScreenWidth;

        /// <summary>
        /// Occurs when swipe left action is completed.
        /// </summary>
        public event EventHandler LeftSwipe;

        /// <summary>
        /// Occurs when swipe right action is completed.
        /// </summary>
        public event EventHandler RightSwipe;
        ///<summary>
        ///occurs when swipe Top Action is completed
        /// </summary>
        public event EventHandler TopSwipe;
        ///<summary>
        ///occurs when swipe BottomSwipe Action is completed
        /// </summary>
        public event EventHandler BottomSwipe;

        /// <summary>
        /// Occurs when the pan started.
        /// </summary>
        public event EventHandler PanStarted;

        /// <summary>
        /// Occurs when the pan Completed.
        /// </summary>
        public event EventHandler PanCompleted;

        /// <summary>
        /// The initial X (horizontal) center of the InteractiveContentView.
        /// Note that the invocatoin of OnSizeAllocated may override this variable.
        /// </summary>
        public double ScreenX { get; set; }

        /// <summary>
        /// The initial Y (vertical) center of the InteractiveContentView.
        /// Note that the invocatoin of OnSizeAllocated may override this variable.
        /// </summary>
        public double ScreenY { get; set; }

        private double currentScale = 1;
        private double startScale = 1;

        /// <summary>
        /// Enables the double tap zoom. Default = True
        /// </summary>
        public bool EnableDoubleTapZoom { get; set; } = true;

        /// <summary>
        /// Enables the pinch to zoom. Default = True
        /// </summary>
        public bool EnablePinchToZoom { get; set; } = true;

        /// <summary>
        /// Enables the vertical swipe. Default = False
        /// </summary>
        public bool EnableVerticalSwipe { get; set; }

        /// <summary>
        /// Enables the Horizontal swipe. Default = True
        /// </summary>
        public bool EnableHorizontalSwipe { get => (bool)GetValue(EnableHorizontalSwipeProperty); set => SetValue(EnableHorizontalSwipeProperty, value); }

        /// <summary>
        /// The EnableHorizontalSwipe defines if we can make Horizontal swipe for this control
        /// </summary>
        public static readonly BindableProperty EnableHorizontalSwipeProperty =
                                                BindableProperty.Create(
                                                                               propertyName: "EnableHorizontalSwipe",
                                                                               returnType: typeof(bool),
                                                                               declaringType: typeof(InteractiveContentView),
                                                                               defaultValue: true,
                                                                               defaultBindingMode: BindingMode.TwoWay);

        ///<summary>
        ///The sensitivity of the swipe, by Default 100. The lazier the user it the lesser the number
        ///"Should be less than 1000"
        ///</summary>
        public int SwipeSensitivity = 100;        

        /// <summary>
        ///The max X swipe distance you could go, this is done to restrict the movement of the view. 
        ///Can by negative. By Default 0 which means there is no max limit
        ///</summary>
        public double MaxSwipeX;

        /// <summary>
        ///The max Y swipe distance you could go, this is done to restrict the movement of the view. 
        ///Can by negative. By Default 0 which means there is no max limit
        ///</summary>
        public double MaxSwipeY;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractiveContentView"/> class.
        /// </summary>
        public InteractiveContentView()
        {
            
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// Gets or sets the content of the <see cref="ContentView"/>.
        /// This bindable property is a duplicate of <see cref="Content"/> but needs to be duplicated 
        /// so that the property can be used for gesture controls
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        public new View Content
        {
            get
            {
                return base.Content;
            }
            set
            {
                base.Content = value;
                // base.Content is the quirky workaround described in: 
                // https://github.com/xamarin/xamarin-forms/issues/1216

                // ***
                // Add the pinch and pan gesture recognizers
                var pinchGesture = new PinchGestureRecognizer();
                pinchGesture.PinchUpdated += PinchGesture_PinchUpdated;
                base.Content.GestureRecognizers.Add(pinchGesture);

                var panGesture = new PanGestureRecognizer();
                panGesture.PanUpdated += OnPanUpdated;
                base.Content.GestureRecognizers.Add(panGesture);

                // ***
                // Add the double tap gesture
                var tapGesture = new TapGestureRecognizer();
                tapGesture.NumberOfTapsRequired = 2;
                tapGesture.Tapped += (sender, e) => OnDoubleTapAsync();
                base.Content.GestureRecognizers.Add(tapGesture);
            }
        }
                
        private async void OnDoubleTapAsync()
        {
            if (!EnableDoubleTapZoom)
            {
                return;
            }

            // A start anchor of 0 is treated as unset, so the first gesture records the content's
            // own anchor for later restoring. An anchor that really is 0 is never stored.
            if (StartAnchorX == 0)
            {
                StartAnchorX = Content.AnchorX;
            }
            if (StartAnchorY == 0)
            {
                StartAnchorY = Content.AnchorY;
            }
            // Double tap toggles: at scale 1 it zooms to 1.5, at any other scale it returns to 1
            // and clears the swipe offsets.
            if (Content.Scale == 1)
            {
                await Content.ScaleTo(1.5, 250, Easing.Linear);
                currentScale = 1.5;
                if (StartAnchorX != 0)
                {
                    Content.AnchorX = StartAnchorX;
                }
                if (StartAnchorY != 0)
                {
                    Content.AnchorY = StartAnchorY;
                }
            }
            else
            {
                // This scale animation is not awaited, so the state below is reset while the
                // content is still shrinking.
                Content.ScaleTo(1, 250, Easing.Linear);               
                translatedX = translatedY = 0;                                
                xOffset = yOffset = 0;
                Content.TranslationX = Content.TranslationY = 0;
                currentScale = 1;
                if (StartAnchorX != 0)
                {
                    Content.AnchorX = StartAnchorX;
                }
                if (StartAnchorY != 0)
                {
                    Content.AnchorY = StartAnchorY;
                }
            }
        }

        private double translatedX, translatedY;
        private double StartAnchorX = 0;
        private double StartAnchorY = 0;
        private double OtranslatedX, OtranslatedY;
        /// <summary>
        /// Pinch zoom uses a top-left anchor (0,0) so that translation alone keeps the pinch point
        /// under the fingers.
        /// </summary>
        private void PinchGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (!EnablePinchToZoom)
            {
                return;
            }
             
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                if(StartAnchorX == 0)
                {
                    StartAnchorX = Content.AnchorX;
                }
                if (StartAnchorY == 0)
                {
                    StartAnchorY = Content.AnchorY;
                }
                Content.AnchorX = 0;
                Content.AnchorY = 0;               
            }
            else if (e.Status == GestureStatus.Running)
            {                
                // Calculate the scale
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                // The ScaleOrigin is in relative coordinates to the wrapped _element bounds.
                // Calculate the absolute X/Y coordinates of the ScaleOrigin.
                var relativeOriginX = (Content.X + xOffset) / Width;
                var relativeWidth = Width / (Content.Width * startScale);                
                var distanceX = (e.ScaleOrigin.X - relativeOriginX) * relativeWidth;

                var relativeOriginY = (Content.Y + yOffset) / Height;
                var relativeHeight = Height / (Content.Height * startScale);
                var distanceY = (e.ScaleOrigin.Y - relativeOriginY) * relativeHeight;

                // Calculate the transformed element pixel coordinates.
                var targetX = xOffset - (distanceX * Content.Width) * (currentScale - startScale);
                var targetY = yOffset - (distanceY * Content.Height) * (currentScale - startScale);
                // Apply translation based on the change in origin.
                Content.TranslationX = Util.Clamp(targetX, -Content.Width * (currentScale - 1), 0);
                Content.TranslationY = Util.Clamp(targetY, -Content.Height * (currentScale - 1), 0);
                // Apply scale factor
                Content.Scale = currentScale;
            }
            else if (e.Status == GestureStatus.Completed)
            {
                // Store the translation delta's of the wrapped _element.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
                // Anchors are restored only once zoom is fully back to 1.
                if (Content.Scale == 1)
                {
                    if (StartAnchorX != 0)
                    {
                        Content.AnchorX = StartAnchorX;
                    }
                    if (StartAnchorY != 0)
                    {
                        Content.AnchorY = StartAnchorY;
                    }
                }
            }
        }

        /// <summary>
        /// Called when [pan updated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PanUpdatedEventArgs"/> instance containing the event data.</param>
        public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // when there is zoom no swipe
            if (Content.Scale == 1)
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        PanStarted?.Invoke(this, e);
                        OtranslatedX = e.TotalX;
                        OtranslatedY = e.TotalY;
                        
                        if (StartAnchorX != 0)
                        {
                            Content.AnchorX = StartAnchorX;
                        }
                        if (StartAnchorY != 0)
                        {                          
                            Content.AnchorY = StartAnchorY;
                        }
                        break;
                    case GestureStatus.Running:
                        if (EnableVerticalSwipe)
                        {
                            // Vertically the new total is stored and then applied, so the view
                            // follows the finger.
                            translatedY = e.TotalY;
                            Content.TranslationY = translatedY;
                        }
                        if (EnableHorizontalSwipe)
                        {
                            translatedX = e.TotalX;
                            Content.TranslationX = translatedX;
                        }

                        //keeps the element in the max X swipe
                        if (Math.Abs(translatedX) > Math.Abs(MaxSwipeX) && Math.Abs(MaxSwipeX) > 0)
                        {
                            if (translatedX < 0)
                            {
                                Content.TranslationX = MaxSwipeX * -1;
                            }
                            else
                            {
                                Content.TranslationX = MaxSwipeX;
                            }
                        }

                        //keeps the element in the max Y swipe
                        if (Math.Abs(translatedY) > Math.Abs(MaxSwipeY) && Math.Abs(MaxSwipeY) > 0)
                        {
                            if (translatedY < 0)
                            {
                                Content.TranslationY = MaxSwipeY * -1;
                            }
                            else
                            {
                                Content.TranslationY = MaxSwipeY;
                            }
                        }
                        break;
                    case GestureStatus.Completed:
                        PanCompleted?.Invoke(this, e);
                        //only when the movement is more than SwipeSensitivity will it be considered as a swipe
                        if (Math.Max(Math.Abs(translatedX), Math.Abs(translatedY)) > SwipeSensitivity)
                        {
                            //only is there is enough momentum on the horizontal swipe as perceived by the system
                            if (translatedX < 0 && Math.Abs(translatedX) > Math.Abs(translatedY))
                            {
                                LeftSwipe?.Invoke(this, e);                                
                            }
                            else if (translatedX > 0 && translatedX > Math.Abs(translatedY))
                            {
                                RightSwipe?.Invoke(this, e);                                
                            }

                            //only is there is enough momentum on the vertical swipe as perceived by the system
                            else if (translatedY < 0 && Math.Abs(translatedY) > Math.Abs(translatedX))
                            {
                                TopSwipe?.Invoke(this, e);                                
                            }
                            else if (translatedY > 0 && translatedY > Math.Abs(translatedX))
                            {
                                BottomSwipe?.Invoke(this, e);                             
                            }

                            //checks the MaxSwipeX , to make sure the element lies within the max horizontal swipe distance
                            if (Math.Abs(translatedX) > Math.Abs(MaxSwipeX) && Math.Abs(MaxSwipeX) > 0)
                            {
                                if (translatedX < 0)
                                {
                                    Content.TranslationX = MaxSwipeX * -1;
                                }
                                else
                                {
                                    Content.TranslationX = MaxSwipeX;
                                }
                            }

                            //checks the MaxSwipeY , to make sure the element lies within the max vertical swipe distance
                            if (Math.Abs(translatedY) > Math.Abs(MaxSwipeY) && Math.Abs(MaxSwipeY) > 0)
                            {
                                if (translatedY < 0)
                                {
                                    Content.TranslationY = MaxSwipeY * -1;
                                }
                                else
                                {
                                    Content.TranslationY = MaxSwipeY;
                                }
                            }
                        }
                        else
                        {
                            // Below the threshold the content goes back to the pan's start totals,
                            // which are normally 0.
                            Content.TranslationX = OtranslatedX;
                            Content.TranslationY = OtranslatedY;
                        }

                        xOffset = Content.TranslationX;
                        yOffset = Content.TranslationY;
                        break;
                }
            }
            // when there is zoom only pan
            else
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        if (StartAnchorX == 0)
                        {
                            StartAnchorX = Content.AnchorX;
                        }
                        if (StartAnchorY == 0)
                        {
                            StartAnchorY = Content.AnchorY;
                        }
                        Content.AnchorX = 0;
                        Content.AnchorY = 0;
                        break;
                    case GestureStatus.Running:
                        // Calculate the X and Y deltas.
                        var x = e.TotalX * base.Scale + xOffset;
                        var y = e.TotalY * base.Scale + yOffset;                        

                        // Apply some restriction on _element translation.
                        var w = Content.Width * Content.Scale;
                        var h = Content.Height * Content.Scale;

                        // Panning on an axis is allowed only when the scaled content is larger
                        // than the screen set in ScreenWidth or ScreenHeight; otherwise that axis
                        // resets to 0. Both must be set for panning to work.
                        var hTranslatable = w > ScreenWidth;
                        var vTranslatable = h > ScreenHeight;
                        if (hTranslatable)
                        {
                            // e.g. w 600 and ScreenWidth 400 allow x from -400 to 200.
                            var minX = (w - ScreenWidth / 2) * -1;
                            var maxX = Math.Min(ScreenWidth / 2, w / 2);

                            if (x < minX) x = minX;
                            if (x > maxX) x = maxX;
                        }
                        else
                        {
                            x = 0;
                        }

                        if (vTranslatable)
                        {
                            var minY = (h - ScreenHeight / 2) * -1;
                            var maxY = Math.Min(ScreenHeight / 2, h / 2);

                            if (y < minY) y = minY;
                            if (y > maxY) y = maxY;
                        }
                        else
                        {
                            y = 0;
                        }
                                                

                        // Apply translation to _element.
                        Content.TranslationX = x;
                        Content.TranslationY = y;
                        break;
                    case GestureStatus.Completed:
                        // Store the translation applied to the _element when the pan completes
                        xOffset = Content.TranslationX;
                        yOffset = Content.TranslationY;
                        break;
                }
            }
        }
    }
}
