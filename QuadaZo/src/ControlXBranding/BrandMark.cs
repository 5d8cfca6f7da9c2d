/*
 * Draws a brand mark into a rectangle: the word CONTROL centred in a top strip, then an optional
 * image scaled to fit and centred in the space below it. The caller's graphics settings are saved
 * first and restored after drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ControlXBranding
{
    public static class BrandMark
    {
        public static void Draw(Graphics graphics, Image artwork, RectangleF bounds)
        {
            // Saving the state lets the smoothing and interpolation changes be undone at the end.
            GraphicsState state = graphics.Save();
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

            float wordHeight = bounds.Height * 0.24f;
            // The font grows with the height but stops at 34 px.
            float fontSize = Math.Min(34f, bounds.Height * 0.165f);
            using (Font mark = new Font("Segoe UI Variable Display", fontSize, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(235, 242, 252)))
            using (StringFormat format = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            })
            {
                graphics.DrawString("CONTROL", mark, brush,
                    new RectangleF(bounds.Left, bounds.Top, bounds.Width, wordHeight), format);
            }

            if (artwork != null)
            {
                float maxHeight = bounds.Height - wordHeight;
                // Uniform scale fitting the image into 90% of the width and the height left under
                // the word; e.g. bounds 200x100 and a 400x200 image give min(0.45, 0.38) = 0.38,
                // drawn 152x76 at 24 px in from the left and the top.
                float ratio = Math.Min(
                    (bounds.Width * 0.90f) / artwork.Width,
                    maxHeight / artwork.Height);
                float width = artwork.Width * ratio;
                float height = artwork.Height * ratio;
                graphics.DrawImage(
                    artwork,
                    bounds.Left + (bounds.Width - width) / 2f,
                    bounds.Top + wordHeight + (maxHeight - height) / 2f,
                    width,
                    height);
            }
            graphics.Restore(state);
        }
    }
}
