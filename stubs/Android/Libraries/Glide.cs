// Stand-in for Glide (an image loading library): no image is fetched or drawn; the ImageView keeps the address
// it was given, and the screen shows it.
using Android.Content;
using Android.Widget;
using Com.Bumptech.Glide.Request;

namespace Com.Bumptech.Glide
{
    public static class Glide
    {
        public static RequestManager With(Context context) => new RequestManager();
    }

    public sealed class RequestManager : Java.Lang.Object
    {
        public RequestBuilder Load(string model) => new RequestBuilder(model);

        /// <summary>Cancels the view's load: it keeps no address.</summary>
        public void Clear(ImageView view) => view.Source = null;
    }

    public sealed class RequestBuilder : Java.Lang.Object
    {
        readonly string model;

        internal RequestBuilder(string model) { this.model = model; }

        public RequestBuilder Apply(RequestOptions options) => this;

        public void Into(ImageView view) => view.Source = model;
    }
}

namespace Com.Bumptech.Glide.Request
{
    public class RequestOptions : Java.Lang.Object
    {
        public RequestOptions Transforms(params Load.ITransformation[] transformations) => this;
    }
}

namespace Com.Bumptech.Glide.Load
{
    public interface ITransformation : Android.Runtime.IJavaObject { }
}

namespace Com.Bumptech.Glide.Load.Resource.Bitmap
{
    public class CenterCrop : Java.Lang.Object, ITransformation { }

    public class FitCenter : Java.Lang.Object, ITransformation { }

    public class RoundedCorners : Java.Lang.Object, ITransformation
    {
        public RoundedCorners(int roundingRadius) { }
    }
}
