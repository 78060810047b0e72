/*
 * Hosts the main screen, where a bottom bar swaps a new fragment into one container on each tab
 * selection. At creation it starts CrashAnalyticsPush and OneSignal and calls
 * App.checkVersaoAppCompat. When the "avaliarApp" preference is set, it also runs a rating prompt
 * whose negative answers are sent as contact messages. The logged-in user is held by LoginHelper
 * and round-trips through the saved-instance bundle under "savedUsuario". Intent extras steer
 * startup: one opens the third tab, order-detail extras open DetalharPedidoActivity in OnStart,
 * and item and option JSON extras prefill the shopping-list fragment.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using AndroidX.AppCompat.App;
using RaltaTor.Api;
using RaltaTor.Fragments;
using RaltaTor.Helpers;
using RaltaTor.Models;
using AuditApp.Android;
using BottomNavigationBar;
using BottomNavigationBar.Listeners;
using Newtonsoft.Json;
using OneSignalSDK.Xamarin;
using System.Collections.Generic;
using System.Threading;
using AuditApp.Common;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", WindowSoftInputMode = Android.Views.SoftInput.AdjustNothing, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
        DataScheme = "https", DataHost = "app-links.example", DataPathPrefix = "/app", AutoVerify = true)]
    public class MainActivity : AppCompatActivity, IOnMenuTabClickListener
    {
        private ISharedPreferences preferences;
        private LoginHelper LoginHelper;

        private Usuario usuario;
        public BottomBar bottomBar;
        // The rating prompt is app-wide: the newest MainActivity's handler replaces the one before.
        private static EventHandler<UserSuggestionEventArgs> avaliacaoNegativa;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.file_downloader);

            Window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);

            CrashAnalyticsPush.Start();
            CrashAnalyticsPush.StartPushNotificationService(this);

            OneSignal.Default.Initialize(Application.Context.GetString(Resource.String.onesignal_app_id));

            App app = new App();
            app.checkVersaoAppCompat(this);

            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);

            // Sets Brazilian Portuguese culture on the UI thread. Number and currency formatting
            // done later on this thread, such as the "C2" prices in the cart, then follows that
            // culture.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("PT-BR");

            bottomBar = BottomBar.Attach(this, bundle);
            bottomBar.UseFixedMode();
            bottomBar.SetTextAppearance(Resource.Style.tcf_BottomBarItemText);
            bottomBar.SetFixedInactiveIconColor(Color.ParseColor("#aaaaaa"));
            bottomBar.SetActiveTabColor(Color.ParseColor("#3b6b54"));
            bottomBar.NoTabletGoodness();
            bottomBar.SetItems(Resource.Menu.bottombar_navigation);
            bottomBar.SetOnMenuTabClickListener(this);
            bottomBar.MapColorForTab(0, Color.Transparent);
            bottomBar.MapColorForTab(1, Color.Transparent);
            bottomBar.MapColorForTab(2, Color.Transparent);
            bottomBar.MapColorForTab(3, Color.Transparent);
            bottomBar.MapColorForTab(4, Color.Transparent);

            LoginHelper = new LoginHelper(this);
            // On recreation, the user written by OnSaveInstanceState is put back into LoginHelper
            // before OnStart reads it.
            if (null != bundle)
            {
                if (bundle.GetString("savedUsuario") is string s)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(s));
                }
            }

            if (preferences.GetBoolean("avaliarApp", false))
            {
                // A negative rating is sent as a contact message using the current user's email
                // (none when no user is logged in) and the store subdomain saved by the splash
                // screen.
                AuditApp.Android.AndroidInterceptAudit.Instance.UserResponded -= avaliacaoNegativa;
                // The removal just above is what keeps a single subscription. Without it, every
                // recreated MainActivity would add another handler, and one negative rating would
                // be sent several times.
                avaliacaoNegativa = (object sender, UserSuggestionEventArgs e) =>
                {
                    // A fresh LoginHelper is built inside the handler, so the email belongs to
                    // whoever is logged in when the answer arrives, not when the handler was
                    // registered.
                    UsuariosApp ua = new UsuariosApp(LoginHelper);
                    LoginHelper lh = new LoginHelper(this);
                    ua.EnviarContato(lh.GetUsuario()?.email, "Avaliação negativa", e.UserResponse, preferences.GetString("subdominio", ""));
                };
                AuditApp.Android.AndroidInterceptAudit.Instance.UserResponded += avaliacaoNegativa;

                // Zero uses and a zero wait make the prompt eligible at once; choosing to be
                // reminded later defers it by 24 hours.
                AuditApp.Android.AndroidInterceptAudit.Instance.UsesUntilPrompt = 0;
                AuditApp.Android.AndroidInterceptAudit.Instance.TimeUntilPrompt = new TimeSpan(0, 0, 0);
                AuditApp.Android.AndroidInterceptAudit.Instance.RemindLaterTimeToWait = new TimeSpan(24, 0, 0);
                AuditApp.Android.AndroidInterceptAudit.Instance.ShowUserIdentifierTextfield = false;

                // Ten labels for the prompt dialog, passed by position, so their order must follow
                // the parameter order of Localize.
                AuditApp.Android.AndroidInterceptAudit.Instance.Localize(
                    "Avalie nosso aplicativo",
                    "Lembrar mais tarde",
                    "Não mostrar novamente",
                    "Gostei. Avaliar na Play Store.",
                    "Pode melhorar",
                    "Conte-nos o que podemos melhorar no nosso aplicativo.",
                    "Seu Email",
                    "Sugestões",
                    "Por favor, informe uma sugestão",
                    "Confirmar");

                AuditApp.Android.AndroidInterceptAudit.Instance.Run(this);
            }

            // Position 2 is the third tab, in the order of the bottombar_navigation menu.
            if (Intent.HasExtra("openListasFragment"))
            {
                bottomBar.SelectTabAtPosition(2, false);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // OnStart runs on every return to the foreground, so the user and the order-detail
            // extra are checked each time.
            usuario = LoginHelper.GetUsuario();

            if (usuario != null)
            {
                // A logged-in user without a name or phone stops here and skips the order-detail
                // redirect. Only users with isFacebook set are sent to finish registration; the
                // others simply stay on the main screen.
                if (usuario.name == null || usuario.celular == null)
                {
                    if (usuario.isFacebook)
                    {
                        StartActivity(new Intent(this, typeof(CadastroTipoPessoaActivity)));
                    }
                    return;
                }
            }

            if (Intent.GetBooleanExtra("detalharPedido", false))
            {
                Intent intent = new Intent(this, typeof(DetalharPedidoActivity));
                intent.PutExtra("id_pedido", Intent.GetIntExtra("id_pedido", 0));
                intent.PutExtra("subdominio", Intent.GetStringExtra("subdominio"));
                StartActivity(intent);
                // Clearing the flag on this activity's own Intent stops the next OnStart, such as
                // the one after returning from the detail screen, from opening the same order
                // again.
                Intent.PutExtra("detalharPedido", false);
            }
        }

        // Back never pops the fragment back stack and never finishes the activity. It sends the
        // user to the home screen and leaves this activity in the background.
        public override void OnBackPressed()
        {
            Intent a = new Intent(Intent.ActionMain);
            a.AddCategory(Intent.CategoryHome);
            a.SetFlags(ActivityFlags.NewTask);
            StartActivity(a);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The user is saved only when OnStart loaded one. The bottom bar state is always
            // saved, so BottomBar.Attach can restore it from the bundle in OnCreate.
            if (usuario != null)
            {
                string json = JsonConvert.SerializeObject(usuario);
                outState.PutString("savedUsuario", json);
            }

            bottomBar.OnSaveInstanceState(outState);
        }

        public void OnMenuTabSelected(int menuItemId)
        {
            AndroidX.Fragment.App.Fragment frag = null;
            // Each selection builds a new fragment. An id not listed here leaves frag null, and
            // nothing changes.
            switch (menuItemId)
            {
                case Resource.Id.tab_inicio:
                    frag = new DashboardEVNODORFragment();
                    break;
                case Resource.Id.tab_secoes:
                    frag = new EVNODORSecoesFragment();
                    break;
                case Resource.Id.tab_lista_compras:

                    frag = new EVNODORListaComprasFragment();

                    // opcoesJson is read whenever itensJson is present, so the two extras are
                    // expected together.
                    if (this.Intent.HasExtra("itensJson"))
                    {
                        (frag as EVNODORListaComprasFragment).itensToAdd = JsonConvert.DeserializeObject<List<TblPedidoItens>>(this.Intent.GetStringExtra("itensJson"));
                        (frag as EVNODORListaComprasFragment).opcoesToAdd = JsonConvert.DeserializeObject<List<TblPedidoItensOpcoesEVNODOR>>(this.Intent.GetStringExtra("opcoesJson"));
                    }
                    break;
                case Resource.Id.tab_carrinho:
                    frag = new EVNODORContatoFragment();
                    break;
                case Resource.Id.tab_conta:
                    frag = new ContaFragment();
                    break;
            }

            if (frag != null)
            {
                // Each tab switch replaces the container content and is pushed onto the back
                // stack, which the OnBackPressed override never pops.
                SupportFragmentManager.BeginTransaction().
                AddToBackStack(null).
                Replace(Resource.Id.container_frame, frag).
                Commit();
            }
        }

        // Tapping the current tab again does nothing, and the fragment is not rebuilt.
        public void OnMenuTabReSelected(int menuItemId)
        {
        }
    }
}
