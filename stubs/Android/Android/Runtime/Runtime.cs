// Stand-in for Android.Runtime of Mono.Android: the binding attributes, JavaCast and the resource-id hook.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>Names the app's generated Resource class (written by the resource-id build step).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    /// <summary>
    /// Xamarin updates library resource ids here. On this host the ids are constants of the app's own
    /// Resource class, read by reflection (AndroidHost.AppResources), so there is nothing to update.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public static class Extensions
    {
        /// <summary>Java's checked cast; here a .NET cast.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)(object)instance;
        }
    }
}
