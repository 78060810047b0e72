/*
 * Offers the ways to sign in and reports the outcome to the caller through the activity result.
 * E-mail login and e-mail sign-up are separate screens started for result. Facebook sign-in
 * happens here: the Facebook token goes to the server and the reply goes to Entrar, which other
 * screens can also call to store a logged-in user. Any Ok from a child screen finishes this one
 * with Ok.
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
using Xamarin.Facebook.Login;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    /// <summary>
    /// Login choices: e-mail, sign-up with e-mail or Facebook. Returns Result.Ok once a user is
    /// logged in, Result.Canceled on back.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : AppCompatActivity
    {
        /// <summary>
        /// One dialog, created in OnCreate, is reused across Facebook attempts.
        /// </summary>
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set before SetContentView so the layout is drawn fullscreen.
            Window.AddFlags(WindowManagerFlags.Fullscreen);

            Title = "Entrar";

            SetContentView(Resource.Layout.login);

            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            progressDialog = new ProgressDialog(this);

            FindViewById<ImageView>(Resource.Id.btnVoltar).Click += delegate
            {
                OnBackPressed();
            };

            // Both screens return here with request code 1; their Ok is this screen's Ok.
            FindViewById<Button>(Resource.Id.btnEntrarEmail).Click += delegate
            {
                StartActivityForResult(new Intent(this, typeof(LoginEmailActivity)), 1);
            };

            FindViewById<Button>(Resource.Id.btnCadastrarEmail).Click += delegate
            {
                StartActivityForResult(new Intent(this, typeof(CadastroEmailActivity)), 1);
            };

            FindViewById<Button>(Resource.Id.btnFacebook).Click += async delegate
            {
                // Null when the user leaves Facebook's sign-in.
                LoginResult facebook = await LoginManager.Instance.LogInAsync(this);
                if (facebook != null)
                    asyncLoginFacebook(facebook);
            };
        }

        /// <summary>
        /// Not awaited by its callers; the retry button calls it again with the same Facebook
        /// result.
        /// </summary>
        async void asyncLoginFacebook(LoginResult facebook)
        {
            progressDialog.SetMessage("Verificando credenciais ...");
            progressDialog.SetCancelable(false);
            progressDialog.Show();

            // The app's version name is sent with the login, along with the platform "android".
            string version = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            UsuariosApp usuariosApi = new UsuariosApp(new LoginHelper(this));
            string result = await usuariosApi.TryLoginFacebook(facebook.AccessToken, facebook.Name, facebook.Email, version, "android");

            string retorno;
            try
            {
                // A Facebook user without name or mobile is then sent on by MainActivity to complete the sign-up.
                retorno = Entrar(this, result, facebook.Email, true);
            }
            catch (Exception ex)
            {
                ExceptionTracking.logException("Activities.LoginActivity: asyncLoginFacebook", ex);
                // A reply that can't be parsed counts as a connection failure and is offered a
                // retry.
                retorno = "error";
            }
            progressDialog.Dismiss();

            if (retorno == "ok")
            {
                SetResult(Result.Ok);
                Finish();
                return;
            }

            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetCancelable(false);
            // The server refused this Facebook login, so only OK is offered, without a retry.
            if (retorno == "unauthorized")
            {
                alert.SetTitle("Atenção");
                alert.SetMessage("Não foi possível entrar com o Facebook. Por favor, tente novamente.");
                alert.SetPositiveButton("OK", (s, e) => { });
            }
            else
            {
                alert.SetTitle("Falha na Conexão");
                alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                alert.SetPositiveButton("Tentar novamente", (s, e) => asyncLoginFacebook(facebook));
            }
            alert.Show();
        }

        /// <summary>
        /// Logs in with a sign-in reply (Facebook login, account creation or completion): on "ok" the
        /// user is set and saved under "UsuarioJson". Returns the reply's retorno.
        /// </summary>
        internal static string Entrar(Activity activity, string result, string email, bool isFacebook)
        {
            // Template for the reply; fields absent from it stay null or 0.
            var defAnswer = new { retorno = "", access_token = "", refresh_token = "", qtde_vouchers = 0, nome = "", ddd = "", celular = "", endereco = new Endereco() };
            var response = JsonConvert.DeserializeAnonymousType(result, defAnswer);
            // Any other retorno, such as "unauthorized", is returned as is and nothing is stored.
            if (response.retorno != "ok")
                return response.retorno;

            // The e-mail comes from the caller, not from the reply.
            var usuario = new Usuario()
            {
                accessToken = response.access_token,
                refreshToken = response.refresh_token,
                email = email,
                name = response.nome,
                ddd = response.ddd,
                celular = response.celular,
                endereco = response.endereco,
                qtde_vouchers = response.qtde_vouchers,
                isFacebook = isFacebook,
            };
            // The avatar of the name's first two letters, as the other sign-ins make it.
            if (usuario.name != null && usuario.name.Length >= 2)
                usuario.picture = "https://i0.wp.com/cdn.auth0.com/avatars/" + usuario.name.Substring(0, 2).ToLower() + ".png?ssl=1";

            // The user is set in LoginHelper and also persisted before "ok" is returned.
            new LoginHelper(activity).SetUsuario(usuario);
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(activity.Application);
            preferences.Edit().PutString("UsuarioJson", JsonConvert.SerializeObject(usuario)).Commit();
            return "ok";
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Any other result, such as backing out of a child screen, keeps this screen open for
            // another choice.
            if (requestCode == 1 && resultCode == Result.Ok)
            {
                SetResult(Result.Ok);
                Finish();
            }
        }

        /// <summary>
        /// Back always reports Canceled; EscolherFormaPagtoActivity then closes itself, and
        /// ListasCompraItensActivity finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            SetResult(Result.Canceled);
            Finish();
        }
    }
}
