/*
 * Path annotation that adds the drawn SKPath, plus a second path that starts empty, to the
 * inherited color, stroke width and touch-driven Matrix.
 */
using SkiaSharp;
using TouchTracking;

namespace FacilityManager.Models
{
    public class AnnotationPath : AnnotationItem
    {
        public SKPath Path;
        public SKPath TransformPath;

        public AnnotationPath(SKPath path, SKColor color, SKRect onCreatedBounds, float strokeWidth) : base(color, onCreatedBounds, strokeWidth) 
        {
            Path = path;
            TransformPath = new SKPath();
        }
    }
}
