// Host: the facts of src/AndroidManifest.xml (copied beside the program) that the phone reads.
using System;
using System.IO;
using System.Xml.Linq;

namespace AndroidHost
{
    public static class Manifest
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static XElement root;

        static XElement Root
        {
            get
            {
                if (root == null)
                {
                    string file = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
                    root = File.Exists(file) ? XDocument.Load(file).Root : new XElement("manifest");
                }
                return root;
            }
        }

        /// <summary>
        /// With no AndroidManifest.xml beside the program the root is an empty manifest element, so
        /// Package is always "app", VersionName "1.0" and Icon null, where a real app always
        /// declares its package.
        /// </summary>
        public static string Package => (string)Root.Attribute("package") ?? "app";
        public static string VersionName => (string)Root.Attribute(android + "versionName") ?? "1.0";
        public static string Label => (string)Root.Element("application")?.Attribute(android + "label") ?? Package;
        public static string Icon => (string)Root.Element("application")?.Attribute(android + "icon");
    }
}
