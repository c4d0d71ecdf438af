// Stand-in for ZXing.Net.Mobile (ZXing.Mobile): the scanner is the device's camera, which "scans"
// the code the user gives the device (AndroidHost.CameraScan); the writer renders barcodes into
// the stand-in Bitmap with the real ZXing.Net encoder.
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using ZXing.Common;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public bool UseCustomOverlay { get; set; }
        public string CancelButtonText { get; set; }
        public string FlashButtonText { get; set; }

        public static void Initialize(Application app) { }

        /// <summary>Null when the camera has no code (the user cancelled).</summary>
        public Task<Result> Scan()
        {
            string code = AndroidHost.CameraScan?.Invoke();
            return Task.FromResult(code == null ? null : new Result(code, null, null, BarcodeFormat.QR_CODE));
        }
    }

    public class BarcodeWriter : BarcodeWriter<Bitmap> { }

    public class BitmapRenderer : ZXing.Rendering.IBarcodeRenderer<Bitmap>
    {
        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int w = matrix.Width, h = matrix.Height;
            var pixels = new int[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = matrix[x, y] ? unchecked((int)0xFF000000) : unchecked((int)0xFFFFFFFF);
            var bitmap = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
            bitmap.SetPixels(pixels, 0, w, 0, 0, w, h);
            return bitmap;
        }
    }
}
