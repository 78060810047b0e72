/*
 * Collects name, DDD and mobile and sends them either as a new account, when an "email" extra is
 * present, or as an update of the logged-in user. BtnConfirmarClick validates the fields, shows a
 * non-cancelable progress dialog and starts asyncConcluirCadastro. That method hands the server's
 * answer to LoginActivity.Entrar and branches on the string it returns. "ok" sets Result.Ok and
 * closes; "unauthorized" opens LoginActivity with request code 1, whose result OnActivityResult
 * passes on. A taken e-mail or CPF/CNPJ, and any other failure, each get their own dialog.
 */
using System;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    /// <summary>
    /// Name, DDD and mobile, the last step of a sign-up. With CadastroEmailActivity's extras it creates
    /// the account and logs in; without them it completes the logged-in user (Facebook sign-up).
    /// Returns Result.Ok when done.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CompletarCadastroActivity : AppCompatActivity
    {
        LoginHelper LoginHelper;
        Usuario usuario;
        EditText edtNome;
        EditText edtDDD;
        EditText edtCelular;
        Button btnConfirmar;
        /// <summary>
        /// One dialog instance is reused for every attempt; it is shown here before the request and
        /// dismissed once Entrar has answered.
        /// </summary>
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            Title = "Completar Cadastro";
            SetContentView(Resource.Layout.completar_cadastro);

            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);
            if (bundle != null && bundle.GetString("savedUsuario") is string savedUsuario)
                LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
            usuario = LoginHelper.GetUsuario();

            edtNome = FindViewById<EditText>(Resource.Id.edtNome);
            edtDDD = FindViewById<EditText>(Resource.Id.edtDDD);
            edtCelular = FindViewById<EditText>(Resource.Id.edtCelular);
            btnConfirmar = FindViewById<Button>(Resource.Id.btnConfirmar);

            FindViewById<ImageView>(Resource.Id.btnBack).Click += delegate
            {
                OnBackPressed();
            };

            // Completing a user: what the account already has is shown (the Facebook name).
            if (Intent.GetStringExtra("email") == null && usuario != null)
            {
                edtNome.Text = usuario.name;
                edtDDD.Text = usuario.ddd;
                edtCelular.Text = usuario.celular;
            }
            // Only a "J" person type changes the hint; any other value, or no extra, keeps the
            // layout's hint.
            if (Intent.GetStringExtra("tipoPessoa") == "J")
                edtNome.Hint = "Nome do Responsável";

            // Done on the last field runs the same validation as tapping the button; other IME
            // actions stay unhandled and keep their default behaviour.
            edtCelular.EditorAction += (s, e) =>
            {
                e.Handled = false;
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    btnConfirmar.PerformClick();
                    e.Handled = true;
                }
            };

            progressDialog = new ProgressDialog(this);

            btnConfirmar.Click += (s, e) =>
            {
                BtnConfirmarClick();
            };
        }

        /// <summary>
        /// AlterarDadosCadActivity's checks, in screen order, stopping at the first failure.
        /// </summary>
        void BtnConfirmarClick()
        {
            string mensagem = null;
            EditText campo = null;
            // The length is counted after trimming, so "Ana  " counts as 3 characters and is
            // rejected.
            if (edtNome.Text.Trim().Length < 5)
            {
                mensagem = "Informe um nome com pelo menos 5 caracteres.";
                campo = edtNome;
            }
            else if (!RegexValidations.IsValidDDD(edtDDD.Text))
            {
                mensagem = "Informe um DDD válido.";
                campo = edtDDD;
            }
            else if (!RegexValidations.IsValidCelular(edtCelular.Text))
            {
                mensagem = "Informe um celular válido.";
                campo = edtCelular;
            }

            if (mensagem != null)
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage(mensagem);
                alert.SetPositiveButton("OK", (sender2, e2) => {
                    // mensagem and campo are always set together, so campo is never null when this
                    // dialog shows.
                    campo.RequestFocus();
                });
                alert.Show();
                return;
            }

            progressDialog.SetMessage("Realizando cadastro ...");
            progressDialog.SetCancelable(false);
            // The dialog cannot be cancelled, which blocks a second submission until
            // asyncConcluirCadastro dismisses it.
            progressDialog.Show();
            asyncConcluirCadastro();
        }

        async void asyncConcluirCadastro()
        {
            string email = Intent.GetStringExtra("email");
            string tipoPessoa = Intent.GetStringExtra("tipoPessoa");
            UsuariosApp usuariosApp = new UsuariosApp(LoginHelper);

            // Whether the "email" extra is present chooses the path. Only new accounts also send
            // the app's VersionName and "android". The name is trimmed, but DDD and mobile are
            // sent as typed.
            string result = email != null
                ? await usuariosApp.TryCadastrarUsuario(email, Intent.GetStringExtra("senha"), tipoPessoa, Intent.GetStringExtra("cpfCnpj"), Intent.GetStringExtra("razaoSocial"),
                    edtNome.Text.Trim(), edtDDD.Text, edtCelular.Text, PackageManager.GetPackageInfo(PackageName, 0).VersionName, "android")
                : await usuariosApp.TryCompletarCadastro(usuario, edtNome.Text.Trim(), edtDDD.Text, edtCelular.Text);

            string retorno;
            try
            {
                // The e-mail comes from the extra or else from the current user. The Facebook flag
                // is true only on the completion path for a Facebook user. If Entrar throws,
                // retorno becomes "error" and the code falls through to the connection dialog.
                retorno = LoginActivity.Entrar(this, result, email ?? usuario?.email, email == null && usuario?.isFacebook == true);
            }
            catch (Exception ex)
            {
                ExceptionTracking.logException("Activities.CompletarCadastroActivity: asyncConcluirCadastro", ex);
                retorno = "error";
            }
            // The progress dialog is dismissed before any navigation or alert below.
            progressDialog.Dismiss();

            if (retorno == "ok")
            {
                SetResult(Result.Ok);
                Finish();
                return;
            }
            if (retorno == "unauthorized")
            {
                // OnActivityResult passes the login's result on and closes this screen.
                LoginHelper.ClearUsuario(Application);
                StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                return;
            }

            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetCancelable(false);
            if (retorno == "email-exists" || retorno == "cpf-cnpj-exists")
            {
                // Taken by another account since CadastroEmailActivity checked it.
                alert.SetTitle("Atenção");
                alert.SetMessage(retorno == "email-exists" ? "O email informado já está sendo utilizado no momento."
                    : "O " + (tipoPessoa == "F" ? "CPF" : "CNPJ") + " informado já está sendo utilizado no momento.");
                // OK only closes the dialog, leaving the fields open for editing.
                alert.SetPositiveButton("OK", (s2, e2) => { });
            }
            else
            {
                alert.SetTitle("Falha na Conexão");
                alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                alert.SetPositiveButton("Tentar novamente", (s2, e2) => {
                    // A retry goes through the button, so the fields are validated again before
                    // resending.
                    btnConfirmar.PerformClick();
                });
            }
            alert.Show();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == 1)
            {
                // The login's own result code is forwarded, so the caller sees Result.Ok only if
                // the new login succeeded.
                SetResult(resultCode);
                Finish();
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (usuario != null)
                outState.PutString("savedUsuario", JsonConvert.SerializeObject(usuario));
            base.OnSaveInstanceState(outState);
        }
    }
}
