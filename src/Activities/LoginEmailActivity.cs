/*
 * Signs a user in with email and password, and offers password recovery through a bottom sheet.
 * BtnLogin_Click validates the fields and sends the credentials with the app version to
 * UsuariosApp.TryLoginEmail. It then parses the JSON reply and, on success, stores the resulting
 * Usuario in LoginHelper and in the default shared preferences before closing with Result.Ok.
 * LblRecuperarSenha_Click shows a RecuperarSenhaFragment whose OnConfirmed event validates the
 * typed email and calls TryRecuperarSenha. Both flows share one ProgressDialog, which is shown
 * before each request and dismissed in every reply branch and in each catch.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Widget;
using RaltaTor.Api;
using RaltaTor.Fragments;
using RaltaTor.Helpers;
using RaltaTor.Models;
using System.Globalization;
using System.Threading;
using RaltaTor.Adapters;
using Android.Graphics;

using Android.Preferences;
using Android.Runtime;
using Android.Net;
using Android.Views.Animations;
using Newtonsoft.Json;
using Android.Views;
using Android.Content.Res;
using Android.Views.InputMethods;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LoginEmailActivity : AppCompatActivity
    {
        EditText edtEmail;
        EditText edtSenha;
        Button btnLogin;
        TextView lblRecuperarSenha;
        /// <summary>
        /// Created once in OnCreate and reused by login and recovery; each flow sets its own
        /// message before showing it.
        /// </summary>
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Window.AddFlags(Android.Views.WindowManagerFlags.Fullscreen);

            Title = "Entrar com Email";

            SetContentView(Resource.Layout.LoginEmailActivity);

            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");            

            edtEmail = FindViewById<EditText>(Resource.Id.edtEmail);
            edtSenha = FindViewById<EditText>(Resource.Id.edtSenha);
            btnLogin = FindViewById<Button>(Resource.Id.btnLogin);
            lblRecuperarSenha = FindViewById<TextView>(Resource.Id.lblRecuperarSenha);

            ImageView btnStoreBack = FindViewById<ImageView>(Resource.Id.btnVoltar);

            btnStoreBack.Click += delegate
            {
                OnBackPressed();
            };

            // Handled starts as false so that editor actions other than Done keep their default
            // behaviour.
            edtSenha.EditorAction += (sender, e) =>
            {
                e.Handled = false;
                if (e.ActionId == ImeAction.Done)
                {
                    // Pressing the done button (associated with our action id) calls the
                    // the button's OnClick method.
                    btnLogin.PerformClick();

                    // We've handled the action - nothing more to do in this callback.
                    e.Handled = true;
                }
            };

            progressDialog = new ProgressDialog(this);

            lblRecuperarSenha.Click += LblRecuperarSenha_Click;
            btnLogin.Click += BtnLogin_Click;
        }

        /// <summary>
        /// Validation runs first and stops at the first failing field. Dismissing its alert moves
        /// focus to that field so the user can correct it.
        /// </summary>
        private async void BtnLogin_Click(object sender, EventArgs e)
        {
            if (!RegexValidations.IsValidEmail(edtEmail.Text.Trim()))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe um email válido.");
                alert.SetPositiveButton("OK", (senderAlert, args2) => {
                    edtEmail.RequestFocus();
                });
                alert.Show();
            }
            else if (edtSenha.Text.Trim().Length < 5)
            {
                // The length check uses the trimmed password, so "  abcd  " (4 characters after
                // trimming) is rejected. The request below, however, sends edtSenha.Text as typed,
                // spaces included.
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe uma senha válida.");
                alert.SetPositiveButton("OK", (senderAlert, args2) => {
                    edtSenha.RequestFocus();
                });
                alert.Show();
            }
            else
            {
                progressDialog.SetMessage("Verificando credenciais ...");
                progressDialog.SetCancelable(false);
                progressDialog.Show();

                // The installed version name and the fixed origin "android" are sent along with
                // the credentials.
                PackageInfo pInfo = PackageManager.GetPackageInfo(PackageName, 0);
                string version = pInfo.VersionName;
                string origem = "android";
                LoginHelper LoginHelper = new LoginHelper(this);
                UsuariosApp usuariosApi = new UsuariosApp(LoginHelper);

                // The await comes before the try, so only the parsing and handling of the reply
                // fall under the catch below.
                string result = await usuariosApi.TryLoginEmail(edtEmail.Text.Trim(), edtSenha.Text, version, origem);

                try
                {

                    // The anonymous object only gives Newtonsoft the shape to fill. Fields missing
                    // from the reply come out as their type's default, not as these values. For
                    // example, a reply without cadastro_completo reads as 0 and takes the
                    // incomplete-profile path.
                    var defAnswer = new { retorno = "", access_token = "", refresh_token = "", qtde_vouchers = 0, nome = "", ddd = "", celular = "", endereco = new Endereco(), cadastro_completo = 0 };
                    var response = JsonConvert.DeserializeAnonymousType(result, defAnswer);

                    // A rejected login keeps the user on this screen; closing the dialog does
                    // nothing more.
                    if (response.retorno == "unauthorized")
                    {
                        progressDialog.Dismiss();

                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Atenção");
                        alert.SetCancelable(false);
                        alert.SetMessage("Email e/ou senha inválidos. Verifique seus dados e tente novamente. Caso persista, clique em Esqueci minha senha.");
                        alert.SetPositiveButton("OK", (senderAlert, args) => {
                            System.Console.Write("Button clicked");
                        });
                        alert.Show();

                        return;
                    }

                    if (response.retorno == "ok")
                    {
                        progressDialog.Dismiss();

                        Usuario usuario;
                        // An incomplete profile yields a user that holds only the two tokens and
                        // the email, with no name, phone or address.
                        if (response.cadastro_completo == 0) //cadastro incompleto
                        {
                            usuario = new Usuario()
                            {
                                accessToken = response.access_token,
                                refreshToken = response.refresh_token,
                                email = edtEmail.Text.Trim(),
                            };
                        }
                        else
                        {
                            // For a name such as "Ana" the initials are "an"; a one-letter name
                            // (a company's name can be) gives that letter.
                            string initials = response.nome.Substring(0, Math.Min(2, response.nome.Length)).ToLower();
                            // A complete profile copies the name, phone, address and voucher count
                            // from the reply. It also adds a picture address built from the
                            // initials above.
                            usuario = new Usuario()
                            {
                                accessToken = response.access_token,
                                refreshToken = response.refresh_token,
                                picture = "https://i0.wp.com/cdn.auth0.com/avatars/" + initials + ".png?ssl=1",
                                email = edtEmail.Text.Trim(),
                                name = response.nome,
                                ddd = response.ddd,
                                celular = response.celular,
                                endereco = response.endereco,
                                qtde_vouchers = response.qtde_vouchers
                            };
                        }
                        // The user is kept both in LoginHelper and as JSON under "UsuarioJson" in
                        // the default shared preferences. Commit writes synchronously, so the
                        // stored copy exists before Result.Ok reaches the caller.
                        LoginHelper.SetUsuario(usuario);

                        ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(Application);
                        var prefEditor = preferences.Edit();
                        prefEditor.PutString("UsuarioJson", JsonConvert.SerializeObject(usuario));
                        prefEditor.Commit();

                        SetResult(Result.Ok);

                        Finish();

                        return;
                    }
                    else
                    {
                        // Any reply other than "ok" or "unauthorized" offers a retry. The retry
                        // clicks the login button again, which reruns validation and the whole
                        // request.
                        progressDialog.Dismiss();

                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                        alert.SetPositiveButton("Tentar novamente", (senderAlert, args) => {
                            btnLogin.PerformClick();
                        });
                        alert.Show();

                        return;
                    }
                }
                catch (Exception ex)
                {
                    progressDialog.Dismiss();

                    // Parsing failures, such as a reply that is not valid JSON, are logged and
                    // offer the same retry as a failed reply.
                    RaltaTor.Helpers.ExceptionTracking.logException("Activities.LoginEmailActivity: BtnLoginClick", ex);

                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Falha na conexão");
                    alert.SetCancelable(false);
                    alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                    alert.SetPositiveButton("Tentar novamente", (senderAlert, args) => {
                        btnLogin.PerformClick();
                    });
                    alert.Show();
                }
            }
        }

        /// <summary>
        /// Each click builds a new bottom sheet and subscribes a new OnConfirmed handler to it. The
        /// handler receives the email string from the sheet and runs the recovery request against
        /// it.
        /// </summary>
        private void LblRecuperarSenha_Click(object sender, EventArgs e)
        {
            lblRecuperarSenha.StartAnimation(new AlphaAnimation(1F, 0.8F));
            var bottomSheetFragment = new RecuperarSenhaFragment();
            bottomSheetFragment.Show(SupportFragmentManager, "recuperarSenha");

            bottomSheetFragment.OnConfirmed += async (email) =>
            {
                // An invalid address only shows an alert; the sheet stays open for another try.
                if (!RegexValidations.IsValidEmail(email.Trim()))
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Atenção!");
                    alert.SetMessage("Informe um email válido.");
                    alert.SetPositiveButton("OK", (senderAlert, args2) => {
                    });
                    alert.Show();
                }
                else
                {
                    // The shared progress dialog is relabelled here because it may still hold the
                    // login message.
                    progressDialog.SetMessage("Verificando email ...");
                    progressDialog.SetCancelable(false);
                    progressDialog.Show();

                    LoginHelper LoginHelper = new LoginHelper(this);
                    UsuariosApp usuariosApi = new UsuariosApp(LoginHelper);
                    string result = await usuariosApi.TryRecuperarSenha(email.Trim());

                    try
                    {
                        var defAnswer = new { retorno = "" };
                        var response = JsonConvert.DeserializeAnonymousType(result, defAnswer);

                        // The server's "invalid-email" reply also leaves the sheet open so the
                        // address can be corrected.
                        if (response.retorno == "invalid-email")
                        {
                            progressDialog.Dismiss();

                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Atenção");
                            alert.SetCancelable(false);
                            alert.SetMessage("Email inválido. Verifique o email digitado e tente novamente.");
                            alert.SetPositiveButton("OK", (senderAlert, args) => {
                                System.Console.Write("Button clicked");
                            });
                            alert.Show();

                            return;
                        }

                        // Success closes the sheet at once, and the alert's Ok button calls
                        // Dismiss on it again.
                        if (response.retorno == "ok")
                        {
                            progressDialog.Dismiss();
                            bottomSheetFragment.Dismiss();

                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Sucesso");
                            alert.SetCancelable(false);
                            alert.SetMessage("Enviamos um email com instruções para redefinição da sua senha. Por favor, confira sua caixa de entrada e caixa de spam.");
                            alert.SetPositiveButton("Ok", (senderAlert, args) => {
                                bottomSheetFragment.Dismiss();
                            });
                            alert.Show();
                            
                            return;
                        }
                        else
                        {
                            // Other replies report a connection problem with no retry button and
                            // leave the sheet open.
                            progressDialog.Dismiss();

                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Falha na conexão");
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            alert.SetNegativeButton("OK", (senderAlert, args) => {
                            });
                            alert.Show();

                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        progressDialog.Dismiss();

                        // Logged under its own tag, separate from the login flow's tag, so the two
                        // failures can be told apart.
                        RaltaTor.Helpers.ExceptionTracking.logException("Activities.LoginEmailActivity: BtnRecuperarSenhaClick", ex);

                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetNegativeButton("Cancelar", (senderAlert, args) => {
                        });
                        alert.Show();
                    }
                }
            };
        }

        /// <summary>
        /// Only request code 1 with Ok is acted on: it passes Ok up to this screen's caller and
        /// closes this screen. base is not called, and all other results are ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == 1 && resultCode == Result.Ok)
            {
                SetResult(Result.Ok);
                Finish();
            }
        }

        /// <summary>
        /// Home falls through to the inherited OnBackPressed, which closes the screen without
        /// setting a result, so the caller receives Canceled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

    }
}
