// Stand-in for Square.Picasso (the Xamarin binding of Square's image loader): loads the image file
// into the ImageView and keeps the bitmap on it; resize/crop only record the wish (nothing is drawn).
using System;
using Android.Graphics;
using Android.Widget;

namespace Square.Picasso
{
    public interface ITransformation : Android.Runtime.IJavaObject
    {
        Bitmap Transform(Bitmap source);
    }

    public class Picasso
    {
        static readonly Picasso instance = new Picasso();

        public static Picasso Get() => instance;

        public RequestCreator Load(Java.IO.File file) => new RequestCreator(file?.AbsolutePath);

        /// <summary>Into loads at once here, so no request is ever pending on the view.</summary>
        public void CancelRequest(ImageView view) { }
    }

    public class RequestCreator
    {
        readonly string path;
        ITransformation transformation;

        internal RequestCreator(string path) { this.path = path; }

        public RequestCreator CenterCrop() => this;
        public RequestCreator CenterInside() => this;
        public RequestCreator Resize(int width, int height) => this;

        public RequestCreator Transform(ITransformation transformation)
        {
            this.transformation = transformation;
            return this;
        }

        public void Into(ImageView target) => Into(target, null, null);

        /// <summary>Decodes the file; on success the bitmap is set on the view and onSuccess runs, else onError.</summary>
        public void Into(ImageView target, Action onSuccess, Action<Java.Lang.Exception> onError)
        {
            Bitmap bitmap = path != null && System.IO.File.Exists(path) ? BitmapFactory.DecodeFile(path) : null;
            if (bitmap == null)
            {
                onError?.Invoke(new Java.Lang.Exception("Image not loaded: " + path));
                return;
            }
            if (transformation != null)
                bitmap = transformation.Transform(bitmap);
            target.SetImageBitmap(bitmap);
            onSuccess?.Invoke();
        }
    }
}
