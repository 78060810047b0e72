// Stand-in for the AuditApp rating prompt library: once the uses and the time allow, Run asks the user to rate
// the app (the store page opens), to be reminded later, never to be asked again, or for a suggestion, which is
// raised as UserResponded. Its counts live in the app's data folder.
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AuditApp.Common
{
    public class UserSuggestionEventArgs : EventArgs
    {
        public UserSuggestionEventArgs(string userResponse) { UserResponse = userResponse; }
        public string UserResponse { get; }
    }
}

namespace AuditApp.Android
{
    /// <summary>The library's view ids (merged with the app's, as a library's resources are).</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int audit_user_identifier = 0x7e0a0100;
            public const int audit_suggestion = 0x7e0a0101;
        }
    }

    public sealed class AndroidInterceptAudit
    {
        // title, remind later, never, rate, could be better, suggestion request, identifier hint, suggestion hint,
        // empty suggestion error, confirm
        string[] texts = new string[10];

        public static AndroidInterceptAudit Instance { get; } = new AndroidInterceptAudit();

        public event EventHandler<AuditApp.Common.UserSuggestionEventArgs> UserResponded;

        public int UsesUntilPrompt { get; set; }
        public TimeSpan TimeUntilPrompt { get; set; }
        public TimeSpan RemindLaterTimeToWait { get; set; }
        public bool ShowUserIdentifierTextfield { get; set; }

        public void Localize(string title, string remindLater, string never, string rate, string couldBeBetter, string suggestionRequest,
            string userIdentifierHint, string suggestionHint, string emptySuggestionError, string confirm) =>
            texts = new[] { title, remindLater, never, rate, couldBeBetter, suggestionRequest, userIdentifierHint, suggestionHint, emptySuggestionError, confirm };

        /// <summary>Counts a use and shows the prompt when the uses and the time since the first use allow.</summary>
        public void Run(Activity activity)
        {
            var prefs = activity.GetSharedPreferences("auditapp", FileCreationMode.Private);
            long now = DateTime.UtcNow.Ticks;
            long firstUse = prefs.GetLong("first_use", now);
            int uses = prefs.GetInt("uses", 0) + 1;
            prefs.Edit().PutLong("first_use", firstUse).PutInt("uses", uses).Commit();
            if (prefs.GetBoolean("answered", false) || uses < UsesUntilPrompt || now - firstUse < TimeUntilPrompt.Ticks || now < prefs.GetLong("remind_at", 0)) return;
            new AlertDialog.Builder(activity).SetTitle(texts[0]).SetItems(new[] { texts[3], texts[4], texts[1], texts[2] }, (s, e) =>
            {
                if (e.Which == 2)
                {
                    prefs.Edit().PutLong("remind_at", DateTime.UtcNow.Ticks + RemindLaterTimeToWait.Ticks).Commit();
                    return;
                }
                if (e.Which == 1)
                {
                    AskSuggestion(activity, prefs);
                    return;
                }
                prefs.Edit().PutBoolean("answered", true).Commit();
                if (e.Which == 0) activity.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + activity.PackageName)));
            }).Show();
        }

        void AskSuggestion(Activity activity, ISharedPreferences prefs)
        {
            var dialog = new Dialog(activity);
            dialog.SetTitle(texts[5]);
            var form = new LinearLayout(activity) { Orientation = Orientation.Vertical };
            form.AddView(new EditText(activity) { Id = Resource.Id.audit_user_identifier, Hint = texts[6], Visibility = ShowUserIdentifierTextfield ? ViewStates.Visible : ViewStates.Gone });
            var suggestion = new EditText(activity) { Id = Resource.Id.audit_suggestion, Hint = texts[7] };
            form.AddView(suggestion);
            var confirm = new Button(activity) { Text = texts[9] };
            form.AddView(confirm);
            dialog.SetContentView(form);
            confirm.Click += delegate
            {
                if (suggestion.Text.Trim() == "")
                {
                    Toast.MakeText(activity, texts[8], ToastLength.Short).Show();
                    return;
                }
                prefs.Edit().PutBoolean("answered", true).Commit();
                dialog.Dismiss();
                UserResponded?.Invoke(this, new AuditApp.Common.UserSuggestionEventArgs(suggestion.Text));
            };
            dialog.Show();
        }
    }
}
