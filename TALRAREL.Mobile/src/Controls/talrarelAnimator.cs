using System;
using System.Collections.Generic;
using Xamarin.Forms;

using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// talrarel Animator
    /// </summary>
    public class talrarelAnimator : Grid
    {
        #region Fields & Properties

        //ANIMATIONS
        private talrarelAnimations animation;

        //BACKGROUND ICONS: Create the background that will be shown behind the animation
        //Typically one or more background icon will be created with the same "shape"
        //as icon that has been clicked
        private List<BackgroundIcon> listBackgroundIcon;

        //GRIDS: Create 2 grids - one for background, one foreground
        //These allow us much more design and animation flexibility
        private Grid gridBackground, gridForeground;

        //FIXED ANIMATIONS: For sign/delete animations we need to keep track of the following.
        Color colorOriginalBackground, colorOriginalIcon;

        //ANIMATION SELECTOR: selects which fixed animation is run
        FixedAnimations fixedAnimationSelector;


        //CLICKED EVENT: For Clicked we will default to the underlying icon Clicked event,
        //but will create an overload-able property allowing for control logic to be added
        public event EventHandler Clicked;

        //ICON: Typically used when passing an icon into talrarelAnimation to extend it
        public talrarelIcon Icon { get; set; }

        //TAG: Used when passing data back after an animation, typically passing back the ID of what was tapped
        public static readonly BindableProperty TagProperty =
                   BindableProperty.Create("Tag", typeof(string), typeof(talrarelAnimator), "", BindingMode.TwoWay);
        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }


        #endregion


        #region Constructors

        /// <summary>Animator around the given icon, which is shown in the foreground grid.</summary>
        public talrarelAnimator(talrarelIcon icon) : this()
        {
            Icon = icon;
            colorOriginalBackground = icon.IconBackgroundColor;
            colorOriginalIcon = icon.IconColor;
            Icon.IconClicked += Icon_IconClicked;
            gridForeground.Children.Add(Icon, 0, 1, 0, 1);
        }

        /// <summary>Animator for a fixed animation; its Icon is set before RunFixedAnimation.</summary>
        public talrarelAnimator(FixedAnimations fixedAnimation) : this()
        {
            fixedAnimationSelector = fixedAnimation;
        }

        private talrarelAnimator()
        {
            animation = new talrarelAnimations();
            listBackgroundIcon = new List<BackgroundIcon>();
            gridBackground = new Grid();
            gridForeground = new Grid();
            RefreshGrid();
        }

        #endregion


        #region FIXED ANIMATIONS

        /// <summary>Animations that are identical and always run the same.
        /// Typically used with a similar tags</summary>
        public enum FixedAnimations
        {
            Done, Delete
        }

        /// <summary>Run a pre-built fixed animation. Identical/similar animations are grouped/tagged together
        /// and passed a enum data type for selection.</summary>
        public void RunFixedAnimation()
        {
            // Each FixedAnimations value gets its own case. The shown Done sequence rebuilds both
            // grids and then reveals a tick by sliding a cover off it.
            switch (fixedAnimationSelector)
            {
                //DONE animation
                //Morph the icon to a tick, changes color and flows to the right
                case FixedAnimations.Done:
                    //initialize icon and grids
                    Icon.Icon = IconSet.md_Done;
                    // Both layers are emptied and re-added in order, so that only the tick and its
                    // cropper take part in this animation.
                    gridBackground.Children.Clear();
                    gridForeground.Children.Clear();
                    RefreshGrid();

                    //Setup backround and animation
                    gridBackground.Children.Add(Icon, 0, 1, 0, 1);
                    // Clipping hides the cropper once it slides past the right edge. Without it
                    // the box would stay visible beside the control.
                    IsClippedToBounds = true;

                    //Setup cropper to reveal the tick
                    talrarelBoxView cropper = new talrarelBoxView
                    {
                        Color = this.BackgroundColor,
                        HorizontalOptions = LayoutOptions.Start,
                    };
                    // The cropper sits in the foreground grid on top of the tick and is painted in
                    // this control's background colour, so the tick stays hidden until the box
                    // moves.
                    gridForeground.Children.Add(cropper, 0, 1, 0, 1);
                    // The size and the slide wait for the icon's applied dimensions, because its
                    // Width and Height are not usable before then.
                    Icon.OnDimensionApplied += (a, c) =>
                    {
                        // The cropper is sized to the icon so it covers it exactly. Translating by
                        // the icon's width over 750 ms then uncovers the tick from left to right.
                        cropper.HeightRequest = Icon.Height;
                        cropper.WidthRequest = Icon.Width;

                        //Start animation
                        cropper.TranslateTo(Icon.Width, 0, 750, Easing.CubicIn);
                    };
                    break;
            }
        }

        //Pass the icon click on to the caller
        private void Icon_IconClicked(object sender, EventArgs e)
        {
            // The null check covers the case where nobody has subscribed to Clicked.
            if (Clicked != null)
                Clicked(this, e);
        }

        #endregion

        #region BUSY RING ANIMATIONS

        /// <summary>
        /// Shows a busy ring around the background. Typically used for loading or progress meter
        /// </summary>
        public void ShowBusyRing(Color? ringColor = null, Color? iconColor = null, bool adjustIconScale = true)
        {
            //Add a background to the current icon
            var bgIcon = new BackgroundIcon(Icon, ringColor ?? Icon.IconBackgroundColor)
            {
                Icon = IconSet.talrarel_Loading_Busy_Dot,
                IconBackgroundColor = Color.Transparent,
            };
            // The icon's own background is made transparent so the rotating ring behind it shows
            // through. The ring copy is built first, so it still takes the icon's shape.
            Icon.IconBackgroundColor = Color.Transparent;
            // A null iconColor keeps the current icon colour.
            Icon.IconColor = iconColor ?? Icon.IconColor;

            //Transition the icon
            if (adjustIconScale)
                Icon.ScaleTo(.50, 250);

            //Animation begins
            listBackgroundIcon.Clear();
            // Only one background icon is kept. Index 0 is the ring that HideBusyRing cancels.
            listBackgroundIcon.Add(bgIcon);

            gridBackground.Children.Clear();
            // RefreshGrid runs after clearing so the background grid is re-added behind the
            // foreground grid before the ring goes in.
            RefreshGrid();

            gridBackground.Children.Add(listBackgroundIcon[0], 0, 1, 0, 1);
            // This is a continuous linear rotation with a 300 period. It keeps running until
            // CancelRotation is called on the same element.
            animation.RotateContinously(listBackgroundIcon[0],
                        Easing.Linear, 300);
        }

        /// <summary>
        /// Hides the animation started by ShowBusyRing
        /// </summary>
        public void HideBusyRing()
        {
            //Restore the colors of icon
            if (Icon != null)
            {
                // The icon returns to the stored original colours. ShowBusyRing does not assign
                // these fields, so they must be set before a ring is shown.
                Icon.IconBackgroundColor = colorOriginalBackground;
                Icon.IconColor = colorOriginalIcon;
                Icon.ScaleTo(1, 250);
            }

            //Stop animation
            if (listBackgroundIcon != null && listBackgroundIcon.Count > 0)
            {
                // The rotation is cancelled on the ring element itself before the list and grid
                // drop their references to it.
                animation.CancelRotation(listBackgroundIcon[0]);
            }

            // Each clean-up step checks for null so HideBusyRing can run when no ring was ever
            // shown.
            if (gridBackground != null)
            {
                //Clear grid
                gridBackground.Children.Clear();
            }

            //Clear icon
            if (listBackgroundIcon != null)
            {
                listBackgroundIcon.Clear();
            }
        }

        #endregion

        #region Cropper

        /// <summary>
        /// Adds a cropper icon to the icon's background. Used typically for ticking/writing animations
        /// </summary>
        public void StartCropper(uint speed = 750)
        {
            // Clipping keeps the strike-animated box inside the control's bounds.
            IsClippedToBounds = true;
            
            //Setup Cropper
            talrarelBoxView cropper = new talrarelBoxView
            {
                Color = this.BackgroundColor,
            };
            // The box goes straight into this grid, not the foreground grid, so a later
            // RefreshGrid call removes it.
            this.Children.Add(cropper, 0, 1, 0, 1);
            // Height and Width are read when this is called. Calling it before layout gives the
            // box no real size.
            cropper.HeightRequest = this.Height;
            cropper.WidthRequest = this.Width;

            //Start animation
            animation.StartStrikeAnimation(
                cropper, speed,
                talrarelAnimations.StrikeAnimationDirections.VerticalFromTop);
        }

        /// <summary>
        /// Stops a cropping animation
        /// </summary>
        public void StopCropper()
        {
            // Every box view child is hidden, not removed, so boxes from earlier StartCropper
            // calls stay as hidden children. StopStrikeAnimation runs once for each one found.
            foreach (View childView in Children)
            {
                //Terminate animation
                if (childView.GetType() == typeof(talrarelBoxView))
                {
                    animation.StopStrikeAnimation();
                    childView.IsVisible = false;
                }
            }
        }

        #endregion

        #region RIPPLE ANIMATION

        /// <summary>
        /// Copy of a given icon used as an animated background.
        /// Used in talrarelAnimator.StartRipple and talrarelAnimator.ShowBusyRing.
        /// </summary>
        private class BackgroundIcon : talrarelIcon
        {
            /// <summary>
            /// The copy takes the source icon's layout, padding, size, shape and glyph so it
            /// overlaps the original exactly.
            /// </summary>
            public BackgroundIcon(talrarelIcon backgroundIcon, Color animationcolor)
                : base("FontAwesome.otf")
            {
                //STATIC IconBackgroundColor
                //SHAPE IconShape
                //COLOR IconColor
                VerticalOptions = backgroundIcon.VerticalOptions;
                HorizontalOptions = backgroundIcon.HorizontalOptions;
                Elevation = 0;
                Padding = backgroundIcon.Padding;
                IconPadding = backgroundIcon.IconPadding;
                IconSize = backgroundIcon.IconSize;
                IconShape = backgroundIcon.IconShape;
                Icon = backgroundIcon.Icon;
                // The glyph and its background both use the animation colour, so the copy reads as
                // one solid shape.
                IconColor = animationcolor;
                IconBackgroundColor = animationcolor;
                BackgroundColor = backgroundIcon.BackgroundColor;
            }
        }

        /// <summary>
        /// Background bouncing ripples
        /// </summary>
        public void StartRipple(Color? rippleColor = null)
        {
            //Add a background to the current icon
            listBackgroundIcon.Clear();
            // Four identical tinted copies are stacked. They differ only in the beat duration
            // given below.
            listBackgroundIcon.Add(
                new BackgroundIcon(Icon,
                Theme.GetColor("20%" + Util.HexConverter(rippleColor ?? Icon.IconBackgroundColor))));
            listBackgroundIcon.Add(
                new BackgroundIcon(Icon,
                Theme.GetColor("20%" + Util.HexConverter(rippleColor ?? Icon.IconBackgroundColor))));
            listBackgroundIcon.Add(
                new BackgroundIcon(Icon,
                Theme.GetColor("20%" + Util.HexConverter(rippleColor ?? Icon.IconBackgroundColor))));
            listBackgroundIcon.Add(
                new BackgroundIcon(Icon,
                Theme.GetColor("20%" + Util.HexConverter(rippleColor ?? Icon.IconBackgroundColor))));
            // The icon's background is cleared only after the copies are built, so a null
            // rippleColor still takes the original background colour.
            Icon.IconBackgroundColor = Color.Transparent;

            //Refresh grid
            RefreshGrid();

            // The counter starts at 1, so the durations are 600, 1200, 1800 and 2400 ms. The
            // ripples therefore drift out of step.
            int iCounter = 1;
            //Add/animate background icon
            foreach (BackgroundIcon bgIcon in listBackgroundIcon)
            {
                gridBackground.Children.Add(bgIcon, 0, 1, 0, 1);
                animation.StartBeatAnimation(bgIcon,
                    (uint)(iCounter * 600),
                    talrarelAnimations.BeatAnimationTypes.SlowBeat);
                iCounter += 1;
            }
        }

        /// <summary>
        /// Stop the background bouncing ripples
        /// </summary>
        public void StopRipple()
        {
            foreach (var bgIcon in listBackgroundIcon)
            {
                // Each beat is stopped on its own element before the list that references them is
                // cleared.
                animation.StopBeatAnimation(bgIcon);
            }

            if (listBackgroundIcon != null)
            {
                listBackgroundIcon.Clear();
            }

            if (gridBackground != null)
            {
                gridBackground.Children.Clear();
            }

            if (Icon != null)
            {
                // Only the background colour is restored, since StartRipple changes nothing else
                // on the icon.
                Icon.IconBackgroundColor = colorOriginalBackground;
            }
        }

        #endregion


        #region HELPERS

        //Refresh the main grid
        //Raise background to the back and foreground to the front - this ensures
        //that we have full separation in the animation
        private void RefreshGrid()
        {
            //Refresh grid
            Children.Clear();
            // Children added later draw on top. Adding the background first keeps the foreground
            // layer above it.
            Children.Add(gridBackground, 0, 1, 0, 1);
            Children.Add(gridForeground, 0, 1, 0, 1);
        }

        #endregion

    }

}
