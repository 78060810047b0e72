/*
 * Edits an optional note and hands it back to the activity that started this one. The "message"
 * extra prefills the field unless it is empty or equals the prompt text. The Done key and the
 * confirm button both call ConfirmMessage, which returns the text as an Ok result under "message"
 * and finishes. Back or close ends the screen with no result set.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Views.InputMethods;

using Newtonsoft.Json;

using RaltaTor.Models;
using RaltaTor.Adapters;
using System.Globalization;
using System.Threading;
using RaltaTor.Helpers;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class VerProdutoMessageActivity : Activity
    {
        RaltaTor.Helpers.LoginHelper LoginHelper;

        SoftInputKeyboard inputHelper;

        EditText edtMsg;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_produto_msg);
            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");
            LoginHelper = new LoginHelper(this);
            // On recreation, the user saved under "savedUsuario" is deserialized and handed to
            // LoginHelper.
            if (bundle != null)
            {
                string savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
                }
            }

            edtMsg = FindViewById<EditText>(Resource.Id.edtMsg);
            var btnClose = FindViewById<ImageView>(Resource.Id.btnClose);
            var btnConfirm = FindViewById<Button>(Resource.Id.btnConfirmar);

            btnClose.Click += (c, e) => { OnBackPressed(); };

            edtMsg.EditorAction += (s, e) => {
                if (e.ActionId == ImeAction.Done)
                {
                    ConfirmMessage(edtMsg.Text);
                }
            };

            btnConfirm.Click += (c, e) => { ConfirmMessage(edtMsg.Text); };

            // The prompt "Deseja adicionar uma observação?" and an empty string count as no note
            // and leave the field blank. A real note is prefilled with the cursor at its end.
            if (Intent.GetStringExtra("message") != "" && Intent.GetStringExtra("message") != "Deseja adicionar uma observação?")
            {
                edtMsg.Text = Intent.GetStringExtra("message");
                edtMsg.SetSelection(edtMsg.Text.Length);
            }


            // Created last in OnCreate but before any handler can fire; ConfirmMessage and
            // OnBackPressed both depend on it.
            inputHelper = new SoftInputKeyboard(this);
            inputHelper.ShowForced(edtMsg, false);
        }

        /// <summary>
        /// Returns whatever is in the field, including an empty string, as an Ok result under the
        /// "message" key.
        /// </summary>
        public void ConfirmMessage(string message)
        {
            inputHelper.HideForced(edtMsg);
            Intent intent = new Intent();
            intent.PutExtra("message", message);
            SetResult(Result.Ok, intent);
            this.Finish();
        }

        /// <summary>
        /// Going back finishes the activity without calling SetResult, so the caller gets Canceled;
        /// the keyboard helper is then called on edtMsg.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            inputHelper.HideForced(edtMsg);
        }
    }
}
