/*
 * Splash screen that, on every resume, ensures the local database exists, restores any saved user
 * and then decides on a background task where to go. Without a stored city or a saved user, it
 * opens city selection. Otherwise it fetches the establishment for the city's subdomain, stores
 * its settings in shared preferences for later screens, and starts MainActivity with any
 * order-detail extras forwarded. A failed fetch shows a dialog on the UI thread whose only button
 * closes the app's activities.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using AndroidX.AppCompat.App;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Linq;
using Android.Net;

namespace RaltaTor.Activities
{
    /// <summary>
    /// NoHistory drops this activity from the back stack once another one starts.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true, Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]

    public class SplashActivity : AppCompatActivity
    {
        DbConnection localdb;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);
        }

        protected override void OnResume()
        {
            base.OnResume();

            localdb = new DbConnection();
            localdb.tryCreateDatabase();

            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application);

            // A saved user JSON is loaded into LoginHelper before the background task runs; that
            // task builds its own LoginHelper.
            if (preferences.GetString("UsuarioJson", "") != "")
            {
                LoginHelper lh = new LoginHelper(this);
                lh.SetUsuario(JsonConvert.DeserializeObject<Usuario>(preferences.GetString("UsuarioJson", "")));
            }

            Task.Run(() => {
                // Only the first row of deliv_config is used. No row, a null city id or no saved
                // user all lead to city selection.
                var config = localdb.getConnection().Query<TblConfiguracoes>("SELECT id_cidade FROM deliv_config").FirstOrDefault();
                if (config == null || config.id_cidade == null || preferences.GetString("UsuarioJson", "") == "")
                {
                    StartActivity(new Intent(Android.App.Application.Context, typeof(SelecionarCidadeActivity)));
                }
                else
                {
                    var intent = new Intent(this, typeof(MainActivity));

                    // City id 1 maps to "evnodor"; any other id maps to "hscval".
                    string subdominio = config.id_cidade == 1 ? "evnodor" : "hscval";
                    RaltaTor.Api.Estabelecimentos estabApi = new RaltaTor.Api.Estabelecimentos(new LoginHelper(this));

                    // .Result blocks the background task until the establishment request ends, and
                    // a null result is treated as a connection failure.
                    var estab = estabApi.GetEstabelecimento(subdominio, 0).Result;
                    if (estab == null)
                    {
                        // Dialogs have to be built on the UI thread, so this one is posted through
                        // the application's synchronization context instead of being built on the
                        // task.
                        Android.App.Application.SynchronizationContext.Post(_ =>
                        {
                            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            dialog.SetTitle("Falha na Conexão");
                            dialog.SetMessage("Por favor, verifique sua conexão com a Internet e tente novamente.");
                            dialog.SetPositiveButton("Entendi", (sender, e) => { FinishAffinity(); });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }, null); 

                        return;
                    }

                    ISharedPreferencesEditor edit = preferences.Edit();
                    edit.PutString("subdominio", subdominio);
                    edit.PutString("logo_cliente", "pelvario.png");
                    edit.PutString("empresa", "Mercado Exemplo");
                    edit.PutString("ramo_atuacao", "Supermercados");
                    edit.PutFloat("vr_minimo_pedido", estab.vr_minimo_pedido);
                    edit.PutBoolean("permite_delivery", estab.permite_delivery);
                    edit.PutBoolean("permite_retirada", estab.permite_retirada);
                    edit.PutString("endereco_completo", estab.endereco_completo);
                    edit.PutString("jsonCapas", JsonConvert.SerializeObject(estab.capas));
                    // Commit writes synchronously, so MainActivity, which reads subdominio from
                    // these preferences, sees the values once it starts.
                    edit.Commit();

                    // Forwards the same three extras that MainActivity.OnStart reads to open the
                    // order detail.
                    if (Intent.GetBooleanExtra("detalharPedido", false))
                    {
                        intent.PutExtra("detalharPedido", true);
                        intent.PutExtra("id_pedido", Intent.GetIntExtra("id_pedido", 0));
                        intent.PutExtra("subdominio", Intent.GetStringExtra("subdominio"));
                    }

                    StartActivity(intent);
                }
            });
        }
    }
}
