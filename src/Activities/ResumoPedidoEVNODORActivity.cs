/*
 * Shows a summary of a just-placed order. It restores the logged-in user, then fills in the order
 * number, address and scheduled time window from intent extras, and offers buttons to start a new
 * order or to follow this one. The user survives recreation because OnSaveInstanceState serializes
 * it to JSON and OnCreate hands it back to LoginHelper before reading it. The back button, the
 * toolbar image and the Home menu item all return to MainActivity through OnBackPressed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;

using RaltaTor.Helpers;
using RaltaTor.Models;

using Newtonsoft.Json;

using System;
using System.Globalization;
using System.Threading;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustNothing)]
    public class ResumoPedidoEVNODORActivity : AppCompatActivity
    {
        private LoginHelper LoginHelper;
        private Usuario usuario;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.resumo_pedido_evnodor);
            this.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            CrashAnalyticsPush.Start();

            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");
            LoginHelper = new LoginHelper(this);

            // On recreation, the saved user is pushed into LoginHelper first so that GetUsuario
            // below returns it.
            if (bundle != null)
            {
                string savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
                }
            }

            usuario = LoginHelper.GetUsuario();

            if (usuario == null)
            {
                // Reports Canceled to the caller when no user can be found.
                SetResult(Result.Canceled);
                Finish();
            }

            var imageAddress = FindViewById<ImageView>(Resource.Id.delivery_image);
            var textNumPedido = FindViewById<TextView>(Resource.Id.text_num_pedido);
            var textLabelAddress = FindViewById<TextView>(Resource.Id.text_label_address);
            var textAddress = FindViewById<TextView>(Resource.Id.text_address);
            var textLabelHorario = FindViewById<TextView>(Resource.Id.text_label_horario_retirada);
            var textHorario = FindViewById<TextView>(Resource.Id.text_horario_agendado);
            var btnNovoPedido = FindViewById<Button>(Resource.Id.btn_novo_pedido);
            var btnAcompanhar = FindViewById<Button>(Resource.Id.btn_acompanhar_pedido);
            var btnCancelar = FindViewById<ImageView>(Resource.Id.toolbar);

            btnCancelar.Click += (s, e) =>
            {
                OnBackPressed();
            };

            // Fills the {num_pedido} placeholder from the layout text with the order id padded to
            // six digits, e.g. 42 becomes "000042"; a missing extra gives "000000".
            textNumPedido.Text = textNumPedido.Text.Replace("{num_pedido}", Intent.GetIntExtra("id_pedido", 0).ToString().PadLeft(6, '0'));

            // A modo_entrega of 1 switches the labels and icon to pickup; any other value,
            // including a missing extra (0), keeps the layout's delivery texts.
            if (Intent.GetIntExtra("modo_entrega", 0) == 1)
            {
                textLabelAddress.Text = "Endereço de Retirada";
                textLabelHorario.Text = "Horário de Retirada";
                imageAddress.SetImageResource(Resource.Drawable.shop);
            }

            textAddress.Text = Intent.GetStringExtra("endereco");
            var horarioEntrega = JsonConvert.DeserializeObject<HorariosEntrega>(Intent.GetStringExtra("horario_entrega"));
            // Only the first five characters of each time are shown, e.g. "08:30:00" becomes
            // "08:30", so each time string must have at least five characters or Substring throws.
            textHorario.Text = horarioEntrega.ddia_semana_entrega + ", " + horarioEntrega.horario_ini_entrega.Substring(0, 5) + " às " + horarioEntrega.horario_fim_entrega.Substring(0, 5);

            btnNovoPedido.Click += (s, e) =>
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("openListasFragment", true);
                // Passes the items and options JSON this screen received on to MainActivity
                // unchanged.
                intent.PutExtra("itensJson", Intent.GetStringExtra("itensJson"));
                intent.PutExtra("opcoesJson", Intent.GetStringExtra("opcoesJson"));

                StartActivity(intent);
            };

            btnAcompanhar.Click += (s, e) =>
            {
                Intent intent = new Intent(this, typeof(AcompanharPedidoActivity));
                // The tracking screen gets the same order id, defaulting to 0 when the extra is
                // missing.
                intent.PutExtra("id_pedido", Intent.GetIntExtra("id_pedido", 0));
                intent.PutExtra("backToMain", true);
                StartActivity(intent);
            };
        }

        public override void OnBackPressed()
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            // ClearTop removes activities stacked above an existing MainActivity instead of adding
            // a new copy; this activity then finishes.
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            StartActivity(intent);
            Finish();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            // After navigating for Home, the item still goes on to the base handler.
            return base.OnOptionsItemSelected(item);
        }


        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The user is saved only when it is non-null, so a restore without the key leaves
            // LoginHelper's current user in place.
            if (usuario != null)
            {
                var savedUsuario = JsonConvert.SerializeObject(usuario);
                outState.PutString("savedUsuario", savedUsuario);
            }
            base.OnSaveInstanceState(outState);
        }
    }
}
