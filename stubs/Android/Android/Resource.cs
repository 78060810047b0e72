// Stand-in for the framework's own resources (android.R) that the app names.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332;
            public const int Content = 16908290;
            public const int Text1 = 16908308;
        }

        public sealed class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleListItem1 = 17367043;
        }

        public sealed class Drawable
        {
            public const int IcMenuGallery = 17301567;
        }
    }
}
