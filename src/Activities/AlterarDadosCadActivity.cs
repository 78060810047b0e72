/*
 * Lets a signed-in user edit their registration data: person type (individual or company), CPF or
 * CNPJ, company name, email, name, area code and mobile number. OnCreate restores the user, fills
 * the contact fields and starts asyncGetTipoPessoa behind a non-cancelable progress dialog; that
 * call fills in the person type and document from the server. The confirm button checks every
 * field in a fixed order and then calls asyncAtualizarCadastro. Depending on the server reply,
 * that call shows an error, opens the password screen, or stores the updated user and closes with
 * Result.Ok. verifiedDDD, verifiedCelular and newPassword are kept between submissions, so the
 * resubmission made after the password screen returns reuses them.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Listeners;
using RaltaTor.Models;
using Newtonsoft.Json;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AlterarDadosCadActivity : AppCompatActivity
    {
        /// <summary>
        /// Source and store of the current user. OnCreate pushes any saved copy back into it before
        /// reading, so the rest of the class works on the restored user.
        /// </summary>
        LoginHelper LoginHelper;
        /// <summary>
        /// The user being edited. It is changed in place and written back to LoginHelper and shared
        /// preferences only after the server reports success.
        /// </summary>
        Usuario usuario;

        SoftInputKeyboard SoftInputKeyboard;

        RadioGroup rgTipoPessoa;
        EditText edtCPFCNPJ;
        EditText edtRazaoSocial;
        EditText edtEmail;
        EditText edtNome;
        EditText edtDDD;
        EditText edtCelular;
        TextView edtRazaoSocialLabel;
        Button btnConfirmar;

        ProgressDialog progressDialog;

        /// <summary>
        /// Formatting watcher on the document field. The person-type handler switches its pattern
        /// between the 11-digit CPF layout and the 14-digit CNPJ layout.
        /// </summary>
        Mask TextChangeListener;
        TextView lblExcluirDados;

        /// <summary>
        /// Values sent on the next update call. The phone pair is copied from the fields only after
        /// validation passes, or is taken from a verified phone returned by another screen.
        /// newPassword stays null until the password screen returns one; after that, every later
        /// submission from this screen sends it.
        /// </summary>
        string verifiedDDD, verifiedCelular, newPassword;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            Title = "Alterar Dados Cadastrais";
            SetContentView(Resource.Layout.activity_alterar_dados_cadastrais);

            CrashAnalyticsPush.Start();

            // Sets both cultures to Brazilian Portuguese for this thread, so culture-sensitive
            // calls such as ToLower follow that locale.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);
            // When the activity is recreated, the serialized user written by OnSaveInstanceState
            // is put back into LoginHelper before GetUsuario reads it.
            if (bundle != null)
            {
                var savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
            }
            usuario = LoginHelper.GetUsuario();

            var btnBack = FindViewById<ImageView>(Resource.Id.btnBack);
            rgTipoPessoa = FindViewById<RadioGroup>(Resource.Id.rgTipoPessoa);
            edtCPFCNPJ = FindViewById<EditText>(Resource.Id.edtCPFCNPJ);
            edtRazaoSocial = FindViewById<EditText>(Resource.Id.edtRazaoSocial);
            edtRazaoSocialLabel = FindViewById<TextView>(Resource.Id.edtRazaoSocialLabel);
            edtEmail = FindViewById<EditText>(Resource.Id.edtEmail);
            edtNome = FindViewById<EditText>(Resource.Id.edtNome);
            edtDDD = FindViewById<EditText>(Resource.Id.edtDDD);
            edtCelular = FindViewById<EditText>(Resource.Id.edtCelular);
            btnConfirmar = FindViewById<Button>(Resource.Id.btnConfirmar);
            lblExcluirDados = FindViewById<TextView>(Resource.Id.lblExcluirDados);

            btnBack.Click += (s, e) =>
            {
                OnBackPressed();
            };

            // Only the contact fields come from the local user. Person type and CPF/CNPJ are
            // filled in later from the server reply.
            edtEmail.Text = usuario.email;
            edtNome.Text = usuario.name;
            edtDDD.Text = usuario.ddd;
            edtCelular.Text = usuario.celular;

            SoftInputKeyboard = new SoftInputKeyboard(this);

            // Starts with the CPF pattern; the radio handler below replaces it when the person
            // type changes.
            TextChangeListener = new Mask(edtCPFCNPJ, "###.###.###-##", "");
            edtCPFCNPJ.AddTextChangedListener(TextChangeListener);

            // Changing the person type clears the document and company name, so a CPF never stays
            // under a CNPJ mask or the reverse. asyncGetTipoPessoa checks a radio button before it
            // writes the company name and document, so this clearing runs first and the server
            // values survive.
            rgTipoPessoa.CheckedChange += (s, e) =>
            {
                edtRazaoSocial.Text = "";
                edtCPFCNPJ.Text = "";

                if (e.CheckedId == Resource.Id.rbTipoPessoaFisica)
                {
                    TextChangeListener.UpdateMask("###.###.###-##", "");
                    edtCPFCNPJ.Hint = "CPF";
                    edtNome.Hint = "Nome";
                    edtRazaoSocial.Visibility = ViewStates.Gone;
                    edtRazaoSocialLabel.Visibility = ViewStates.Gone;
                }
                else
                {
                    TextChangeListener.UpdateMask("##.###.###/####-##", "");
                    edtCPFCNPJ.Hint = "CNPJ";
                    edtNome.Hint = "Nome do Responsável";
                    edtRazaoSocial.Visibility = ViewStates.Visible;
                    edtRazaoSocialLabel.Visibility = ViewStates.Visible;
                }
            };

            // Dismissed only on the successful branch of asyncGetTipoPessoa.
            progressDialog = new ProgressDialog(this);
            progressDialog.SetMessage("Obtendo dados ...");
            progressDialog.SetCancelable(false);
            progressDialog.Show();

            asyncGetTipoPessoa();

            btnConfirmar.Click += (s, e) =>
            {
                BtnConfirmarClick();
            };

            // Asks for confirmation before opening VerificarExcluirCadastroActivity; Cancel only
            // writes to the console.
            lblExcluirDados.Click += (s, e) =>
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção");
                alert.SetMessage("Deseja solicitar a exclusão da sua conta e dados cadastrais no app Mercearia Exemplo?");
                alert.SetPositiveButton("Continuar", (s2, e2) =>
                {
                    var intent = new Intent(this, typeof(VerificarExcluirCadastroActivity));
                    StartActivity(intent);
                });

                alert.SetNegativeButton("Cancelar", (s2, e2) =>
                {
                    Console.WriteLine("Button clicked");
                });

                alert.Show();
            };
        }

        /// <summary>
        /// Runs the request on a worker thread, blocking that thread on .Result. All view and
        /// dialog work is then posted back through the application's SynchronizationContext,
        /// because views must be touched on the main thread. A reply of 'unauthorized' clears the
        /// stored user and opens login with request code 1. Any value other than 'ok' offers a
        /// retry that calls this method again, and 'ok' fills in the person type and document. A
        /// parse exception inside the try is logged and offers the same retry.
        /// </summary>
        async void asyncGetTipoPessoa()
        {
            await Task.Run(() =>
            {
                var usuariosApp = new UsuariosApp(LoginHelper);
                var response = usuariosApp.GetTipoPessoaEVNODOR(usuario).Result;

                try
                {
                    // Template for DeserializeAnonymousType; only its property names and string
                    // types matter.
                    var def = new { retorno = "", tipo_pessoa = "", cpf_cnpj = "", nome_responsavel = "" };
                    var response_obj = JsonConvert.DeserializeAnonymousType(response, def);

                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        if (response_obj.retorno == "unauthorized")
                        {
                            LoginHelper.ClearUsuario(Application);
                            var intent = new Intent(this, typeof(LoginActivity));
                            StartActivityForResult(intent, 1);
                        }
                        else if (response_obj.retorno != "ok")
                        {
                            AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetTitle("Atenção!");
                            builder.SetCancelable(false);
                            builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            builder.SetPositiveButton("Tentar novamente", (sender, e) =>
                            {
                                asyncGetTipoPessoa();
                            });
                            builder.Show();
                        }
                        else
                        {
                            // 'J' selects company; any other value is treated as an individual.
                            if (response_obj.tipo_pessoa == "J")
                            {
                                rgTipoPessoa.Check(Resource.Id.rbTipoPessoaJuridica);
                                // For a company, the stored user name is the company name and the
                                // responsible person comes from the server. This matches how
                                // asyncAtualizarCadastro writes usuario.name.
                                edtRazaoSocial.Text = usuario.name;
                                edtNome.Text = response_obj.nome_responsavel;
                            }
                            else
                            {
                                rgTipoPessoa.Check(Resource.Id.rbTipoPessoaFisica);
                                edtRazaoSocial.Visibility = ViewStates.Gone;
                                edtRazaoSocialLabel.Visibility = ViewStates.Gone;
                            }

                            edtCPFCNPJ.Text = response_obj.cpf_cnpj;
                            progressDialog.Dismiss();
                        }
                    }, null);
                }
                catch (Exception ex)
                {
                    ExceptionTracking.logException("Activities.AlterarTipoPessoaActivity: asyncLoadTipoPessoa", ex);
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        builder.SetTitle("Falha na conexão");
                        builder.SetCancelable(false);
                        builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        builder.SetPositiveButton("Tentar novamente", (sender, e) =>
                        {
                            asyncGetTipoPessoa();
                        });
                        builder.Show();
                    }, null);
                }
            });
        }

        /// <summary>
        /// Checks fields in a fixed order and stops at the first failure, showing an alert whose OK
        /// button moves focus to that field. The document and company-name checks depend on which
        /// radio button is selected, so if neither is checked all three are skipped. The name must
        /// have at least 5 characters after trimming; for example, '  Ana ' trims to 3 and fails.
        /// </summary>
        void BtnConfirmarClick()
        {
            if (rgTipoPessoa.CheckedRadioButtonId == Resource.Id.rbTipoPessoaFisica && !RegexValidations.IsValidCPF(edtCPFCNPJ.Text))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe um CPF válido.");
                alert.SetPositiveButton("OK", (sender2, e2) => {
                    edtCPFCNPJ.RequestFocus();
                });
                alert.Show();
            }
            else if (rgTipoPessoa.CheckedRadioButtonId == Resource.Id.rbTipoPessoaJuridica && !RegexValidations.IsValidCNPJ(edtCPFCNPJ.Text))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe um CNPJ válido.");
                alert.SetPositiveButton("OK", (sender2, e2) => {
                    edtCPFCNPJ.RequestFocus();
                });
                alert.Show();
            }
            else if (rgTipoPessoa.CheckedRadioButtonId == Resource.Id.rbTipoPessoaJuridica && edtRazaoSocial.Text.Trim() == "")
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe a Razão Social da Pessoa Jurídica.");
                alert.SetPositiveButton("OK", (sender2, e2) => {
                    edtRazaoSocial.RequestFocus();
                });
                alert.Show();
            }
            else if (!RegexValidations.IsValidEmail(edtEmail.Text.Trim()))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe um email válido.");
                alert.SetPositiveButton("OK", (sender2, e2) => {
                    edtEmail.RequestFocus();
                });
                alert.Show();
            }
            else if (edtNome.Text.Trim().Length < 5)
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe um nome com pelo menos 5 caracteres.");
                alert.SetPositiveButton("OK", (sender2, e2) => {
                    edtNome.RequestFocus();
                });
                alert.Show();
            }
            else if (!RegexValidations.IsValidDDD(edtDDD.Text))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe um DDD válido.");
                alert.SetPositiveButton("OK", (sender2, e2) => {
                    edtDDD.RequestFocus();
                });
                alert.Show();
            }
            else if (!RegexValidations.IsValidCelular(edtCelular.Text))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe um celular válido.");
                alert.SetPositiveButton("OK", (sender2, e2) => {
                    edtCelular.RequestFocus();
                });
                alert.Show();
            }
            else
            {
                // Takes a copy of the validated phone so the update sends these values, which
                // OnActivityResult may later replace.
                verifiedDDD = edtDDD.Text;
                verifiedCelular = edtCelular.Text;

                progressDialog.Show();
                asyncAtualizarCadastro();
            }
        }

        /// <summary>
        /// Sends the current form, the saved phone pair, newPassword and a one-letter person type:
        /// 'F' when individual is checked, otherwise 'J'. It then acts on the reply's retorno code.
        /// The continuation after the await runs on the UI thread that called it, so it updates
        /// views directly. Each branch dismisses the progress dialog that its caller showed.
        /// </summary>
        protected async void asyncAtualizarCadastro()
        {
            var usuariosApp = new UsuariosApp(LoginHelper);
            var tipoPessoa = rgTipoPessoa.CheckedRadioButtonId == Resource.Id.rbTipoPessoaFisica ? "F" : "J";

            string responseString = await usuariosApp.TryAlterarCadastro(
                usuario,
                edtEmail.Text.Trim(),
                edtNome.Text,
                verifiedDDD,
                verifiedCelular,
                newPassword,
                tipoPessoa,
                edtCPFCNPJ.Text,
                edtRazaoSocial.Text
                );

            try
            {
                // Only the 'ok' branch reads the two tokens.
                var def = new { retorno = "", access_token = "", refresh_token = "" };
                var re = JsonConvert.DeserializeAnonymousType(responseString, def);

                // The error message names CPF or CNPJ according to the type that was sent.
                if (re.retorno == "cpf-cnpj-exists")
                {
                    progressDialog.Dismiss();

                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Atenção");
                    alert.SetCancelable(false);
                    alert.SetMessage("O " + (tipoPessoa == "F" ? "CPF" : "CNPJ") + " informado já está sendo utilizado em outra conta.");
                    alert.SetPositiveButton("OK", (s2, e2) => {
                        edtCPFCNPJ.RequestFocus();
                    });
                    alert.Show();
                }
                else if (re.retorno == "email-exists")
                {
                    progressDialog.Dismiss();

                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Atenção");
                    alert.SetCancelable(false);
                    alert.SetMessage("O email informado já está sendo utilizado em outra conta.");
                    alert.SetPositiveButton("OK", (s2, e2) => {
                        edtEmail.RequestFocus();
                    });
                    alert.Show();
                }
                else if (re.retorno == "ask-new-password")
                {
                    progressDialog.Dismiss();

                    Intent intent = new Intent(this, typeof(AlterarSenhaActivity));
                    StartActivityForResult(intent, 3);
                }
                else if (re.retorno == "ok")
                {
                    progressDialog.Dismiss();

                    // Takes the first two characters of the individual's name or of the company
                    // name. Validation guarantees at least 5 characters only for the name field,
                    // and the company name is only checked to be non-blank, so a one-letter
                    // company name gives that letter.
                    var picture_name = tipoPessoa == "F" ? edtNome.Text.Substring(0, 2).ToLower() : edtRazaoSocial.Text.Substring(0, Math.Min(2, edtRazaoSocial.Text.Length)).ToLower();

                    // Replaces the session tokens with the returned ones, then updates the local
                    // copies of the edited fields. For a company, name holds the company name
                    // rather than the responsible person.
                    usuario.accessToken = re.access_token;
                    usuario.refreshToken = re.refresh_token;
                    usuario.email = edtEmail.Text.Trim();
                    usuario.name = tipoPessoa == "F" ? edtNome.Text.Trim() : edtRazaoSocial.Text.Trim();
                    usuario.ddd = verifiedDDD;
                    usuario.celular = verifiedCelular;
                    usuario.picture = "https://i0.wp.com/cdn.auth0.com/avatars/" + picture_name + ".png?ssl=1";

                    // Saves the user in LoginHelper and also as JSON under 'UsuarioJson' in the
                    // default shared preferences. Commit writes synchronously, so the data is
                    // stored before Finish runs.
                    LoginHelper.SetUsuario(usuario);

                    var preferences = PreferenceManager.GetDefaultSharedPreferences(this.Application);
                    var editor = preferences.Edit();
                    editor.PutString("UsuarioJson", JsonConvert.SerializeObject(usuario));
                    editor.Commit();

                    // Returns Result.Ok to whichever activity started this one.
                    SetResult(Result.Ok);
                    Finish();
                }
                else
                {
                    progressDialog.Dismiss();

                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Falha na conexão");
                    builder.SetCancelable(false);
                    builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                    builder.SetPositiveButton("Tentar novamente", (s2, e2) => {
                        // Retrying re-runs full validation through the button, which shows the
                        // progress dialog again.
                        btnConfirmar.PerformClick();
                    });
                    builder.Show();
                }
            }
            catch (Exception ex)
            {
                // Reached when the reply cannot be parsed as the expected JSON, for example an
                // HTML error page. The retry button goes back through the full validation.
                ExceptionTracking.logException("Activities.AlterarDadosCadActivity: BtnLoginClick", ex);
                progressDialog.Dismiss();
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Falha na conexão");
                builder.SetCancelable(false);
                builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                builder.SetPositiveButton("Tentar novamente", (s2, e2) => {
                    btnConfirmar.PerformClick();
                });
                builder.Show();
            }
        }

        /// <summary>
        /// Stores the user as JSON so that OnCreate can restore it into LoginHelper when the
        /// activity is recreated.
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
        /// Code 1 (login after 'unauthorized') passes the login result straight through and closes
        /// this screen, whatever that result was. Code 2 expects one phone string whose first two
        /// characters are the area code: '11987654321' becomes DDD '11' and number '987654321'.
        /// Code 3 takes the new password. Codes 2 and 3 resubmit only on Result.Ok; a cancel leaves
        /// the form unchanged.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == 1)
            {
                SetResult(resultCode);
                Finish();
            }
            else if (requestCode == 2 && resultCode == Result.Ok)
            {
                var verifiedPhone = data.GetStringExtra("verifiedPhone");

                verifiedDDD = verifiedPhone.Substring(0, 2);
                verifiedCelular = verifiedPhone.Substring(2);

                progressDialog.Show();
                asyncAtualizarCadastro();
            }
            else if (requestCode == 3 && resultCode == Result.Ok)
            {
                newPassword = data.GetStringExtra("newPassword");

                progressDialog.Show();
                asyncAtualizarCadastro();
            }
        }

        /// <summary>
        /// The Home (up) item acts like the back button.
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
        /// Hides the keyboard for the focused field when the activity stops. The checks run in this
        /// order, and only the first field found with focus is used.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();

            if (edtCPFCNPJ.HasFocus) SoftInputKeyboard.HideForced(edtCPFCNPJ);
            else if (edtRazaoSocial.HasFocus) SoftInputKeyboard.HideForced(edtRazaoSocial);
            else if (edtEmail.HasFocus) SoftInputKeyboard.HideForced(edtEmail);
            else if (edtNome.HasFocus) SoftInputKeyboard.HideForced(edtNome);
            else if (edtDDD.HasFocus) SoftInputKeyboard.HideForced(edtDDD);
            else if (edtCelular.HasFocus) SoftInputKeyboard.HideForced(edtCelular);
        }
    }
}
