// Stand-in for android.app.Dialog, AlertDialog and ProgressDialog, and the dialog interfaces of
// android.content. The host keeps the dialogs that are showing and prints them over their activity.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.Content
{
    public interface IDialogInterface : Android.Runtime.IJavaObject { }

    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnCancelListener : Android.Runtime.IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly FrameLayout content;
        IDialogInterfaceOnDismissListener dismissListener;
        IDialogInterfaceOnCancelListener cancelListener;

        public Dialog(Context context)
        {
            Context = context;
            content = new FrameLayout(context);
        }

        public Context Context { get; }
        public Window Window { get; } = new Window();
        public bool IsShowing { get; private set; }
        internal bool Cancelable { get; private set; } = true;
        internal string Title { get; private set; }

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        public void SetTitle(string title) => Title = title;
        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// Accepts any feature and changes nothing in this stub; Android can return false for an
        /// unsupported feature and throws when it is called after content has been added.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;

        public void SetContentView(int layoutResID)
        {
            content.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, content, true);
        }

        public void SetContentView(View view)
        {
            content.RemoveAllViews();
            content.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => content.FindViewById<T>(id);

        public virtual void Show()
        {
            if (IsShowing) return;
            Phone.Current.ShowDialog(this);
            IsShowing = true;
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            UiThread.Run(() =>
            {
                Phone.Current.RemoveDialog(this);
                DismissEvent?.Invoke(this, EventArgs.Empty);
                dismissListener?.OnDismiss(this);
            });
        }

        public void Cancel()
        {
            if (!IsShowing) return;
            CancelEvent?.Invoke(this, EventArgs.Empty);
            cancelListener?.OnCancel(this);
            Dismiss();
        }

        /// <summary>What the screen shows of this dialog, above its views.</summary>
        internal virtual IEnumerable<string> Lines() => Title == null ? Enumerable.Empty<string>() : new[] { Title };

        /// <summary>Its title or message, else the first text of its views: what names it in the host's errors.</summary>
        internal string Name => Lines().FirstOrDefault() ?? content.Descendants().OfType<TextView>().FirstOrDefault(t => t.IsShown && t.Text != "")?.Text ?? "";

        /// <summary>Taps the button (or list entry) with that text; false when there is none.</summary>
        internal virtual bool Tap(string text)
        {
            var button = content.Descendants().OfType<TextView>().FirstOrDefault(b => b.IsShown && b.Text == text && (b.HasClickHandler || b is CompoundButton));
            if (button == null) return false;
            if (!button.Enabled) throw new HostException("\"" + text + "\" is disabled");
            button.PerformClick();
            return true;
        }
    }

    public class AlertDialog : Dialog
    {
        internal sealed class Button
        {
            public string Text;
            public EventHandler<DialogClickEventArgs> Handler;
        }

        internal string message;
        internal readonly Button[] buttons = new Button[3];
        internal string[] items;
        internal EventHandler<DialogClickEventArgs> itemsHandler;

        public AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => this.message = message;
        public void SetMessage(Java.Lang.ICharSequence message) => this.message = message?.ToString();

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) =>
            buttons[-whichButton - 1] = new Button { Text = text, Handler = handler };

        internal override IEnumerable<string> Lines()
        {
            foreach (var line in base.Lines()) yield return line;
            if (message != null) yield return message;
            if (items != null)
                for (int i = 0; i < items.Length; i++)
                    yield return "- " + items[i];
            var texts = buttons.Where(b => b != null).Select(b => "[" + b.Text + "]").ToList();
            if (texts.Count > 0) yield return string.Join(" ", texts);
        }

        internal override bool Tap(string text)
        {
            if (items != null)
                for (int i = 0; i < items.Length; i++)
                    if (items[i] == text)
                    {
                        itemsHandler?.Invoke(this, new DialogClickEventArgs(i));
                        Dismiss();
                        return true;
                    }
            for (int i = 0; i < buttons.Length; i++)
                if (buttons[i] != null && buttons[i].Text == text)
                {
                    buttons[i].Handler?.Invoke(this, new DialogClickEventArgs(-i - 1));
                    Dismiss();
                    return true;
                }
            return base.Tap(text);
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { dialog.message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-1, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-2, text, handler); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.items = items; dialog.itemsHandler = handler; return this; }

            /// <summary>
            /// Each call shows and returns the one dialog this builder made in its constructor, so
            /// settings made between calls change that same dialog; Android's Builder creates a new
            /// dialog on each show.
            /// </summary>
            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        public bool Indeterminate { get; set; }
        /// <summary>
        /// The format is ignored in this stub; Android uses it for the progress numbers under the
        /// bar.
        /// </summary>
        public void SetProgressNumberFormat(string format) { }

        internal override IEnumerable<string> Lines() => base.Lines().Select(l => l == message ? "(wait) " + l : l);
    }
}
