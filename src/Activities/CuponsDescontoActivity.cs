/*
 * Shows the signed-in user's discount coupons and reloads them on creation, on each
 * pull-to-refresh and after a successful login. asyncLoadCupons fetches the reply on a worker
 * thread and reads its "retorno" status and "cupons" list. It then posts every view change back to
 * the UI thread. An "unauthorized" status clears the stored user and opens login with request code
 * 1, which OnActivityResult turns into a reload or into closing the screen. Any other non-"ok"
 * status, or a failure while reading the reply, shows a dialog whose only button retries the load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    class CuponsDescontoActivity : AppCompatActivity
    {
        private LinearLayout divLoading;
        private LinearLayout divSemResultados;
        private LinearLayout divTableHeader;
        private ListView listaCupons;
        /// <summary>
        /// Coupons from the latest "ok" reply; each successful load replaces the list and rebuilds
        /// the adapter from it.
        /// </summary>
        private List<CuponsDesconto> getCupons;
        private SwipeRefreshLayout refresher;
        private LoginHelper LoginHelper;
        /// <summary>
        /// User sent with each coupon request; it is re-read from LoginHelper after every "ok"
        /// reply and after a successful login.
        /// </summary>
        private Usuario usuario;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.CuponsDescontoActivity);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);
            toolbar.Title = "Cupons de Desconto";

            SupportActionBar.Title = toolbar.Title;
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            LoginHelper = new LoginHelper(this);
            usuario = LoginHelper.GetUsuario();

            divLoading = FindViewById<LinearLayout>(Resource.Id.divLoading);
            divSemResultados = FindViewById<LinearLayout>(Resource.Id.divSemResultados);
            divTableHeader = FindViewById<LinearLayout>(Resource.Id.divTableHeader);
            listaCupons = FindViewById<ListView>(Resource.Id.listaCupons);
            refresher = FindViewById<SwipeRefreshLayout>(Resource.Id.refresher);

            refresher.SetColorSchemeResources(Resource.Color.appPrimaryColor);
            // Each pull starts a new load without awaiting it; the spinner is stopped only inside
            // the posted callback once a reply has been parsed.
            refresher.Refresh += delegate
            {
                asyncLoadCupons();
            };

            asyncLoadCupons();
        }

        /// <summary>
        /// The task blocks a thread-pool thread on .Result until the reply string arrives, so the
        /// UI thread stays free; views are then touched only through posted callbacks.
        /// </summary>
        public async Task asyncLoadCupons()
        {
            await Task.Run(() =>
            {
                var request = new UsuariosApp(LoginHelper);
                var cuponsUsuario = request.GetUsuarioCupons(usuario, null, false).Result;

                try
                {
                    // The anonymous object only gives the shape, e.g.
                    // {"retorno":"ok","cupons":[...]} yields retorno "ok" plus the parsed list; a
                    // reply that parses to null makes response?.retorno null and lands in the
                    // retry-dialog branch.
                    var response = JsonConvert.DeserializeAnonymousType(cuponsUsuario, new { retorno = "", cupons = new List<CuponsDesconto>() });

                    // Views may be changed only on the UI thread, so the whole result handling is
                    // queued on the application's synchronization context.
                    Application.SynchronizationContext.Post(_ =>
                    {
                        // Cleared before branching, so the refresh spinner stops on unauthorized,
                        // error and success alike.
                        refresher.Refreshing = false;
                        if (response?.retorno == "unauthorized")
                        {
                            LoginHelper.ClearUsuario(Application);
                            // Request code 1 is what OnActivityResult checks to reload or close
                            // this screen.
                            StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                        }
                        else if (response?.retorno != "ok")
                        {
                            var alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Falha na Conexão");
                            // Not cancelable, so Back or a tap outside cannot dismiss it; the only
                            // way out is the retry button.
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            alert.SetPositiveButton("Tentar novamente", (sender, e) => asyncLoadCupons());
                            alert.Show();
                        }
                        else
                        {
                            usuario = LoginHelper.GetUsuario();

                            getCupons = response.cupons;

                            // An empty list shows the "no results" panel instead of the header and
                            // list, and a list hides that panel; the loading panel is hidden either way.
                            if (getCupons.Count == 0)
                            {
                                divLoading.Visibility = ViewStates.Gone;
                                divTableHeader.Visibility = ViewStates.Gone;
                                divSemResultados.Visibility = ViewStates.Visible;
                                // The empty array is still set as the adapter, so rows from an
                                // earlier load disappear.
                                listaCupons.Adapter = new ListaCuponsUsuarioAdapter(this, getCupons.ToArray());
                            }
                            else
                            {
                                divLoading.Visibility = ViewStates.Gone;
                                divSemResultados.Visibility = ViewStates.Gone;
                                divTableHeader.Visibility = ViewStates.Visible;

                                listaCupons.Adapter = new ListaCuponsUsuarioAdapter(this, getCupons.ToArray());
                            }
                        }
                    }, null);
                }
                catch (Exception ex)
                {
                    // Logged with this method's tag; the dialog below differs from the non-"ok"
                    // one only in its message.
                    ExceptionTracking.logException("Activities.CuponsDescontoActivity: asyncLoadCupons", ex);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        var alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na Conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (sender, e) => asyncLoadCupons());
                        alert.Show();

                    }, null);
                }
            });
        }

        /// <summary>
        /// Code 1 with Ok re-reads the now stored user and reloads; code 1 with any other result,
        /// such as a cancelled login, closes this screen. Other request codes are ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if ((requestCode == 1) && (resultCode == Result.Ok))
            {
                usuario = LoginHelper.GetUsuario();
                asyncLoadCupons();
            }
            else if (requestCode == 1)
            {
                Finish();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow acts as Back; the item is still passed on to the base
            // handler.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
