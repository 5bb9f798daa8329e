/*
 * Runs Xamarin.Forms animations on views: two static one-shot effects, a tap squeeze and a scale
 * pop, and instance loops for rotation, strike, beat and bounce that repeat until the matching
 * stop or cancel call clears their flag. Each loop awaits one step at a time and checks its flag
 * only between rounds. When power-save mode is on, the start methods return without animating and
 * the stop and cancel methods return without changing anything.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
namespace TALRAREL.Mobile.Utils
{
    public class talrarelAnimations
    {
        /// <summary>
        /// There is one flag per kind of loop, shared by every view this instance animates:
        /// cancelling a rotation on one view also ends a rotation loop started on any other view
        /// through the same instance.
        /// </summary>
        bool bRotation = false;
        bool bBounce = false;
        bool bBeats = false;
        bool bStriker = false; 

        public enum BeatAnimationTypes
        {
            HeartBeat,
            SmoothBeat,
            BroadCast,
            SlowBeat
        }

        public enum StrikeAnimationDirections
        {
            VerticalFromTop,
            VerticalFromBottom,
            HorizontalFromLeft,
            HorizontalFromRight,
        }

        /// <summary>
        /// Squeezes the view by 0.02 of scale from where it is and back, each half taking length
        /// ms, so a view at scale 1 dips to 0.98. Any exception is swallowed.
        /// </summary>
        public static async Task TapAnimations(View view, uint length = 100)
        {
            try
            {
                if (view == null)
                    return;
                double scale = view.Scale;
                await view.ScaleTo(scale - 0.02, length, Easing.CubicInOut);
                await view.ScaleTo(scale, length, Easing.CubicInOut);
            }
            catch { }
        }

        /// <summary>
        /// Runs an animation named "Scale" from start to end over length ms, updating every 16 ms.
        /// The method returns at once without waiting for the animation to finish.
        /// </summary>
        public static void PopAnimation(View view, double start, double end, uint length)
        {
            if (view == null)
                return;
            view.Animate("Scale",
                    new Animation((d => view.Scale = d), start, end, Easing.CubicIn), 16, length);
        }

        public async Task RotateContinously(View view, Easing easing, uint length = 1000)
        {
            if (view == null)
                return;

            if (talrarelConfigurations.IsPowerSaveModeOn)
            {
                return;
            }
            
            bRotation = true;
            while (bRotation)
            {
                int iCount = 1;
                while (iCount < 7)
                {
                    // Each round rotates in six 60° steps to 60, 120 and so on up to 360. This
                    // reset turns 360 back to 0, so the next step to 60 turns forward instead of
                    // spinning back 300°.
                    if (view.Rotation >= 360)
                        view.Rotation = 0;
                    
                    await view.RotateTo(iCount * 60, length, easing);
                    iCount++;
                }
            }
        }

        public async Task StartStrikeAnimation(View view, uint length = 500, StrikeAnimationDirections orientation = StrikeAnimationDirections.VerticalFromTop)
        {
            if (view == null)
                return;

            if (talrarelConfigurations.IsPowerSaveModeOn)
            {
                return;
            }

            bStriker = true;
            while (bStriker)
            {
                // Each pass starts the view one height above its place and slides it to one height
                // below. For example, a 40-high view goes from -40 to 40 in length ms and then
                // jumps back to the top.
                view.TranslationY = view.Height * -1;
                
                await view.TranslateTo(0, view.Height, length);

            }
            // Once the loop is stopped, the view is put back at its own place.
            view.TranslationY = 0;
        }

        public void StopStrikeAnimation()
        {
            bStriker = false;
        }

        public async Task ShakeAnimation(View view, uint lengthPerShake = 250, int numberOfShakes = 3,
            int degrees = 25, bool bounceEffect = true)
        {
            if (view == null)
                return;

            if (talrarelConfigurations.IsPowerSaveModeOn)
            {
                return;
            }

            // Each swing takes half of lengthPerShake. With the defaults of 250 ms and 3 shakes,
            // the loop runs twice, making four 125 ms swings between -25° and 25°.
            uint iShakeLength = lengthPerShake / 2;

            if (bounceEffect)
            {
                // This is not awaited, so the growth to 1.3 runs alongside the first swings.
                view.ScaleTo(1.3, lengthPerShake);
            }
            
            for (int iCount = 1; iCount < numberOfShakes; iCount++)
            {
                await view.RotateTo(-degrees, iShakeLength);
                await view.RotateTo(degrees, iShakeLength);
            }

            // Neither the return to 0° nor the shrink back to 1 is awaited, so the returned task
            // completes before the view settles.
            view.RotateTo(0, iShakeLength);
            if (bounceEffect)
            {
                view.ScaleTo(1, 250);
            }
        }

        public async Task StartBeatAnimation(View view, uint length = 500,
            BeatAnimationTypes beatAnimationType = BeatAnimationTypes.HeartBeat)
        {
            if (view == null)
                return;

            if (talrarelConfigurations.IsPowerSaveModeOn)
            {
                return;
            }

            Easing easingStart = Easing.CubicInOut;
            Easing easingEnd = Easing.CubicInOut;
            // The default beat splits length in two: 500 gives 250 ms down to 0.8 and 250 ms back
            // up to 1.
            uint iStartLength = length / 2;
            uint iEndLength = length / 2;
            double dStartScale = 0.8;
            double dEndScale = 1;

            switch(beatAnimationType)
            {
                case BeatAnimationTypes.HeartBeat:

                    easingStart = Easing.CubicIn;
                    easingEnd = Easing.BounceOut;
                    break;

                case BeatAnimationTypes.SmoothBeat:

                    easingStart = Easing.CubicInOut;
                    easingEnd = Easing.CubicInOut;
                    break;

                case BeatAnimationTypes.BroadCast:

                    easingStart = Easing.Linear;
                    easingEnd = Easing.SpringOut;
                    // This is a near-instant 1 ms drop to 0.3, followed by the rest of length to
                    // grow back: a length of 500 gives 1 ms and 499 ms.
                    iStartLength = 1;
                    iEndLength = length - iStartLength;
                    dStartScale = 0.3;
                    dEndScale = 1;
                    break;

                case BeatAnimationTypes.SlowBeat:

                    // Each half takes the full length, so one beat lasts twice as long as the
                    // default beat.
                    iStartLength = length;
                    iEndLength = length;
                    break;
            }

            bBeats = true;
            while (bBeats)
            {
                // Six beats run before the flag is checked again.
                for (int iCount = 1; iCount < 7; iCount++)
                {
                    await view.ScaleTo(dStartScale, iStartLength, easingStart);
                    await view.ScaleTo(dEndScale, iEndLength, easingEnd);
                }
            }
        }

        public void StopBeatAnimation(View view)
        {
            if (view == null)
                return;
            if (talrarelConfigurations.IsPowerSaveModeOn)
            {
                return;
            }
            // Clearing the flag ends the loop at its next check, while the scale reset and the
            // abort of "ScaleTo" act on the beat in progress.
            bBeats = false;
            
            view.Scale = 1;
            view.AbortAnimation("ScaleTo");
        }

        public void CancelRotation(View view)
        {
            if (view == null)
                return;
            if (talrarelConfigurations.IsPowerSaveModeOn)
            {
                return;
            }
            // Clearing the flag ends the loop at its next check, while the rotation reset and the
            // abort of "RotateTo" act on the turn in progress.
            bRotation = false;
            view.Rotation = 0;
            view.AbortAnimation("RotateTo");
        }

        public async Task StartBounce(View view, Easing easing)
        {
            if(view == null)
                return;
            if (talrarelConfigurations.IsPowerSaveModeOn)
            {
                return;
            }

            bBounce = true;
            while(bBounce)
            {
                // Moves the view between 5 units above and 5 units below its place, taking 250 ms
                // each way.
                await view.TranslateTo(0, -5, 250);
                await view.TranslateTo(0, 5, 250);
            }
        }

        public void CancelBounce(View view)
        {
            if (view == null)
                return;
            if (talrarelConfigurations.IsPowerSaveModeOn)
            {
                return;
            }
            bBounce = false;
            view.AbortAnimation("TranslateTo");
        }
    }
}
