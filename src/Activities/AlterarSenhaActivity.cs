/*
 * Collects a new password twice and returns it to the caller only if the first entry has at least
 * 5 characters after trimming and both entries match after trimming. The trimmed value goes back
 * in the 'newPassword' extra with Result.Ok; nothing is sent to a server here. The signed-in user
 * is saved and restored through LoginHelper across recreation, in the same way as in
 * AlterarDadosCadActivity.
 */
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AlterarSenhaActivity : AppCompatActivity
    {
        LoginHelper LoginHelper;
        Usuario usuario;

        SoftInputKeyboard SoftInputKeyboard;

        EditText edtNovaSenha;
        EditText edtConfirmarSenha;
        Button btnConfirmar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            Title = "Alterar Senha";
            SetContentView(Resource.Layout.activity_alterar_senha);

            CrashAnalyticsPush.Start();

            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // Restores any saved user into LoginHelper before reading it back. The usuario field
            // is used only by OnSaveInstanceState.
            LoginHelper = new LoginHelper(this);
            if (bundle != null)
            {
                var savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
            }
            usuario = LoginHelper.GetUsuario();

            edtNovaSenha = FindViewById<EditText>(Resource.Id.edtNovaSenha);
            edtConfirmarSenha = FindViewById<EditText>(Resource.Id.edtConfirmarSenha);
            btnConfirmar = FindViewById<Button>(Resource.Id.btnConfirmar);

            SoftInputKeyboard = new SoftInputKeyboard(this);

            // Pressing Done on the confirmation field submits the form. Other editor actions are
            // left unhandled so that default processing continues.
            edtConfirmarSenha.EditorAction += (s, e) => {
                e.Handled = false;

                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    btnConfirmar.PerformClick();

                    e.Handled = true;
                }
            };

            // Both entries are compared after trimming, so 'abcde ' and 'abcde' count as equal,
            // and the trimmed value is the one returned.
            btnConfirmar.Click += (s, e) =>
            {
                if(edtNovaSenha.Text.Trim().Length < 5)
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Atenção!");
                    alert.SetMessage("Informe uma senha com pelo menos 5 caracteres.");
                    alert.SetPositiveButton("OK", (sender2, e2) => {
                        edtNovaSenha.RequestFocus();
                    });
                    alert.Show();
                }
                else if (edtNovaSenha.Text.Trim() != edtConfirmarSenha.Text.Trim())
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Atenção!");
                    alert.SetMessage("A confirmação de senha e a senha devem ser iguais.");
                    alert.SetPositiveButton("OK", (sender2, e2) => {
                        edtConfirmarSenha.RequestFocus();
                    });
                    alert.Show();
                }
                else
                {
                    // A fresh intent carries only the password back; the caller reads it in
                    // OnActivityResult.
                    var intent = new Intent();
                    intent.PutExtra("newPassword", edtNovaSenha.Text.Trim());

                    SetResult(Result.Ok, intent);
                    Finish();
                }
            };

            edtNovaSenha.RequestFocus();
        }

        /// <summary>
        /// Keeps the user across recreation under the same key that OnCreate reads.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (usuario != null)
            {
                var savedUsuario = JsonConvert.SerializeObject(usuario);
                outState.PutString("savedUsuario", savedUsuario);
            }

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// The up arrow shown by the toolbar acts like the back button.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    {
                        this.OnBackPressed();
                        break;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Hides the keyboard for whichever of the two fields has focus when the activity stops.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();

            if (edtNovaSenha.HasFocus) SoftInputKeyboard.HideForced(edtNovaSenha);
            else if (edtConfirmarSenha.HasFocus) SoftInputKeyboard.HideForced(edtConfirmarSenha);
        }
    }
}
