using System.Drawing;

namespace QuadaZo
{
    /// <summary>
    /// One detection, in frame pixels.
    /// </summary>
    internal sealed class Target
    {
        public RectangleF Box;
        public float Confidence;

        /// <summary>
        /// A record is [x, y, width, height, confidence]; a null or short record, or a box
        /// without area, gives null.
        /// </summary>
        public static Target FromRecord(float[] values)
        {
            if (values == null || values.Length < 5 || values[2] <= 0 || values[3] <= 0) return null;
            return new Target { Box = new RectangleF(values[0], values[1], values[2], values[3]), Confidence = values[4] };
        }
    }
}
