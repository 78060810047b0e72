// Stand-in for android.view.LayoutInflater: reads the app's layout files (Resources/layout/*.xml) and
// makes the views they name, with the attributes a screen relies on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Android.Content;
using AndroidHost;

namespace Android.Views
{
    public class InflateException : Exception
    {
        public InflateException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly XNamespace app = "http://schemas.android.com/apk/res-auto";
        static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>();

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            XElement element = Load(resource);
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                foreach (var child in element.Elements()) AddChild(root, child);
                return root;
            }
            View view = Create(element, root?.Context ?? Context, root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        /// <summary>The layout file's root element; the framework's own layouts are built in.</summary>
        static XElement Load(int resource)
        {
            // Android's versions of these two layouts also set text appearance and padding; here
            // both are a bare TextView whose only attribute is the id text1.
            if (resource == Android.Resource.Layout.SimpleListItem1 || resource == Android.Resource.Layout.SimpleSpinnerItem)
                return new XElement("TextView", new XAttribute(android + "id", "@android:id/text1"));
            string file = AppResources.File(resource);
            if (file == null) throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            return XDocument.Load(file, LoadOptions.SetLineInfo).Root;
        }

        void AddChild(ViewGroup parent, XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "requestFocus":
                    parent.RequestFocus();
                    return;
                case "include":
                    int layout = AppResources.Reference((string)element.Attribute("layout"));
                    XElement included = Load(layout);
                    if (included.Name.LocalName == "merge")
                    {
                        foreach (var child in included.Elements()) AddChild(parent, child);
                        return;
                    }
                    View view = Create(included, parent.Context, parent);
                    // Android's include also applies its own layout_width and layout_height to the
                    // included view; this stub copies only id and visibility.
                    if (element.Attribute(android + "id") != null) view.Id = AppResources.Reference((string)element.Attribute(android + "id"));
                    if (element.Attribute(android + "visibility") != null) view.Visibility = Visibility((string)element.Attribute(android + "visibility"));
                    parent.AddView(view);
                    return;
                default:
                    parent.AddView(Create(element, parent.Context, parent));
                    return;
            }
        }

        View Create(XElement element, Context context, ViewGroup parent)
        {
            string name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            Type type = ViewType(name);
            if (type == null)
                throw new InflateException("Binary XML file line #" + ((IXmlLineInfo)element).LineNumber + ": Error inflating class " + name);
            View view;
            try
            {
                // Android calls the constructor that takes the attribute set; here the view is
                // made with the context alone and gets its attributes afterwards through
                // OnInflate, so a constructor that reads attributes sees none.
                view = (View)Activator.CreateInstance(type, context);
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException("Error inflating class " + name, e.InnerException);
            }
            var attributes = new Dictionary<string, string>();
            foreach (var a in element.Attributes().Where(a => a.Name.Namespace == android || a.Name.Namespace == app))
                if (a.Name.Namespace == android || !attributes.ContainsKey(a.Name.LocalName)) attributes[a.Name.LocalName] = a.Value;
            if (attributes.TryGetValue("id", out var id)) view.Id = AppResources.Reference(id);
            if (attributes.TryGetValue("visibility", out var visibility)) view.Visibility = Visibility(visibility);
            if (attributes.TryGetValue("enabled", out var enabled)) view.Enabled = enabled != "false";
            if (attributes.TryGetValue("clickable", out var clickable)) view.Clickable = clickable == "true";
            if (parent != null) view.LayoutParameters = parent.NewLayoutParams(Size(attributes, "layout_width"), Size(attributes, "layout_height"));
            view.OnInflate(attributes);
            if (view is ViewGroup group)
                foreach (var child in element.Elements()) AddChild(group, child);
            else if (element.Elements().Any(e => e.Name.LocalName == "requestFocus"))
                view.RequestFocus();
            view.OnFinishInflateInternal();
            return view;
        }

        /// <summary>layout_width or layout_height in pixels (dp at the host's density 2), or MatchParent / WrapContent.</summary>
        static int Size(Dictionary<string, string> attributes, string name)
        {
            if (!attributes.TryGetValue(name, out var v) || v == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            if (v == "match_parent" || v == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            // Unlike Android, no dimension resources are resolved and every unit but px counts as
            // dp at density 2: "16dp" or "16sp" gives 32, "10.5dp" reads only 10 and gives 20,
            // "24px" gives 24, and "@dimen/x" has no leading digits and gives WrapContent.
            return int.TryParse(new string(v.TakeWhile(char.IsDigit).ToArray()), out int n) ? (v.EndsWith("px") ? n : n * 2) : ViewGroup.LayoutParams.WrapContent;
        }

        static ViewStates Visibility(string value) => value switch
        {
            "gone" => ViewStates.Gone,
            "invisible" => ViewStates.Invisible,
            _ => ViewStates.Visible,
        };

        /// <summary>
        /// A layout tag to its view class: framework names ("TextView") are looked up in Android.Widget,
        /// Android.Views and Android.Webkit; qualified names (androidx..., the app's own views) by class name.
        /// </summary>
        static Type ViewType(string name)
        {
            lock (viewTypes)
            {
                if (viewTypes.TryGetValue(name, out var known)) return known;
                string simple = name.Substring(name.LastIndexOf('.') + 1);
                Type found = null;
                if (!name.Contains('.'))
                    found = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }
                        .Select(ns => typeof(View).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null);
                // Android needs the full class name for views outside its own packages; here,
                // failing that, any non-abstract View with the same simple name in this assembly
                // or the app's is taken, preferring a case-insensitive full-name match.
                if (found == null)
                {
                    var assemblies = new[] { typeof(View).Assembly, AppResources.App }.Where(a => a != null).Distinct();
                    var candidates = assemblies.SelectMany(a => a.GetTypes())
                        .Where(t => t.Name == simple && typeof(View).IsAssignableFrom(t) && !t.IsAbstract).ToList();
                    found = candidates.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                        ?? candidates.FirstOrDefault();
                }
                viewTypes[name] = found;
                return found;
            }
        }
    }
}
