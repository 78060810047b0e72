/*
 * Lets the user write a free-text message and returns it to the activity that started this one.
 * OnCreate prefills the field from the "message" extra. The Done key and the confirm button both
 * call ConfirmMessage, which returns the text as an Ok result under the same key and finishes.
 * Closing or going back finishes without setting a result.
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
using System.Globalization;
using System.Threading;
using RaltaTor.Helpers;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class FaleConoscoMessageActivity : Activity
    {
        RaltaTor.Helpers.LoginHelper LoginHelper;

        SoftInputKeyboard inputHelper;

        EditText edtMsg;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_fale_conosco_msg);
            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");
            LoginHelper = new LoginHelper(this);
            // When recreated from saved state, puts the user stored under "savedUsuario" back into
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

            // An empty string or the placeholder "Mensagem" is not copied in, so the field starts
            // blank. Otherwise the text is prefilled and the cursor is placed after its last
            // character.
            if (Intent.GetStringExtra("message") != "" && Intent.GetStringExtra("message") != "Mensagem")
            {
                edtMsg.Text = Intent.GetStringExtra("message");
                edtMsg.SetSelection(edtMsg.Text.Length);
            }


            // Must exist before ConfirmMessage or OnBackPressed can run, since both call
            // HideForced on it for edtMsg.
            inputHelper = new SoftInputKeyboard(this);
            inputHelper.ShowForced(edtMsg, false);
        }

        /// <summary>
        /// The text goes back under the same "message" key the activity read its prefill from, with
        /// Result.Ok.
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
        /// base.OnBackPressed finishes without SetResult, so the caller receives a Canceled result;
        /// HideForced runs on edtMsg afterwards.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            inputHelper.HideForced(edtMsg);
        }
    }
}
