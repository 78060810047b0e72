/*
 * Shows how far one order has progressed by fetching its status list from
 * UsuariosApp.GetStatusPedido and highlighting each of the four step labels that has a matching
 * passo. OnCreate restores any saved user, binds the views and starts the first load. Pulling to
 * refresh and the retry dialog both run that same load again. An "unauthorized" answer clears the
 * user and opens LoginActivity with request code 1; OnActivityResult then reloads with the new
 * user or closes the screen. The user outlives recreation as JSON under "savedUsuario", written in
 * OnSaveInstanceState and read in OnCreate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.SwipeRefreshLayout.Widget;
using Newtonsoft.Json;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    /// <summary>
    /// The steps of order "id_pedido" (1 received, 2 being picked, 3 out for delivery or ready for
    /// pickup, 4 delivered), each with its time once reached; pulling reloads them. With "backToMain"
    /// (just after the order was placed) back opens MainActivity.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AcompanharPedidoActivity : AppCompatActivity
    {
        LoginHelper LoginHelper;
        Usuario usuario;
        ProgressBar loader;
        SwipeRefreshLayout swipeRefresh;
        /// <summary>
        /// Index i holds the label of step i + 1, in the order the ids are listed in OnCreate;
        /// lblHoras follows the same indexing.
        /// </summary>
        TextView[] lblPassos;
        TextView[] lblHoras;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            SetContentView(Resource.Layout.acompanhar_pedido);

            CrashAnalyticsPush.Start();
            // The pt-BR culture also governs DateTime.Parse when the step times are read in
            // asyncGetStatusPedido.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);
            // The user is restored before GetUsuario so a recreated activity keeps its session;
            // when the key is absent, GetString gives null and the pattern match skips the
            // restore.
            if (bundle != null && bundle.GetString("savedUsuario") is string savedUsuario)
                LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
            usuario = LoginHelper.GetUsuario();

            // Without the extra, the title reads "Pedido #0" and the status is requested for id 0.
            FindViewById<TextView>(Resource.Id.lblTitulo).Text = "Pedido #" + Intent.GetIntExtra("id_pedido", 0);
            loader = FindViewById<ProgressBar>(Resource.Id.loader);
            swipeRefresh = FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefresh);
            lblPassos = new[] { Resource.Id.lblPasso1, Resource.Id.lblPasso2, Resource.Id.lblPasso3, Resource.Id.lblPasso4 }.Select(id => FindViewById<TextView>(id)).ToArray();
            lblHoras = new[] { Resource.Id.lblHora1, Resource.Id.lblHora2, Resource.Id.lblHora3, Resource.Id.lblHora4 }.Select(id => FindViewById<TextView>(id)).ToArray();

            FindViewById<ImageView>(Resource.Id.btnBack).Click += delegate
            {
                OnBackPressed();
            };

            swipeRefresh.Refresh += delegate
            {
                asyncGetStatusPedido();
            };

            asyncGetStatusPedido();
        }

        async void asyncGetStatusPedido()
        {
            string json = await new UsuariosApp(LoginHelper).GetStatusPedido(usuario, Intent.GetIntExtra("id_pedido", 0));

            // This is the shape template for DeserializeAnonymousType. If parsing throws, this
            // default stays, and its empty retorno leads to the connection-failure dialog.
            var response = new { retorno = "", modo_entrega = 0, status_pedido = new List<StatusPedido>() };
            try
            {
                response = JsonConvert.DeserializeAnonymousType(json, response);
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Activities.AcompanharPedidoActivity: asyncGetStatusPedido", e);
            }
            // The refresh spinner stops whatever the outcome, so a pull is never left spinning.
            swipeRefresh.Refreshing = false;

            if (response.retorno == "unauthorized")
            {
                LoginHelper.ClearUsuario(Application);
                // Request code 1 is the one OnActivityResult checks.
                StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
            }
            else if (response.retorno != "ok")
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Falha na Conexão");
                builder.SetCancelable(false);
                builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                // A retry calls the whole load again, so each new failure opens a new dialog.
                builder.SetPositiveButton("Tentar novamente", (s, e) => {
                    asyncGetStatusPedido();
                });
                builder.Show();
            }
            else
            {
                // The loader is hidden only after a successful answer; on failure it stays visible
                // behind the dialog.
                loader.Visibility = ViewStates.Gone;
                // Pickup orders (modo_entrega 1) get ready and are picked up.
                lblPassos[2].Text = response.modo_entrega == 1 ? "Pronto para retirada" : "Saiu para entrega";
                lblPassos[3].Text = response.modo_entrega == 1 ? "Retirado" : "Entregue";
                // Example: if status_pedido holds passo 1 and 2, labels 0 and 1 turn green with
                // their times, and labels 2 and 3 stay grey with blank times. If a passo appears
                // twice, FirstOrDefault uses the first entry.
                for (int i = 0; i < 4; i++)
                {
                    StatusPedido status = response.status_pedido.FirstOrDefault(p => p.passo == i + 1);
                    lblPassos[i].SetTextColor(Color.ParseColor(status != null ? "#3b6b54" : "#aaaaaa"));
                    lblHoras[i].Text = status != null ? DateTime.Parse(status.datareg).ToString("dd/MM HH:mm") : "";
                }
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Login after an expired session: load again, or leave without a user.
            if (requestCode == 1 && resultCode == Result.Ok)
            {
                usuario = LoginHelper.GetUsuario();
                asyncGetStatusPedido();
            }
            else if (requestCode == 1)
            {
                Finish();
            }
        }

        public override void OnBackPressed()
        {
            if (Intent.GetBooleanExtra("backToMain", false))
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                // ClearTop with NewTask returns to a MainActivity and removes the activities above
                // it, instead of stacking another copy.
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                StartActivity(intent);
            }
            // The screen closes in both cases; with backToMain, MainActivity has already been
            // started.
            Finish();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Nothing is saved while no user is loaded, so OnCreate's restore is skipped.
            if (usuario != null)
                outState.PutString("savedUsuario", JsonConvert.SerializeObject(usuario));
            base.OnSaveInstanceState(outState);
        }
    }
}
