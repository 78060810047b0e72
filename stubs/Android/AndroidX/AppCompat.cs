// Stand-in for AndroidX AppCompat: AppCompatActivity with its support action bar (a Toolbar that shows
// the title and the Up arrow as a view with id Home), and its AlertDialog.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidHost;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>The toolbar shows the activity's title unless its layout gives one.</summary>
        public void SetSupportActionBar(Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            if (toolbar == null) return;
            toolbar.Title ??= Title;
            toolbar.navigation.Click += (s, e) => OnOptionsItemSelected(new Android.Views.MenuItem(Android.Resource.Id.Home));
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        readonly Toolbar toolbar;

        internal ActionBar(Toolbar toolbar) { this.toolbar = toolbar; }

        public string Title
        {
            get => toolbar.Title;
            set => toolbar.Title = value;
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => toolbar.navigation.Visibility = showHomeAsUp ? ViewStates.Visible : ViewStates.Gone;
        /// <summary>
        /// This does nothing in this stub, while Android's ActionBar shows or hides its home icon
        /// or logo according to it.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHome) { }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context) { }

        public new class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            /// <summary>
            /// Unlike Android's builder, which only stores its settings until Create or Show, this
            /// one makes the dialog at once and passes each setting straight to it.
            /// </summary>
            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetMessage(Java.Lang.ICharSequence message) { dialog.SetMessage(message); return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-1, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-2, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-3, text, handler); return this; }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        internal readonly ImageButton navigation;

        public Toolbar(Context context) : base(context)
        {
            navigation = new ImageButton(context) { Id = Android.Resource.Id.Home, Visibility = ViewStates.Gone };
            AddView(navigation);
        }

        public string Title { get; set; }

        internal override void OnInflate(Dictionary<string, string> attributes)
        {
            if (attributes.TryGetValue("title", out var t)) Title = AppResources.Text(t);
        }

        internal override string Describe() => Title != null ? ScreenPrinter.Quote(Title) : null;
    }
}
