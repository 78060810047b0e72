/*
 * Collects an account's person type, CPF or CNPJ, company name, email and password, checks them on
 * the device, then asks the server whether the registration can go ahead. The radio group decides
 * which input mask and hint are active and whether the company-name field is shown, and every
 * change clears both document fields. When the server answers "ok", the same values are passed to
 * CompletarCadastroActivity under request code 1. OnActivityResult then hands that activity's
 * result code back to this activity's caller and closes this screen. Any other answer, or a
 * response that can't be parsed, shows a retry dialog that clicks the register button again, so
 * validation runs again before each new request.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Graphics;
using RaltaTor.Models;
using RaltaTor.Api;
using RaltaTor.Helpers;
using Newtonsoft.Json;
using System;
using Android.Content.Res;
using RaltaTor.Listeners;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class CadastroEmailActivity : AppCompatActivity
    {
        /// <summary>
        /// Created in OnCreate and used both to show the keyboard after a person-type change and to
        /// hide it in OnStop.
        /// </summary>
        SoftInputKeyboard SoftInputKeyboard;
        /// <summary>
        /// The five fields are members rather than locals because OnStop needs them to hide the
        /// keyboard for whichever one has focus.
        /// </summary>
        EditText edtEmail;
        EditText edtSenha;
        EditText edtConfirmarSenha;
        EditText edtCPFCNPJ;
        EditText edtRazaoSocial;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Lets the window draw the system bar backgrounds itself, so the theme's bar colours
            // apply.
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            // Layout
            SetContentView(Resource.Layout.FormularioCadastroEmail);

            CrashAnalyticsPush.Start();
            // Sets pt-BR for both formatting and resource lookup on the current thread. That is
            // the UI thread, which runs OnCreate and the click handlers.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("PT-BR");

            edtEmail = FindViewById<EditText>(Resource.Id.edtEmail);
            edtSenha = FindViewById<EditText>(Resource.Id.edtSenha);
            edtConfirmarSenha = FindViewById<EditText>(Resource.Id.edtConfirmarSenha);

            Button btnCadastrar = FindViewById<Button>(Resource.Id.btnCadastrar);

            ImageView imgVoltar = FindViewById<ImageView>(Resource.Id.imgVoltarCadastroEmail);

            imgVoltar.Click += (s, e) =>
            {
                OnBackPressed();
            };

            SoftInputKeyboard = new SoftInputKeyboard(this);

            // tela
            LinearLayout Root = FindViewById<LinearLayout>(Resource.Id.telaCadastroEmail);

            RadioGroup rgTipoPessoa = FindViewById<RadioGroup>(Resource.Id.rgTipoPessoa);
            edtCPFCNPJ = FindViewById<EditText>(Resource.Id.edtCPFCNPJ);
            edtRazaoSocial = FindViewById<EditText>(Resource.Id.edtRazaoSocial);

            // Both masks wrap the same field and are built once, so the radio handler can remove
            // one and add the other by reference. The '#' characters in each pattern are the
            // positions the mask fills.
            var CPFListener = new Mask(edtCPFCNPJ, "###.###.###-##", "");
            var CNPJListener = new Mask(edtCPFCNPJ, "##.###.###/####-##", "");

            // Subscribed before the Check call below, so the first selection also runs this
            // handler and installs the CPF mask.
            rgTipoPessoa.CheckedChange += delegate (object s, RadioGroup.CheckedChangeEventArgs e) {
                if (e.CheckedId == Resource.Id.rbPessoaFisica)
                {
                    edtCPFCNPJ.RemoveTextChangedListener(CNPJListener);
                    edtCPFCNPJ.AddTextChangedListener(CPFListener);
                    edtCPFCNPJ.Hint = "CPF";
                    edtRazaoSocial.Visibility = ViewStates.Gone;
                }
                else
                {
                    edtCPFCNPJ.RemoveTextChangedListener(CPFListener);
                    edtCPFCNPJ.AddTextChangedListener(CNPJListener);
                    edtCPFCNPJ.Hint = "CNPJ";
                    edtRazaoSocial.Visibility = ViewStates.Visible;
                }   // Else
                // Both fields are cleared after the swap because text formatted by the previous
                // mask would not match the new pattern. Clearing also stops a company name typed
                // for a CNPJ from being sent with a CPF, since the request always includes
                // edtRazaoSocial.Text.
                edtRazaoSocial.Text = "";
                edtCPFCNPJ.Text = "";
                // Focus moves to the document field so the user can type the new number at once.
                edtCPFCNPJ.RequestFocus();
                SoftInputKeyboard.ShowForced(edtCPFCNPJ, false);
            };

            // Runs the handler above with the physical-person option, so the form starts with the
            // CPF mask and hint and with the company-name field hidden.
            rgTipoPessoa.Check(Resource.Id.rbPessoaFisica);
            // Made visible only after the initial person type has been applied.
            Root.Visibility = ViewStates.Visible;

            // Submit when the keyboard "Done" button is pressed
            edtConfirmarSenha.EditorAction += (s, e) => {
                // Other editor actions stay unhandled so the default IME behaviour still runs.
                // Only Done submits, and it does so through the same click handler as the button.
                e.Handled = false;
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    btnCadastrar.PerformClick();
                    e.Handled = true;
                }
            };

            // One dialog serves the whole activity and is reused on every click, including
            // retries. Each branch of the response handling below dismisses it before showing its
            // own dialog.
            ProgressDialog progressDialog = new ProgressDialog(this);

            // Checks run in a fixed order: document number, company name, email, password length,
            // confirmation. The first failure shows a dialog whose OK button focuses the field at
            // fault, then returns before any request is made.
            btnCadastrar.Click += async (s, e) => {

                // The person type is read from the radio group when the button is clicked, so only
                // the validator for the current selection runs.
                if (rgTipoPessoa.CheckedRadioButtonId == Resource.Id.rbPessoaFisica && !RegexValidations.IsValidCPF(edtCPFCNPJ.Text))
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("Informe um CPF válido.");
                    builder.SetPositiveButton("OK", (sender2, e2) =>
                    {
                        edtCPFCNPJ.RequestFocus();
                    });
                    builder.Show();
                    return;
                } // CPF Check

                if (rgTipoPessoa.CheckedRadioButtonId == Resource.Id.rbPessoaJuridica && !RegexValidations.IsValidCNPJ(edtCPFCNPJ.Text))
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("Informe um CNPJ válido.");
                    builder.SetPositiveButton("OK", (sender2, e2) =>
                    {
                        edtCPFCNPJ.RequestFocus();
                    });
                    builder.Show();
                    return;
                } // CNPJ Check

                // The company name is required only for a legal person. It is trimmed before the
                // comparison, so whitespace alone counts as empty.
                if (rgTipoPessoa.CheckedRadioButtonId == Resource.Id.rbPessoaJuridica && edtRazaoSocial.Text.Trim() == "")
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("Informe a Razão Social da Pessoa Jurídica.");
                    builder.SetPositiveButton("OK", (sender2, e2) =>
                    {
                        edtRazaoSocial.RequestFocus();
                    });
                    builder.Show();
                    return;
                } // RazaoSocial Check

                if (!RegexValidations.IsValidEmail(edtEmail.Text.Trim()))
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("Informe um email válido.");
                    builder.SetPositiveButton("OK", (sender2, e2) =>
                    {
                        edtEmail.RequestFocus();
                    });
                    builder.Show();
                    return;
                } // edtEmail

                // Length is measured after trimming. For example, "abcd " has five characters but
                // counts as four and is rejected, while the untrimmed text is what gets sent
                // later.
                if (edtSenha.Text.Trim().Length < 5)
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("Informe uma senha com pelo menos 5 caracteres.");
                    builder.SetPositiveButton("OK", (sender2, e2) =>
                    {
                        edtSenha.RequestFocus();
                    });
                    builder.Show();
                    return;
                } // edtSenha

                // The comparison is made on the untrimmed values, as the password is sent and
                // forwarded.
                if (edtSenha.Text != edtConfirmarSenha.Text)
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("A confirmação de senha e a senha devem ser iguais.");
                    builder.SetPositiveButton("OK", (sender2, e2) =>
                    {
                        edtConfirmarSenha.RequestFocus();
                    });
                    builder.Show();
                    return;
                } // edtconfirmarSenha

                progressDialog.SetMessage("Realizando cadastro ...");
                // Not cancelable, so the user can't dismiss it while the request is pending.
                progressDialog.SetCancelable(false);
                progressDialog.Show();

                LoginHelper loginHelper = new LoginHelper(this);
                UsuariosApp usuariosApp = new UsuariosApp(loginHelper);
                // Turns the radio choice into the one-letter code sent to the server: "F" for the
                // physical-person option, "J" for anything else.
                string tipoPessoa = (rgTipoPessoa.CheckedRadioButtonId == Resource.Id.rbPessoaFisica) ? "F" : "J";

                // The email is trimmed, but the password, document and company name are sent
                // exactly as typed.
                string response = await usuariosApp.VerificarCadastroEmail(edtEmail.Text.Trim(), edtSenha.Text, tipoPessoa, edtCPFCNPJ.Text, edtRazaoSocial.Text);

                try
                {
                    AlertDialog.Builder builder;

                    // The anonymous object only gives the shape. The JSON is read into a type with
                    // a single string property named retorno, and any other properties are
                    // ignored.
                    var anonymousTypeObject = new { retorno = "" };
                    var c = JsonConvert.DeserializeAnonymousType(response, anonymousTypeObject);

                    // In the message below, tipoPessoa "F" gives "CPF" and "J" gives "CNPJ".
                    if (c.retorno == "cpf-cnpj-exists")
                    {
                        progressDialog.Dismiss();

                        builder = new AlertDialog.Builder(this);
                        builder.SetTitle("Atenção");
                        builder.SetCancelable(false);
                        builder.SetMessage("O " + (tipoPessoa == "F" ? "CPF" : "CNPJ") + " informado já está sendo utilizado no momento.");
                        builder.SetPositiveButton("OK", (s2, e2) =>
                        {
                            edtCPFCNPJ.RequestFocus();
                        });
                        builder.Show();
                        return;
                    }

                    if (c.retorno == "email-exists")
                    {
                        progressDialog.Dismiss();

                        builder = new AlertDialog.Builder(this);
                        builder.SetTitle("Atenção");
                        builder.SetCancelable(false);
                        builder.SetMessage("O email informado já está sendo utilizado no momento.");
                        builder.SetPositiveButton("OK", (s2, e2) =>
                        {
                            edtEmail.RequestFocus();
                        });
                        builder.Show();
                        return;
                    }


                    // The extras repeat the values just sent to the server, trimmed the same way,
                    // so the next screen works with exactly what was checked.
                    if (c.retorno == "ok")
                    {
                        progressDialog.Dismiss();

                        var activity = new Intent(this, typeof(CompletarCadastroActivity));

                        activity.PutExtra("email", edtEmail.Text.Trim());
                        activity.PutExtra("senha", edtSenha.Text);
                        activity.PutExtra("tipoPessoa", tipoPessoa);
                        activity.PutExtra("cpfCnpj", edtCPFCNPJ.Text);
                        activity.PutExtra("razaoSocial", edtRazaoSocial.Text);

                        // Request code 1 is the value OnActivityResult matches to pass the outcome
                        // on.
                        StartActivityForResult(activity, 1);
                        return;
                    }

                    // Reached for any retorno value other than the three handled above.
                    progressDialog.Dismiss();

                    builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Falha na Conexão");
                    builder.SetCancelable(false);
                    builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                    builder.SetPositiveButton("Tentar novamente", (s2, e2) =>
                    {
                        // The retry clicks the button again, which repeats every local check
                        // before a new request is sent.
                        btnCadastrar.PerformClick();
                    });
                    builder.Show();

                }
                catch (Exception ex)
                {
                    // Parse failures, such as a response that isn't JSON, end up here and get the
                    // same retry dialog with a shorter message.
                    ExceptionTracking.logException("Activities.LoginEmailActivity: BtnLoginClick", ex);
                    progressDialog.Dismiss();
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Falha na Conexão");
                    builder.SetCancelable(false);
                    builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                    builder.SetPositiveButton("Tentar novamente", (s2, e2) =>
                    {
                        btnCadastrar.PerformClick();
                    });
                    builder.Show();
                }
            };


        }

        /// <summary>
        /// Only request code 1 is handled. The completion screen's result code is passed up and
        /// this screen closes, so its caller learns how registration ended. The data Intent is not
        /// passed on.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == 1)
            {
                SetResult(resultCode);
                Finish();
            }
        }

        /// <summary>
        /// The Home (up) item acts like Back, and the base call still runs afterwards.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
                OnBackPressed();

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Hides the keyboard for whichever field has focus when the activity leaves the screen.
        /// The fields must already be set, which OnCreate does.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            if (edtEmail.HasFocus)
                SoftInputKeyboard.HideForced(edtEmail);
            if (edtSenha.HasFocus)
                SoftInputKeyboard.HideForced(edtSenha);
            if (edtConfirmarSenha.HasFocus)
                SoftInputKeyboard.HideForced(edtConfirmarSenha);

            if (edtCPFCNPJ.HasFocus)
                SoftInputKeyboard.HideForced(edtCPFCNPJ);
            if (edtRazaoSocial.HasFocus)
                SoftInputKeyboard.HideForced(edtRazaoSocial);
        }

    }
}
