/*
 * Confirms deletion of the logged-in account with a six-digit code. OnCreate shows a blocking
 * progress dialog and immediately asks the server for a code through
 * asyncSolicitarCodigoExcluirCadastro. The user types the code into six fields, and
 * BtnConfirmar_Click checks that none is blank before calling asyncValidarCodigoExcluirCadastro.
 * Both requests share usuario, LoginHelper and one reused progress dialog; every response path
 * dismisses it. An "unauthorized" reply clears the stored user and opens login. A valid code
 * clears the user and restarts the task at login.
 */
using System;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using RaltaTor.Listeners;
using Android.Views.InputMethods;
using Android.Content;
using RaltaTor.Models;
using RaltaTor.Api;
using RaltaTor.Helpers;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class VerificarExcluirCadastroActivity : AppCompatActivity
    {
        LoginHelper LoginHelper;
        /// <summary>
        /// The user the code is requested and validated for; it is saved in OnSaveInstanceState and
        /// reloaded from LoginHelper before each validation.
        /// </summary>
        Usuario usuario;
        /// <summary>
        /// One non-cancelable dialog reused by both requests. Its message is changed before each
        /// Show, and each response branch dismisses it.
        /// </summary>
        ProgressDialog progressDialog;

        LinearLayout divBack;

        TextView textEmail;
        TextView textAlerta;
        Button btnConfirmar;

        /// <summary>
        /// Six single-character inputs whose texts are joined, in order, into the verification
        /// code.
        /// </summary>
        EditText edtN1, edtN2, edtN3, edtN4, edtN5, edtN6;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            SetContentView(Resource.Layout.activity_confirmar_cpf);
            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");
            LoginHelper = new LoginHelper(this);
            // On recreation, the user saved under "savedUsuario" is handed back to LoginHelper
            // before it is read below.
            if (bundle != null)
            {
                string savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
                }
            }

            // Read after the bundle restore so a recreated activity sees the saved user;
            // usuario.email below requires a user to be present.
            usuario = LoginHelper.GetUsuario();

            textEmail = FindViewById<TextView>(Resource.Id.textEmail);
            textAlerta = FindViewById<TextView>(Resource.Id.textAlerta);

            edtN1 = FindViewById<EditText>(Resource.Id.edtN1);
            edtN2 = FindViewById<EditText>(Resource.Id.edtN2);
            edtN3 = FindViewById<EditText>(Resource.Id.edtN3);
            edtN4 = FindViewById<EditText>(Resource.Id.edtN4);
            edtN5 = FindViewById<EditText>(Resource.Id.edtN5);
            edtN6 = FindViewById<EditText>(Resource.Id.edtN6);

            btnConfirmar = FindViewById<Button>(Resource.Id.btnConfirmar);

            divBack = FindViewById<LinearLayout>(Resource.Id.divBack);

            // Each field gets its own AutoJumpInput listener bound to that same field.
            edtN1.AddTextChangedListener(new AutoJumpInput(edtN1));
            edtN2.AddTextChangedListener(new AutoJumpInput(edtN2));
            edtN3.AddTextChangedListener(new AutoJumpInput(edtN3));
            edtN4.AddTextChangedListener(new AutoJumpInput(edtN4));
            edtN5.AddTextChangedListener(new AutoJumpInput(edtN5));
            edtN6.AddTextChangedListener(new AutoJumpInput(edtN6));

            // Done on the last digit submits through the confirm button, so the blank check still
            // runs. Other actions are left unhandled so the keyboard's default behavior applies.
            edtN6.EditorAction += (s, e) =>
            {
                e.Handled = false;
                if (e.ActionId == ImeAction.Done)
                {
                    btnConfirmar.PerformClick();
                    e.Handled = true;
                }
            };

            textEmail.Text = usuario.email;
            textAlerta.Text = "Ao confirmar, seu cadastro será excluído e sua conta não poderá mais ser acessada ou restaurada. Note, que você também perderá o seu histórico e as Listas de Compras que estiverem salvas.";

            divBack.Click += DivBack_Click;

            btnConfirmar.Click += BtnConfirmar_Click;

            // Shown before the code request starts and not cancelable, so the screen is blocked
            // until a response branch dismisses it.
            progressDialog = new ProgressDialog(this);
            progressDialog.SetMessage("Enviando código por email");
            progressDialog.Indeterminate = true;
            progressDialog.SetProgressNumberFormat("");
            progressDialog.SetCancelable(false);
            progressDialog.Show();

            // The code is requested as soon as the screen opens, with no user action.
            asyncSolicitarCodigoExcluirCadastro();

            // Focus goes to the first digit before the keyboard helper is toggled on it.
            var inputHelper = new SoftInputKeyboard(this);
            edtN1.RequestFocus();
            inputHelper.Toggle(edtN1, false);
        }

        /// <summary>
        /// Leaves the screen without sending anything.
        /// </summary>
        private void DivBack_Click(object sender, EventArgs e)
        {
            Finish();
        }

        private void BtnConfirmar_Click(object sender, EventArgs e)
        {
            // All six fields must hold something after trimming. For example, "1","2","
            // ","4","5","6" fails because the third field trims to "".
            if (edtN1.Text.Trim().Equals("") || edtN2.Text.Trim().Equals("") || edtN3.Text.Trim().Equals("") || edtN4.Text.Trim().Equals("") || edtN5.Text.Trim().Equals("") || edtN6.Text.Trim().Equals(""))
            {
                var alerta = new AlertDialog.Builder(this);
                alerta.SetTitle("Atenção!");
                alerta.SetMessage("Informe os 6 dígitos do código de verificação.");
                alerta.SetPositiveButton("OK", (senderAlert, args) => {
                    edtN1.RequestFocus();
                });

                alerta.Show();
            }
            else
            {
                // The same dialog is reused with a new message before validation starts.
                progressDialog.SetMessage("Verificando código");
                progressDialog.Show();

                asyncValidarCodigoExcluirCadastro();
            }
        }

        /// <summary>
        /// Asks the server to issue a deletion code for usuario and reacts to the retorno field of
        /// the JSON reply.
        /// </summary>
        public async void asyncSolicitarCodigoExcluirCadastro()
        {
            UsuariosApp serviceUsuario = new UsuariosApp(LoginHelper);
            string result = await serviceUsuario.SolicitarRemocaoCadastro(usuario);

            try
            {
                var definitionRetorno = new { retorno = "" };
                var jsonDataRetorno = JsonConvert.DeserializeAnonymousType(result, definitionRetorno);

                // On "unauthorized", the stored user is cleared and LoginActivity opens for result
                // with request code 1; the code request is not repeated here.
                if (jsonDataRetorno.retorno == "unauthorized")
                {
                    LoginHelper.ClearUsuario(Application);
                    progressDialog.Dismiss();
                    StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                    return;
                }
                else if (jsonDataRetorno.retorno != "ok")
                {
                    // Any other non-ok value offers a retry that shows the progress dialog again
                    // and requests a new code.
                    Application.SynchronizationContext.Post(_ =>
                    {
                        progressDialog.Dismiss();

                        var alerta = new AlertDialog.Builder(this);
                        alerta.SetTitle("Falha na Conexão");
                        alerta.SetCancelable(false);
                        alerta.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                        alerta.SetPositiveButton("Tentar novamente", (senderAlert, args) =>
                        {
                            progressDialog.Show();
                            asyncSolicitarCodigoExcluirCadastro();
                        });
                        alerta.Show();
                    }, null);
                    return;
                }

                // On "ok", only the dialog is closed and the user can type the code.
                progressDialog.Dismiss();
            }
            catch (Exception ex)
            {
                // Failures while parsing the reply, such as a non-JSON body, end here. This alert
                // only closes and does not request the code again.
                ExceptionTracking.logException("Activities.VerificarExcluirCadastro: asyncSolicitarCodigoExcluirCadastro", ex);

                Application.SynchronizationContext.Post(_ =>
                {
                    progressDialog.Dismiss();

                    var alerta = new AlertDialog.Builder(this);
                    alerta.SetTitle("Falha na Conexão");
                    alerta.SetCancelable(false);
                    alerta.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                    alerta.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        System.Console.WriteLine("Button clicked");
                    });
                    alerta.Show();
                }, null);
            }
        }

        /// <summary>
        /// Sends the typed code for usuario and branches on retorno: "unauthorized" goes to login,
        /// "codigo-invalido" informs the user, any other non-ok value offers a retry, and "ok"
        /// completes the deletion.
        /// </summary>
        public async void asyncValidarCodigoExcluirCadastro()
        {
            // Joins the fields in order, so "1","2","3","4","5","6" gives "123456"; the only input
            // check is the blank test in BtnConfirmar_Click.
            string codigoVerificacao = edtN1.Text + edtN2.Text + edtN3.Text + edtN4.Text + edtN5.Text + edtN6.Text;
            // After an "unauthorized" and a new login, the user is another instance.
            usuario = LoginHelper.GetUsuario();

            UsuariosApp serviceUsuario = new UsuariosApp(LoginHelper);
            string result = await serviceUsuario.ValidarCodigoRemoverCadastro(usuario, codigoVerificacao);
            try
            {
                var definitionRetorno = new { retorno = "" };
                var jsonDataRetorno = JsonConvert.DeserializeAnonymousType(result, definitionRetorno);

                // Same handling as in the code request: the user is cleared and login opens for
                // result with request code 1.
                if (jsonDataRetorno.retorno == "unauthorized")
                {
                    LoginHelper.ClearUsuario(Application);
                    progressDialog.Dismiss();
                    StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                    return;
                }
                else if (jsonDataRetorno.retorno == "codigo-invalido")
                {
                    // The typed digits are kept so the user can correct them and confirm again.
                    Application.SynchronizationContext.Post(_ =>
                    {
                        progressDialog.Dismiss();

                        var alerta = new AlertDialog.Builder(this);
                        alerta.SetTitle("Código inválido");
                        alerta.SetCancelable(false);
                        alerta.SetMessage("Verifique se o código digitado é o mesmo enviado para o seu celular.");
                        alerta.SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            System.Console.WriteLine("Button clicked");
                        });
                        alerta.Show();
                    }, null);
                    return;
                }
                else if (jsonDataRetorno.retorno != "ok")
                {
                    // The retry goes through PerformClick, so the blank check and the progress
                    // dialog run again before revalidating.
                    Application.SynchronizationContext.Post(_ =>
                    {
                        progressDialog.Dismiss();

                        var alerta = new AlertDialog.Builder(this);
                        alerta.SetTitle("Falha na Conexão");
                        alerta.SetCancelable(false);
                        alerta.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                        alerta.SetPositiveButton("Tentar novamente", (senderAlert, args) =>
                        {
                            btnConfirmar.PerformClick();
                        });
                        alerta.Show();
                    }, null);
                    return;
                }

                // Success path: the dialog closes, the local user is cleared, and login starts.
                progressDialog.Dismiss();

                LoginHelper.ClearUsuario(Application);

                Intent intent = new Intent(this, typeof(LoginActivity));
                // NewTask with ClearTask empties the current task, so back cannot return to this
                // or any earlier screen of the deleted account.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);

                StartActivityForResult(intent, 1);
            }
            catch (Exception ex)
            {
                // Parsing failures land here. The retry also goes through the confirm button and
                // its blank check.
                ExceptionTracking.logException("Activities.VerificarExcluirCadastroActivity: asyncValidarCodigoExcluirCadastro", ex);

                Application.SynchronizationContext.Post(_ =>
                {
                    progressDialog.Dismiss();

                    var alerta = new AlertDialog.Builder(this);
                    alerta.SetTitle("Falha na Conexão");
                    alerta.SetCancelable(false);
                    alerta.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                    alerta.SetPositiveButton("Tentar novamente", (senderAlert, args) =>
                    {
                        btnConfirmar.PerformClick();
                    });
                    alerta.Show();
                }, null);

            }

        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Writes the user under "savedUsuario", the key OnCreate reads back; nothing is stored
            // when usuario is null.
            if (usuario != null)
            {
                string savedUsuario = JsonConvert.SerializeObject(usuario);
                outState.PutString("savedUsuario", savedUsuario);
            }

            base.OnSaveInstanceState(outState);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The Home item (the action-bar up button) acts as back;
                // base.OnOptionsItemSelected still runs afterwards.
                case Android.Resource.Id.Home:
                    this.OnBackPressed();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
