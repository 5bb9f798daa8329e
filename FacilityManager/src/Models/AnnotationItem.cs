/*
 * Holds one drawable annotation's color, stroke width and an accumulated SKMatrix, and updates
 * that matrix from raw touch events. ProcessTouchEvent records each touch id's previous and new
 * point. On every move or release it calls Manipulate, which turns the active touches into one
 * incremental matrix through TouchManipulationManager and post-concatenates it onto Matrix. With
 * ShouldCapZoom set, a step whose resulting ScaleX leaves the MinScale to MaxScale range is
 * dropped.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using TouchTracking;

namespace FacilityManager.Models
{
    public class AnnotationItem
    {
        public SKColor Color;
        public SKMatrix Matrix;
        /// <summary>
        /// Maps a point p to MinScale times p plus the creation bounds' top-left corner; for
        /// example, bounds at (10, 20) with MinScale 2 send (5, 5) to (20, 30).
        /// </summary>
        private SKMatrix RestoreMatrix;
        public SKRect OnCreatedBounds;
        public TouchManipulationManager TouchManager;
        public float StrokeWidth;
        public float MinScale;
        public float MaxScale;
        public bool ShouldRotate;
        public bool ShouldCapZoom;
        /// <summary>
        /// Active touches keyed by touch id, present from Pressed until Released or Cancelled;
        /// every constructor, the copy constructor included, starts it empty.
        /// </summary>
        Dictionary<long, TouchManipulationInfo> TouchDictionary = new Dictionary<long, TouchManipulationInfo>();

        public AnnotationItem(SKRect onCreatedBounds, float minScale = 1.0f, float maxScale = 5.0f, bool shouldRotate = true, bool shouldCapZoom = false)
        {
            Color = SKColors.Black;
            OnCreatedBounds = onCreatedBounds;
            StrokeWidth = 0.0f;
            MinScale = minScale;
            MaxScale = maxScale;
            ShouldRotate = shouldRotate;
            ShouldCapZoom = shouldCapZoom;

            Matrix = SKMatrix.CreateIdentity();

            RestoreMatrix = SKMatrix.CreateTranslation(onCreatedBounds.Left, onCreatedBounds.Top)
                .PreConcat(SKMatrix.CreateScale(minScale, minScale));

            TouchManager = new TouchManipulationManager();
        }

        public AnnotationItem(SKColor color, SKRect onCreatedBounds, float strokeWidth, float minScale = 1.0f, float maxScale = 5.0f, bool shouldRotate = true, bool shouldCapZoom = false)
        {
            Color = color;
            OnCreatedBounds = onCreatedBounds;
            StrokeWidth = strokeWidth;
            MinScale = minScale;
            MaxScale = maxScale;
            ShouldRotate = shouldRotate;
            ShouldCapZoom = shouldCapZoom;

            Matrix = SKMatrix.CreateIdentity();

            RestoreMatrix = SKMatrix.CreateTranslation(onCreatedBounds.Left, onCreatedBounds.Top)
                .PreConcat(SKMatrix.CreateScale(minScale, minScale));

            TouchManager = new TouchManipulationManager();
        }

        public AnnotationItem(AnnotationItem item)
        {
            Color = item.Color;
            OnCreatedBounds = item.OnCreatedBounds;
            StrokeWidth = item.StrokeWidth;
            MinScale = item.MinScale;
            MaxScale = item.MaxScale;
            ShouldRotate = item.ShouldRotate;
            ShouldCapZoom = item.ShouldCapZoom;

            // SKMatrix is a value type, so the copy starts with the same transform and then
            // changes on its own.
            Matrix = new SKMatrix(item.Matrix.Values);
            RestoreMatrix = new SKMatrix(item.RestoreMatrix.Values);
            TouchManager = new TouchManipulationManager();
        }

        public void ProcessTouchEvent(long id, TouchActionType type, SKPoint location)
        {
            switch(type)
            {
                case TouchActionType.Pressed:
                    // A repeated Pressed for an id already tracked keeps its original points.
                    if (!TouchDictionary.ContainsKey(id))
                    {
                        TouchDictionary.Add(id, new TouchManipulationInfo { PreviousPoint = location, NewPoint = location });
                    }
                    break;
                case TouchActionType.Moved:
                    if (TouchDictionary.ContainsKey(id))
                    {
                        // TouchManipulationInfo is a reference type, since the Released branch
                        // assigns through the indexer, so changing info here is what Manipulate
                        // sees.
                        var info = TouchDictionary[id];
                        info.NewPoint = location;
                        // Manipulate runs before PreviousPoint advances so it gets the step from
                        // old to new point; advancing afterwards makes the next Moved event apply
                        // only the further step, not the total since Pressed.
                        Manipulate();
                        info.PreviousPoint = info.NewPoint;
                    }
                    break;
                case TouchActionType.Released:
                case TouchActionType.Cancelled:
                    if (TouchDictionary.ContainsKey(id))
                    {
                        TouchDictionary[id].NewPoint = location;
                        // The last movement is applied before the id is dropped; an unknown id is
                        // ignored.
                        Manipulate();
                        TouchDictionary.Remove(id);
                    }
                    break;
            }
        }

        void Manipulate()
        {
            // With no active touches, touchMatrix stays identity and Matrix is unchanged.
            var currentInfos = new TouchManipulationInfo[TouchDictionary.Count];
            TouchDictionary.Values.CopyTo(currentInfos, 0);

            SKMatrix touchMatrix = SKMatrix.CreateIdentity();
            if (currentInfos.Length == 1)
            {
                var previousPoint = currentInfos[0].PreviousPoint;
                var newPoint = currentInfos[0].NewPoint;
                touchMatrix = TouchManager.OneFingerManipulate(previousPoint, newPoint);
            }
            else if (currentInfos.Length >= 2)
            {
                // Only the first two snapshot entries are used: if entry 0 has not moved since the
                // last step it supplies newPoint and entry 1 is the pivot, otherwise the roles
                // swap.
                var firstPointsMaxIndex = currentInfos[0].NewPoint == currentInfos[0].PreviousPoint ? 0 : 1;

                var newPointIndex = firstPointsMaxIndex;
                var newPoint = currentInfos[newPointIndex].NewPoint;

                var pivotPointIndex = 1 - firstPointsMaxIndex;
                var pivotPoint = currentInfos[pivotPointIndex].NewPoint;
                var previousPivotPoint = currentInfos[pivotPointIndex].PreviousPoint;

                //rotation
                if (ShouldRotate)
                {
                    touchMatrix = TouchManager.TwoFingerManipulate(previousPivotPoint, pivotPoint, newPoint);
                }
                else
                {
                    touchMatrix = TouchManager.NonRotatingTwoFingerManipulate(previousPivotPoint, pivotPoint, newPoint);
                }
            }

            var testMatrix = Matrix.PostConcat(touchMatrix);

            // Because && binds tighter than ||, without the cap every step is kept. With the cap,
            // MaxScale 5 and ScaleX 4.8, a pinch by 1.1 gives 5.28 and is dropped; PreviousPoint
            // still advances, so that step is lost, not deferred.
            if (!ShouldCapZoom || ShouldCapZoom && CompareFloats(testMatrix.ScaleX, MinScale) >  -1 && CompareFloats(testMatrix.ScaleX, MaxScale) < 1)
            {
                Matrix = testMatrix;
            }
        }

        /// <summary>
        /// Returns 0 when the values differ by under 1e-6 (1.0000005 vs 1 gives 0), 1 when f1 is
        /// larger, otherwise -1; a NaN argument yields -1.
        /// </summary>
        int CompareFloats(float f1, float f2)
        {
            if (Math.Abs(f1 - f2) < 0.000001)
            {
                return 0; 
            }
            if(f1 - f2 > 0)
            {
                return 1;
            }
            return -1;
        }
    }
}
