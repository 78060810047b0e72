/*
 * Collects a CEP, checks its format, looks it up through Api.Cidades and, when the lookup gives a
 * street-level address, opens NovoEnderecoStep2 with it as JSON under request code 1. BuscarCEP is
 * the one path used by both the Continuar button and the keyboard's Done action, and the retry
 * dialog calls it again. OnActivityResult then finishes this screen with Step2's Ok result and
 * passes its data on unchanged, so the caller gets the address Step2 saved.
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
using Newtonsoft.Json;
using RaltaTor.Helpers;
using RaltaTor.Listeners;
using RaltaTor.Models;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    /// <summary>
    /// First step of a new address: the CEP, looked up before NovoEnderecoStep2 asks for the rest.
    /// Step2's Ok and its "selecionarEndereco" are passed on to the caller.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class NovoEnderecoStep1 : AppCompatActivity
    {
        /// <summary>
        /// Holds the CEP as typed, with the mask applied. BuscarCEP reads and validates this text
        /// each time it runs.
        /// </summary>
        EditText edtCEP;
        /// <summary>
        /// Created once here and reused by every lookup, including those started from the retry
        /// dialog.
        /// </summary>
        ProgressDialog progressDialog;
        SoftInputKeyboard SoftInputKeyboard;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            SetContentView(Resource.Layout.novo_endereco_step1);

            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            edtCEP = FindViewById<EditText>(Resource.Id.edtCEP);
            edtCEP.AddTextChangedListener(new Mask(edtCEP, "#####-###", ""));

            FindViewById<ImageView>(Resource.Id.btnBack).Click += delegate
            {
                OnBackPressed();
            };

            FindViewById<Button>(Resource.Id.btnContinuar).Click += delegate
            {
                BuscarCEP();
            };

            edtCEP.EditorAction += (s, e) =>
            {
                // Any action other than Done stays unhandled, so the keyboard's default behaviour
                // applies.
                e.Handled = false;
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    BuscarCEP();
                    e.Handled = true;
                }
            };

            progressDialog = new ProgressDialog(this);

            SoftInputKeyboard = new SoftInputKeyboard(this);
            edtCEP.RequestFocus();
            // The screen opens with focus and a forced keyboard, ready for typing. The keyboard is
            // hidden again only just before Step2 opens.
            SoftInputKeyboard.ShowForced(edtCEP, false);
        }

        async void BuscarCEP()
        {
            // Format check only, made before any request. The network lookup runs only for a CEP
            // that passes it.
            if (!RegexValidations.IsValidCEP(edtCEP.Text))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe um CEP válido.");
                alert.SetPositiveButton("OK", (s, e) => {
                    edtCEP.RequestFocus();
                });
                alert.Show();
                return;
            }

            progressDialog.SetMessage("Consultando CEP ...");
            // Not cancelable, so the screen can't be used while the lookup is awaited. Dismiss
            // runs whatever the lookup returns.
            progressDialog.SetCancelable(false);
            progressDialog.Show();

            // Null when the lookup failed; erro is set for an unknown CEP.
            Endereco endereco = await new Api.Cidades().GetEnderecoByCEP(edtCEP.Text);
            progressDialog.Dismiss();

            if (endereco == null)
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Falha na Conexão");
                alert.SetCancelable(false);
                alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                alert.SetPositiveButton("Tentar novamente", (s, e) => {
                    // Retries with the field's current text, which goes through the format check
                    // again.
                    BuscarCEP();
                });
                alert.Show();
            }
            else if (endereco.erro != "" || endereco.bairro == "")
            {
                // A CEP of a whole city (no street, no bairro) can't place a delivery.
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                // The server's own message is shown when there is one. The generic text appears
                // only for a CEP found without a bairro.
                alert.SetMessage(endereco.erro != "" ? endereco.erro : "Este é um CEP geral da cidade. Por favor, informe o CEP da sua rua.");
                alert.SetPositiveButton("OK", (s, e) => {
                    edtCEP.RequestFocus();
                });
                alert.Show();
            }
            else
            {
                SoftInputKeyboard.HideForced(edtCEP);
                var intent = new Intent(this, typeof(NovoEnderecoStep2));
                // No editando extra is added, so Step2 titles itself Novo endereço and saves with
                // TryCadastrarEndereco.
                intent.PutExtra("endereco", JsonConvert.SerializeObject(endereco));
                // Request code 1 is the code OnActivityResult checks.
                StartActivityForResult(intent, 1);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A cancelled Step2 comes back here, to change the CEP.
            if (requestCode == 1 && resultCode == Result.Ok)
            {
                // data carries Step2's selecionarEndereco JSON through to whoever opened this
                // screen.
                SetResult(Result.Ok, data);
                Finish();
            }
        }
    }
}
