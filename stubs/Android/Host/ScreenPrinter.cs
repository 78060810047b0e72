// Host: prints the screen as text: each visible view that has an id, a text or a row number, indented
// under its parent, with its type, id and state.
using System.Text;
using Android.Views;

namespace AndroidHost
{
    sealed class ScreenPrinter
    {
        readonly StringBuilder text = new StringBuilder();

        public static string Quote(string s) => "\"" + s.Replace("\n", "\\n") + "\"";

        public void Line(int depth, string line) => text.Append(' ', depth * 2).AppendLine(line);

        public void Views(ViewGroup root, int depth)
        {
            foreach (var child in root.Children) View(root, child, depth);
        }

        void View(ViewGroup parent, View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible) return;
            string id = AppResources.TypeOf(view.Id) == "Id" ? AppResources.Name(view.Id) : null;
            string description = view.Describe();
            string label = parent.ChildLabel(view);
            if (id != null || description != null || label != null)
            {
                var line = new StringBuilder(label ?? "").Append(view.GetType().Name);
                if (id != null) line.Append(' ').Append(id);
                if (description != null) line.Append(' ').Append(description);
                if (!view.Enabled) line.Append(" (disabled)");
                Line(depth, line.ToString());
                depth++;
            }
            if (view is ViewGroup group) Views(group, depth);
        }

        public override string ToString() => text.ToString();
    }
}
