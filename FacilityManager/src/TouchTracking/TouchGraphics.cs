/*
 * Turns finger movements into SkiaSharp transform matrices: one finger gives a translation, and
 * two fingers give a scale about a pivot, with or without rotation. Each call covers one step from
 * a previous to a new touch point, so the returned matrix describes only that step.
 */
using System;
using SkiaSharp;

namespace TouchTracking
{
    public class TouchManipulationInfo
    {
        public SKPoint PreviousPoint { set; get; }
        public SKPoint NewPoint { set; get; }
    }

    public class TouchManipulationManager
    {
        /// <summary>
        /// Computed in double and cast back to float.
        /// </summary>
        float Magnitude(SKPoint point)
        {
            return (float)Math.Sqrt(Math.Pow(point.X, 2) + Math.Pow(point.Y, 2));
        }

        public SKMatrix OneFingerManipulate(SKPoint prevPoint, SKPoint newPoint)
        {
            // Example: a move from (10,10) to (15,8) gives a translation of (5,-2).
            SKPoint delta = newPoint - prevPoint;
            return SKMatrix.CreateTranslation(delta.X, delta.Y);
        }

        /// <summary>
        /// Rotates by the change in the point's angle around the pivot and scales by the change in
        /// its distance from it. Example: pivot (0,0), prev (10,0) and new (0,20) give a 90°
        /// rotation and a scale of 20/10 = 2, both about the pivot.
        /// </summary>
        public SKMatrix TwoFingerManipulate(SKPoint prevPoint, SKPoint newPoint, SKPoint pivotPoint)
        {
            SKMatrix matrix = SKMatrix.CreateIdentity();
            SKPoint prevVector = prevPoint - pivotPoint;
            SKPoint newVector = newPoint - pivotPoint;

            float angle = (float)Math.Atan2(prevVector.Y, prevVector.X);
            float newAngle = (float)Math.Atan2(newVector.Y, newVector.X);
            matrix = SKMatrix.CreateRotation(newAngle - angle, pivotPoint.X, pivotPoint.Y);

            // prevVector is rescaled to point along newVector at its old length, so scaleParam
            // ends up as new distance over old. A zero old distance gives Infinity and a zero new
            // distance gives NaN; in either case the scale is left out.
            float scale = Magnitude(prevVector) / Magnitude(newVector);
            prevVector.X = scale * newVector.X;
            prevVector.Y = scale * newVector.Y;

            float scaleParam = Magnitude(newVector) / Magnitude(prevVector);
            if (!float.IsNaN(scaleParam) && !float.IsInfinity(scaleParam))
            {
                // PostConcat applies the scale after the rotation, both about the same pivot.
                matrix = matrix.PostConcat(SKMatrix.CreateScale(scaleParam, scaleParam, pivotPoint.X, pivotPoint.Y));
            }

            return matrix;
        }

        /// <summary>
        /// Same scale as TwoFingerManipulate but with no rotation; if the scale can't be computed,
        /// the identity is returned.
        /// </summary>
        public SKMatrix NonRotatingTwoFingerManipulate(SKPoint prevPoint, SKPoint newPoint, SKPoint pivotPoint)
        {
            SKMatrix matrix = SKMatrix.CreateIdentity();

            SKPoint prevVector = prevPoint - pivotPoint;
            SKPoint newVector = newPoint - pivotPoint;

            float scale = Magnitude(prevVector) / Magnitude(newVector);
            prevVector.X = scale * newVector.X;
            prevVector.Y = scale * newVector.Y;

            float scaleParam = Magnitude(newVector) / Magnitude(prevVector);
            if (!float.IsNaN(scaleParam) && !float.IsInfinity(scaleParam))
            {
                matrix = SKMatrix.CreateScale(scaleParam, scaleParam, pivotPoint.X, pivotPoint.Y);
            }

            return matrix;
        }
    }
}
