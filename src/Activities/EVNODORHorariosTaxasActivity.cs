/*
 * Lists delivery fees for the signed-in user's addresses, or shows a login prompt when no user is
 * stored. OnCreate first restores a user serialized under "savedUsuario" in the saved state, then
 * reads the user and either shows the prompt or starts asyncGetEnderecos. That method fetches
 * addresses on a worker thread with the stored "subdominio" preference and posts results to the UI
 * thread. An "unauthorized" reply, or the login button, opens login with request code 1; a
 * successful login hides the prompt and reloads. Header buttons go back, restart at the main
 * screen or open the postcode lookup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using RaltaTor.Activities;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class EVNODORHorariosTaxasActivity : Android.App.Activity
    {
        /// <summary>
        /// Default shared preferences, read on every request for "subdominio", which falls back to
        /// an empty string.
        /// </summary>
        ISharedPreferences preferences;

        private LoginHelper LoginHelper;
        private Usuario usuario;

        /// <summary>
        /// These three views carry the screen's states: login prompt, loading spinner, or the
        /// filled address list.
        /// </summary>
        private LinearLayout divUsuarioDeslogado;
        private ProgressBar loader;
        private ListView listaEnderecos;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.EVNODORHorariosTaxasActivity);
            CrashAnalyticsPush.Start();
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);

            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);

            // Saved state is only present when the activity is recreated; a serialized user found
            // there is put back into LoginHelper before GetUsuario reads it.
            if (bundle != null)
            {
                var savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
                }
            }

            // Null when no user is stored, which decides below between the login prompt and a
            // request.
            usuario = LoginHelper.GetUsuario();

            LinearLayout divEnderecoEntrega = FindViewById<LinearLayout>(Resource.Id.divEnderecoEntrega);
            divUsuarioDeslogado = FindViewById<LinearLayout>(Resource.Id.divUsuarioDeslogado);
            Button btnLogin = FindViewById<Button>(Resource.Id.btnLogin);
            loader = FindViewById<ProgressBar>(Resource.Id.progressLoadTaxasEntrega);
            listaEnderecos = FindViewById<ListView>(Resource.Id.listViewTaxasEntrega);

            ImageView backButton = FindViewById<ImageView>(Resource.Id.btnBackSearchActivity);
            ImageView homeButton = FindViewById<ImageView>(Resource.Id.btnHome);

            backButton.Click += delegate
            {
                OnBackPressed();
            };

            homeButton.Click += delegate
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                // ClearTask with NewTask makes MainActivity the root of a fresh task, removing
                // this screen and the rest of the back stack.
                intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                this.StartActivity(intent);
            };

            divEnderecoEntrega.Click += delegate
            {
                Intent intent = new Intent(this, typeof(EVNODORConsultaCEPActivity));
                this.StartActivity(intent);
            };

            btnLogin.Click += delegate
            {
                // Uses the same request code 1 as the unauthorized path, so both logins end in the
                // same OnActivityResult branch.
                StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
            };

            if (usuario == null)
            {

                // Without a user no request is made and the loader's visibility is left as the
                // layout sets it.
                divUsuarioDeslogado.Visibility = ViewStates.Visible;
            }
            else
            {
                divUsuarioDeslogado.Visibility = ViewStates.Gone;
                loader.Visibility = ViewStates.Visible;

                asyncGetEnderecos();
            }
        }

        /// <summary>
        /// Requires a signed-in user: usuario is null when no user was stored, and this
        /// dereferences it.
        /// </summary>
        public Endereco GetUsuarioEndereco()
        {
            return usuario.endereco;
        }

        public async Task asyncGetEnderecos()
        {
            await Task.Run(() =>
            {
                var request = new UsuariosApp(LoginHelper);
                // Blocks the worker thread until the reply string arrives; the request carries the
                // stored subdomain.
                var usuarioEnderecos = request.GetEnderecos(usuario, preferences.GetString("subdominio", "")).Result;

                try
                {
                    // The template fixes the expected shape: a "retorno" status string and an
                    // "enderecos" array of addresses.
                    var response = JsonConvert.DeserializeAnonymousType(usuarioEnderecos, new { retorno = "", enderecos = new List<Endereco>() });

                    Application.SynchronizationContext.Post(_ =>
                    {
                        // An unauthorized reply clears the stored user and opens login with
                        // request code 1. The login prompt shows in place of the loader until a
                        // successful login reloads.
                        if (response.retorno == "unauthorized")
                        {
                            LoginHelper.ClearUsuario(Application);
                            loader.Visibility = ViewStates.Gone;
                            divUsuarioDeslogado.Visibility = ViewStates.Visible;
                            StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                        }
                        else if (response.retorno != "ok")
                        {
                            var alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Falha na Conexão");
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            alert.SetPositiveButton("Tentar novamente", (sender, e) => asyncGetEnderecos());
                            alert.Show();

                        }
                        else
                        {
                            // Refreshes the cached user from LoginHelper before the list is built.
                            usuario = LoginHelper.GetUsuario();

                            loader.Visibility = ViewStates.Gone;

                            // The adapter receives the deserialized list itself; an empty list
                            // just shows no rows.
                            listaEnderecos.Adapter = new ListaTaxasUsuarioAdapter(this, response.enderecos);
                        }

                    }, null);
                }
                catch (Exception ex)
                {
                    // A failure while reading the reply is logged, then reported with the same
                    // retry dialog as a non-"ok" status but a shorter message.
                    ExceptionTracking.logException("Activities.EVNODORHorariosTaxasActivity: asyncGetEnderecos", ex);

                    Application.SynchronizationContext.Post(_ =>
                    {
                        var alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na Conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (sender, e) => asyncGetEnderecos());
                        alert.Show();

                    }, null);
                }
            });
        }

        /// <summary>
        /// Only a successful login with code 1 is handled: the prompt is swapped for the loader and
        /// the addresses load. A cancelled login leaves the prompt on screen.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if ((requestCode == 1) && (resultCode == Result.Ok))
            {
                usuario = LoginHelper.GetUsuario();

                divUsuarioDeslogado.Visibility = ViewStates.Gone;
                loader.Visibility = ViewStates.Visible;

                asyncGetEnderecos();
            }
        }
    }
}
