/*
 * Collects whether the logged-in user is a natural person (CPF) or a legal entity (CNPJ plus
 * company name), checks the input locally, and sends it to the server through UsuariosApp.
 * OnCreate does all the wiring: it reads the user from LoginHelper, switches input masks when the
 * radio selection changes, and gives the button an async handler. That handler validates, shows a
 * progress dialog, awaits the API and branches on the JSON "retorno" field. On "ok" it opens
 * CompletarCadastroActivity with request code 1, and OnActivityResult passes that screen's result
 * on to this activity's caller. Back and the toolbar's home button clear the stored user and
 * report Result.Canceled.
 */
using System;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Listeners;
using RaltaTor.Models;
using Android.OS;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher",
              ScreenOrientation = ScreenOrientation.Portrait)]
    public class CadastroTipoPessoaActivity : AppCompatActivity
    {
        /// <summary>
        /// Created in OnCreate and used later by OnBackPressed to clear the stored user, so
        /// OnCreate must have run first.
        /// </summary>
        private LoginHelper LoginHelper;
        private SoftInputKeyboard SoftInputKeyboard;
        /// <summary>
        /// Kept as fields so that OnStop can see which of the two has focus and hide the keyboard
        /// from it.
        /// </summary>
        private EditText edtCPFCNPJ, edtRazaoSocial;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Criando Activity com tela cheia
            Window.AddFlags(WindowManagerFlags.Fullscreen);

            // Título da Activity
            Title = "Cadastro com Facebook";

            SetContentView(Resource.Layout.cadastro_tipopessoa);

            CrashAnalyticsPush.Start();

            // Sets both the formatting culture and the UI culture of the current thread to
            // Brazilian Portuguese.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            // Utilização do CustomToolbar
            AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(
                Resource.Id.custom_toolbar);
            SetSupportActionBar(toolbar);

            // Exibição do Icone de voltar no CustomToolbar
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            LoginHelper = new LoginHelper(this);

            Usuario usuario = LoginHelper.GetUsuario();

            // With no stored user, the caller gets Canceled and the activity is asked to finish.
            if (usuario == null)
            {
                SetResult(Result.Canceled);
                Finish();
            }

            RadioGroup rgTipoPessoa = FindViewById<RadioGroup>(Resource.Id.cadastro_tipopessoa_rg_tipopessoa);
            edtCPFCNPJ = FindViewById<EditText>(Resource.Id.cadastro_tipopessoa_edt_cpfcnpj);
            edtRazaoSocial = FindViewById<EditText>(Resource.Id.cadastro_tipopessoa_edt_razaosocial);
            Button btnCadastrar = FindViewById<Button>(Resource.Id.cadastro_tipopessoa_btn_cadastrar);

            // Machara de CPF/CNPJ
            Mask CPFListener = new Mask(edtCPFCNPJ, "###.###.###-##", "");
            Mask CNPJListener = new Mask(edtCPFCNPJ, "##.###.###/####-##", "");

            SoftInputKeyboard = new SoftInputKeyboard(this);

            // A natural person uses a single field, so the keyboard action is Done. A legal entity
            // uses Next so that input moves on to the company name. Both fields are cleared after
            // the mask swap, so any typed value is thrown away whenever the type changes.
            rgTipoPessoa.CheckedChange += (s, e) => {

                if (e.CheckedId == Resource.Id.cadastro_tipopessoa_rb_fisica)
                {
                    // Removendo a máscara de CNPJ e Colocando a de CPF
                    edtCPFCNPJ.RemoveTextChangedListener(CNPJListener);
                    edtCPFCNPJ.AddTextChangedListener(CPFListener);
                    edtCPFCNPJ.Hint = "CPF";
                    edtCPFCNPJ.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
                    edtRazaoSocial.Visibility = Android.Views.ViewStates.Gone;
                }
                else
                {
                    // Removendo a máscara de CPF e Colocando a de CNPJ
                    edtCPFCNPJ.RemoveTextChangedListener(CPFListener);
                    edtCPFCNPJ.AddTextChangedListener(CNPJListener);
                    edtCPFCNPJ.Hint = "CNPJ";
                    edtCPFCNPJ.ImeOptions = Android.Views.InputMethods.ImeAction.Next;
                    edtRazaoSocial.Visibility = Android.Views.ViewStates.Visible;
                }

                edtRazaoSocial.Text = "";
                edtCPFCNPJ.Text = "";
                edtCPFCNPJ.RequestFocus();
                SoftInputKeyboard.ShowForced(edtCPFCNPJ, false);
            };

            // When this changes the selection it runs the handler above, so the screen starts in
            // CPF mode with the company name hidden.
            rgTipoPessoa.Check(Resource.Id.cadastro_tipopessoa_rb_fisica);

            // One dialog is shared by every click, including the retries started from the failure
            // alerts.
            ProgressDialog progressDialog = new ProgressDialog(this);

            btnCadastrar.Click += async delegate
            {
                // The checks run in order: CPF for a natural person, CNPJ for a legal entity, then
                // a non-blank company name for a legal entity. The first one that fails shows an
                // alert and sends nothing, and its OK button moves focus to the field that needs
                // fixing.
                if (rgTipoPessoa.CheckedRadioButtonId == Resource.Id.cadastro_tipopessoa_rb_fisica &&
                    !RegexValidations.IsValidCPF(edtCPFCNPJ.Text))
                {
                    // CPF inválido
                    AlertDialog.Builder alertMsgCpfInvalido = new AlertDialog.Builder(this);
                    alertMsgCpfInvalido.SetTitle("Atenção!");
                    alertMsgCpfInvalido.SetMessage("Informe um CPF válido.");
                    alertMsgCpfInvalido.SetPositiveButton("OK", delegate (object sender2, DialogClickEventArgs e2)
                    {
                        edtCPFCNPJ.RequestFocus();
                        return;
                    });
                    alertMsgCpfInvalido.Show();
                }
                else if (rgTipoPessoa.CheckedRadioButtonId == Resource.Id.cadastro_tipopessoa_rb_juridica &&
                    !RegexValidations.IsValidCNPJ(edtCPFCNPJ.Text))
                {
                    // CNPJ inválido
                    AlertDialog.Builder alertMsgCnpjInvalido = new AlertDialog.Builder(this);
                    alertMsgCnpjInvalido.SetTitle("Atenção!");
                    alertMsgCnpjInvalido.SetMessage("Informe um CNPJ válido.");
                    alertMsgCnpjInvalido.SetPositiveButton("OK", delegate (object sender2, DialogClickEventArgs e2)
                    {
                        edtCPFCNPJ.RequestFocus();
                        return;
                    });
                    alertMsgCnpjInvalido.Show();
                }
                else if (rgTipoPessoa.CheckedRadioButtonId == Resource.Id.cadastro_tipopessoa_rb_juridica &&
                    edtRazaoSocial.Text.Trim() == "")
                {
                    // Razão Social vazio
                    AlertDialog.Builder alertMsgRazaoSocialVazio = new AlertDialog.Builder(this);
                    alertMsgRazaoSocialVazio.SetTitle("Atenção!");
                    alertMsgRazaoSocialVazio.SetMessage("Informe a Razão Social da Pessoa Jurídica.");
                    alertMsgRazaoSocialVazio.SetPositiveButton("OK", delegate (object sender2, DialogClickEventArgs e2)
                    {
                        edtRazaoSocial.RequestFocus();
                        return;
                    });
                    alertMsgRazaoSocialVazio.Show();
                }
                else
                {
                    progressDialog.SetMessage("Realizando cadastro ...");
                    progressDialog.SetCancelable(false);
                    progressDialog.Show();

                    UsuariosApp api = new UsuariosApp(LoginHelper);
                    // Only the natural-person button maps to "F", and any other checked id maps to
                    // "J".
                    string tipoPessoa = rgTipoPessoa.CheckedRadioButtonId == Resource.Id.cadastro_tipopessoa_rb_fisica ? "F" : "J";

                    // For a natural person the company name field is hidden and was emptied on the
                    // last type change, so an empty string is sent.
                    string result = await api.TryAtuTipoPessoaEVNODOR(usuario, tipoPessoa, edtCPFCNPJ.Text, edtRazaoSocial.Text);

                    try
                    {
                        // The anonymous object only supplies the shape for deserialization, and
                        // only "retorno" is read. Text that is not valid JSON throws and is
                        // handled by the catch below.
                        var def = new { retorno = "" };
                        var ret = JsonConvert.DeserializeAnonymousType(result, def);

                        // The message names CPF or CNPJ to match the type that was sent, and OK
                        // puts focus back on that field.
                        if (ret.retorno == "cpf-cnpj-exists")
                        {
                            progressDialog.Dismiss();

                            AlertDialog.Builder alertMsgCpfCnpjEmUso = new AlertDialog.Builder(this);
                            alertMsgCpfCnpjEmUso.SetTitle("Atenção");
                            alertMsgCpfCnpjEmUso.SetCancelable(false);
                            alertMsgCpfCnpjEmUso.SetMessage("O " + 
                                (tipoPessoa == "F" ? "CPF" : "CNPJ") + 
                                " informado já está sendo utilizado no momento.");
                            alertMsgCpfCnpjEmUso.SetPositiveButton("OK", (s, e) =>
                            {
                                edtCPFCNPJ.RequestFocus();
                            });
                            alertMsgCpfCnpjEmUso.Show();
                        }
                        else if (ret.retorno == "ok")
                        {
                            progressDialog.Dismiss();
                            Intent intent = new Intent(this, typeof(CompletarCadastroActivity));
                            // Request code 1 is the one OnActivityResult checks for to forward the
                            // child's result.
                            StartActivityForResult(intent, 1);
                        }
                        else
                        {
                            // Any "retorno" value other than the two known ones is shown as a
                            // connection failure. "Tentar novamente" runs the whole click handler
                            // again, validation included.
                            progressDialog.Dismiss();

                            // Erro de conexão com API.
                            AlertDialog.Builder alertMsgFalhaConexao = new AlertDialog.Builder(this);
                            alertMsgFalhaConexao.SetTitle("Falha na Conexão");
                            alertMsgFalhaConexao.SetCancelable(false);
                            alertMsgFalhaConexao.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            alertMsgFalhaConexao.SetPositiveButton("Tentar novamente", (s, e) =>
                            {
                                btnCadastrar.PerformClick();
                            });
                            alertMsgFalhaConexao.Show();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged with a fixed tag before the same retry dialog is
                        // shown.
                        ExceptionTracking.logException("Activities.CadastroTipoPessoaActivity: BtnCadastrarClick", ex);
                        progressDialog.Dismiss();
                        // Erro de conexão com API.
                        AlertDialog.Builder alertMsgFalhaConexao = new AlertDialog.Builder(this);
                        alertMsgFalhaConexao.SetTitle("Falha na Conexão");
                        alertMsgFalhaConexao.SetCancelable(false);
                        alertMsgFalhaConexao.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alertMsgFalhaConexao.SetPositiveButton("Tentar novamente", (s, e) =>
                        {
                            btnCadastrar.PerformClick();
                        });
                        alertMsgFalhaConexao.Show();

                    }
                }
                
            };
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Whatever result the completion screen returns, OK or Canceled, is handed unchanged
            // to this activity's caller, and then the activity finishes. Other request codes are
            // ignored.
            if (requestCode == 1)
            {
                SetResult(resultCode);
                Finish();
            }
        }

        public override void OnBackPressed()
        {
            // Clearing the user here means that leaving this step also ends the login that brought
            // the user here.
            LoginHelper.ClearUsuario(Application);
            SetResult(Result.Canceled);
            Finish();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow takes the same path as the back button. The base call still
            // runs afterwards, and its value is what gets returned.
            if(item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnStop()
        {
            base.OnStop();

            // The keyboard is shown by force whenever the type changes, so it is hidden from
            // whichever field holds focus when the activity stops.
            if (edtCPFCNPJ.HasFocus)
            {
                SoftInputKeyboard.HideForced(edtCPFCNPJ);
            }
            else if (edtRazaoSocial.HasFocus)
            {
                SoftInputKeyboard.HideForced(edtRazaoSocial);
            }
        }
    }
}
