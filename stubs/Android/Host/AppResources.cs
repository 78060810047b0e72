// Host: the app's resources at run time. Ids are the constants of the app's generated Resource class
// (see Resources.targets); the layout and values files are copied beside the program under Resources/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AndroidHost
{
    public static class AppResources
    {
        static readonly Dictionary<string, Dictionary<string, int>> byName = new Dictionary<string, Dictionary<string, int>>();
        static readonly Dictionary<int, (string type, string name)> byId = new Dictionary<int, (string, string)>();
        static Dictionary<string, XElement> values;

        public static Assembly App { get; private set; }

        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static void Load(Assembly app)
        {
            App = app;
            byName.Clear();
            byId.Clear();
            values = null;
            var designer = app.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
            Type resource = designer == null ? null : app.GetType(designer.FullName);
            AddConstants(resource);
            AddConstants(typeof(Android.Resource));
            AddConstants(typeof(Card.IO.Resource));
            AddConstants(typeof(AuditApp.Android.Resource));
            AddConstants(typeof(Xamarin.Facebook.Login.Resource));
        }

        static void AddConstants(Type resource)
        {
            if (resource == null) return;
            foreach (var nested in resource.GetNestedTypes())
            {
                if (!byName.TryGetValue(nested.Name, out var names))
                    byName[nested.Name] = names = new Dictionary<string, int>();
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    int id = (int)field.GetRawConstantValue();
                    names[field.Name] = id;
                    byId[id] = (nested.Name, field.Name);
                }
            }
        }

        /// <summary>The id of a resource by its type (Id, Layout, String ...) and name, or 0.</summary>
        public static int Id(string type, string name)
        {
            if (name == null) return 0;
            name = name.Replace('.', '_');
            return byName.TryGetValue(type, out var names) && names.TryGetValue(name, out int id) ? id : 0;
        }

        public static string Name(int id) => byId.TryGetValue(id, out var entry) ? entry.name : null;

        public static string TypeOf(int id) => byId.TryGetValue(id, out var entry) ? entry.type : null;

        /// <summary>"@string/x", "@+id/y" ... to an id; 0 when it names nothing known.</summary>
        public static int Reference(string reference)
        {
            if (reference == null || !reference.StartsWith("@")) return 0;
            string body = reference.TrimStart('@', '+');
            if (body.StartsWith("android:")) body = body.Substring(8);
            int slash = body.IndexOf('/');
            if (slash < 0) return 0;
            string type = body.Substring(0, slash);
            string name = body.Substring(slash + 1);
            string cls = type switch
            {
                "id" => "Id", "string" => "String", "layout" => "Layout", "color" => "Color", "drawable" => "Drawable",
                "mipmap" => "Mipmap", "style" => "Style", "menu" => "Menu", "array" => "Array", "dimen" => "Dimen",
                _ => char.ToUpperInvariant(type[0]) + type.Substring(1),
            };
            return Id(cls, name);
        }

        /// <summary>The file of a file-based resource (layout, menu, xml ...), or null.</summary>
        public static string File(int id)
        {
            if (!byId.TryGetValue(id, out var entry)) return null;
            string folder = entry.type == "Animation" ? "anim" : entry.type.ToLowerInvariant();
            if (!Directory.Exists(Folder)) return null;
            foreach (var dir in Directory.GetDirectories(Folder).Where(d => Path.GetFileName(d).Split('-')[0] == folder))
            {
                var file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileName(f).Split('.')[0] == entry.name);
                if (file != null) return file;
            }
            return null;
        }

        /// <summary>The element of values/*.xml that defines a value resource (string, color, array ...).</summary>
        public static XElement Value(int id)
        {
            if (!byId.TryGetValue(id, out var entry)) return null;
            if (values == null)
            {
                var all = new Dictionary<string, XElement>();
                string dir = Path.Combine(Folder, "values");
                if (Directory.Exists(dir))
                    foreach (var file in Directory.GetFiles(dir, "*.xml"))
                        foreach (var el in XDocument.Load(file).Root.Elements())
                        {
                            string n = (string)el.Attribute("name");
                            string type = el.Name.LocalName == "item" ? (string)el.Attribute("type") : el.Name.LocalName;
                            if (n != null && type != null)
                                all[Kind(type) + "/" + n.Replace('.', '_')] = el;
                        }
                values = all;
            }
            return values.TryGetValue(entry.type + "/" + entry.name, out var value) ? value : null;
        }

        static string Kind(string valuesElement) => valuesElement switch
        {
            "string" => "String", "color" => "Color", "dimen" => "Dimen", "style" => "Style", "bool" => "Boolean",
            "integer" => "Integer", "array" => "Array", "string-array" => "Array", "integer-array" => "Array",
            "plurals" => "Plurals", _ => valuesElement,
        };

        /// <summary>A string resource's text, with Android's escapes undone.</summary>
        public static string String(int id)
        {
            var el = Value(id);
            if (el == null) throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            return Unescape(el.Value);
        }

        /// <summary>Layout or values text: a literal, or a reference to a string resource.</summary>
        public static string Text(string value)
        {
            if (value == null) return null;
            if (value.StartsWith("@string/") || value.StartsWith("@android:string/"))
            {
                int id = Reference(value);
                return id == 0 ? value : String(id);
            }
            return Unescape(value);
        }

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@").Replace("\\?", "?");
        }
    }
}
