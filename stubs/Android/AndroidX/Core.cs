// Stand-in for AndroidX Core's ContextCompat. The app imports its namespace but calls none of its methods.
namespace AndroidX.Core.Content
{
    public static class ContextCompat { }
}
