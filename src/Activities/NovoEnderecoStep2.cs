/*
 * Completes an address. It reads an Endereco from the endereco extra, shows its street line and
 * fills in number, complement and reference. On Salvar it requires a number, copies the trimmed
 * fields into that same Endereco and sends it to UsuariosApp: as an edit when editando is set, as
 * a new address otherwise. An unauthorized answer clears the user and opens LoginActivity as
 * request 1; an Ok result from it reloads the user and repeats the save, and any other result
 * cancels this screen. The user is kept across recreation by OnSaveInstanceState and the
 * savedUsuario key that OnCreate reads back.
 */
using System;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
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
    /// The rest of an address ("endereco" JSON: the CEP's lookup, or with "editando" the address to edit):
    /// number, complement and reference. Saved, it returns Result.Ok with the saved address as
    /// "selecionarEndereco".
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class NovoEnderecoStep2 : AppCompatActivity
    {
        LoginHelper LoginHelper;
        /// <summary>
        /// Read from LoginHelper in OnCreate and again after a login, so each save sends the user
        /// current at that moment.
        /// </summary>
        Usuario usuario;
        /// <summary>
        /// Changed in place: Salvar writes the form into it, so a retry or a save after login sends
        /// the same values.
        /// </summary>
        Endereco endereco;
        EditText edtNumero;
        EditText edtComplemento;
        EditText edtReferencia;
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            SetContentView(Resource.Layout.novo_endereco_step2);

            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);
            // Put back into LoginHelper before GetUsuario reads it, so a recreated activity keeps
            // the user it saved.
            if (bundle != null && bundle.GetString("savedUsuario") is string savedUsuario)
                LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
            usuario = LoginHelper.GetUsuario();

            endereco = JsonConvert.DeserializeObject<Endereco>(Intent.GetStringExtra("endereco"));

            edtNumero = FindViewById<EditText>(Resource.Id.edtNumero);
            edtComplemento = FindViewById<EditText>(Resource.Id.edtComplemento);
            edtReferencia = FindViewById<EditText>(Resource.Id.edtReferencia);
            Button btnSalvar = FindViewById<Button>(Resource.Id.btnSalvar);

            FindViewById<TextView>(Resource.Id.lblTitulo).Text = Intent.GetBooleanExtra("editando", false) ? "Editar endereço" : "Novo endereço";
            FindViewById<TextView>(Resource.Id.lblLogradouro).Text = endereco.logradouro;
            // Reads as "bairro - cidade/uf - CEP cep", with the four values in that order and
            // those separators.
            FindViewById<TextView>(Resource.Id.lblBairro).Text = endereco.bairro + " - " + endereco.cidade + "/" + endereco.uf + " - CEP " + endereco.cep;
            // When editing, the stored values appear here. For a new address, these fields show
            // whatever the CEP lookup carried.
            edtNumero.Text = endereco.numero_lograd;
            edtComplemento.Text = endereco.complemento;
            edtReferencia.Text = endereco.referencia;

            FindViewById<ImageView>(Resource.Id.btnBack).Click += delegate
            {
                OnBackPressed();
            };

            edtReferencia.EditorAction += (s, e) =>
            {
                e.Handled = false;
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    // Done goes through the Salvar button, so it passes the same number check.
                    btnSalvar.PerformClick();
                    e.Handled = true;
                }
            };

            // The message and the non-cancelable state are set once here. The first save, a retry
            // and the save after login all reuse them.
            progressDialog = new ProgressDialog(this);
            progressDialog.SetMessage("Salvando endereço ...");
            progressDialog.SetCancelable(false);

            btnSalvar.Click += delegate
            {
                // The check trims first, so a field of spaces alone counts as no number.
                if (edtNumero.Text.Trim() == "")
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Atenção!");
                    alert.SetMessage("Informe o número.");
                    alert.SetPositiveButton("OK", (s, e) => {
                        edtNumero.RequestFocus();
                    });
                    alert.Show();
                    return;
                }

                endereco.numero_lograd = edtNumero.Text.Trim();
                endereco.complemento = edtComplemento.Text.Trim();
                endereco.referencia = edtReferencia.Text.Trim();

                progressDialog.Show();
                asyncSalvarEndereco();
            };
        }

        async void asyncSalvarEndereco()
        {
            UsuariosApp api = new UsuariosApp(LoginHelper);
            // Empty string when the preference was never stored.
            string subdominio = PreferenceManager.GetDefaultSharedPreferences(Application).GetString("subdominio", "");
            string json = Intent.GetBooleanExtra("editando", false)
                ? await api.TryAlterarEndereco(usuario, endereco, subdominio)
                : await api.TryCadastrarEndereco(usuario, endereco, subdominio);

            // These defaults stay when the reply can't be parsed: retorno remains empty and leads
            // to the connection-failure branch. UsuariosApp's own fallbacks, such as {retorno:
            // "error"}, parse to a non-ok retorno and end there too.
            var response = new { retorno = "", endereco = new Endereco() };
            try
            {
                response = JsonConvert.DeserializeAnonymousType(json, response);
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Activities.NovoEnderecoStep2: asyncSalvarEndereco", e);
            }
            progressDialog.Dismiss();

            if (response.retorno == "unauthorized")
            {
                // Request 1: OnActivityResult saves again once logged in.
                LoginHelper.ClearUsuario(Application);
                StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
            }
            else if (response.retorno != "ok")
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Falha na Conexão");
                builder.SetCancelable(false);
                builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                builder.SetPositiveButton("Tentar novamente", (s, e) => {
                    // Shown again here because Dismiss ran before this dialog appeared.
                    progressDialog.Show();
                    asyncSalvarEndereco();
                });
                builder.Show();
            }
            else
            {
                // As the server keeps it (with its id and this store's fee), so the list finds it.
                Intent intent = new Intent();
                intent.PutExtra("selecionarEndereco", JsonConvert.SerializeObject(response.endereco));
                SetResult(Result.Ok, intent);
                Finish();
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == 1 && resultCode == Result.Ok)
            {
                // Reloaded so the repeated save carries the newly signed-in user and not the one
                // that was refused.
                usuario = LoginHelper.GetUsuario();
                progressDialog.Show();
                asyncSalvarEndereco();
            }
            else if (requestCode == 1)
            {
                // The login was abandoned. Canceled returns to NovoEnderecoStep1, which finishes
                // only on Ok and so stays open.
                SetResult(Result.Canceled);
                Finish();
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Skipped when there is no user. OnCreate then finds no savedUsuario and leaves
            // LoginHelper's state as it is.
            if (usuario != null)
                outState.PutString("savedUsuario", JsonConvert.SerializeObject(usuario));
            base.OnSaveInstanceState(outState);
        }
    }
}
