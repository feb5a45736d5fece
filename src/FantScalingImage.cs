/*
 * An Image that switches its own bitmap scaling to high quality on every render, so shrunk
 * pictures are resampled smoothly.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace RennoNia
{
    //Imageが縮小時に汚くなる件 対応ちっく
    public class FantScalingImage : Image
    {
        protected override void OnRender(DrawingContext dc)
        {
            VisualBitmapScalingMode = BitmapScalingMode.HighQuality;
            base.OnRender(dc);
        }
    }
}
