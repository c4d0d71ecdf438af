using System;
using Android.Graphics;
using Square.Picasso;

namespace DeliveryMobile
{
    /// <summary>
    /// Picasso transformation that rounds the corners of a photo: the pixels outside a corner's
    /// circle become transparent. The radius is in pixels; roundType (PhotoRoundType) names the
    /// rounded corners, and "none" or a radius of 0 leaves the photo as it is.
    /// </summary>
    public class RoundTransform : Java.Lang.Object, ITransformation
    {
        private readonly float round;
        private readonly string roundType;

        public RoundTransform(float round, string roundType)
        {
            this.round = round;
            this.roundType = roundType ?? PhotoRoundType.All;
        }

        public string Key => $"round({round},{roundType})";

        public Bitmap Transform(Bitmap source)
        {
            if (round <= 0f || roundType == PhotoRoundType.None)
            {
                return source;
            }

            bool all = roundType == PhotoRoundType.All;
            bool topLeft = all || roundType == PhotoRoundType.Top || roundType == PhotoRoundType.Left;
            bool topRight = all || roundType == PhotoRoundType.Top || roundType == PhotoRoundType.Right;
            bool bottomLeft = all || roundType == PhotoRoundType.Bottom || roundType == PhotoRoundType.Left;
            bool bottomRight = all || roundType == PhotoRoundType.Bottom || roundType == PhotoRoundType.Right;

            // Picasso hands over an immutable bitmap, so the corners are cut on a copy.
            var result = source.Copy(Bitmap.Config.Argb8888, true);
            int w = result.Width, h = result.Height;
            int r = (int)Math.Min(round, Math.Min(w, h) / 2f);

            for (int y = 0; y < r; y++)
            {
                for (int x = 0; x < r; x++)
                {
                    double dx = r - x - 0.5, dy = r - y - 0.5;
                    if (dx * dx + dy * dy <= r * r)
                    {
                        continue;
                    }
                    if (topLeft) result.SetPixel(x, y, Color.Transparent);
                    if (topRight) result.SetPixel(w - 1 - x, y, Color.Transparent);
                    if (bottomLeft) result.SetPixel(x, h - 1 - y, Color.Transparent);
                    if (bottomRight) result.SetPixel(w - 1 - x, h - 1 - y, Color.Transparent);
                }
            }

            source.Recycle();
            return result;
        }
    }
}
