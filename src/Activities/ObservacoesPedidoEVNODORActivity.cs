/*
 * Checkout step that reads two radio-group answers and then moves on to payment. It restores the
 * signed-in user from saved state first. On finish it forwards the amounts, delivery mode,
 * discount data and chosen slot JSON it received, plus the two answers as booleans, to
 * EscolherFormaPagtoActivity with request code 1.
 */
using System;
using Android.App;
using Android.Content;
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
	public class ObservacoesPedidoEVNODORActivity : AppCompatActivity
	{
        LoginHelper LoginHelper;
        Usuario usuario;

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            SetContentView(Resource.Layout.ObservacoesPedidoEvnodorActivity);

            Window.AddFlags(Android.Views.WindowManagerFlags.Fullscreen);

            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);

            // After recreation, the user saved under "savedUsuario" is put back into LoginHelper
            // before GetUsuario reads it.
            if (bundle != null)
            {
                string savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
                }
            }

            usuario = LoginHelper.GetUsuario();

            RadioGroup rgSubstituirProdutos = FindViewById<RadioGroup>(Resource.Id.pedido_rgsubstituirprodutos);
            RadioGroup rgAvisoAlteracao = FindViewById<RadioGroup>(Resource.Id.pedido_rgaviso);
            Button btnFinalizarPedido = FindViewById<Button>(Resource.Id.btnFinalizarPedido);
            ImageView btnVoltar = FindViewById<ImageView>(Resource.Id.btnVoltar);

            btnVoltar.Click += delegate { OnBackPressed(); };

            // A voucher takes precedence over a promotional code, so only one set of discount
            // extras is forwarded; a missing maximum discount becomes 9999.
            btnFinalizarPedido.Click += (s, e) => {
                btnFinalizarPedido.StartAnimation(new AlphaAnimation(1F, 0.8F));

                Intent intent = new Intent(this, typeof(EscolherFormaPagtoActivity));
                intent.PutExtra("vr_subtotal_itens", Intent.GetDoubleExtra("vr_subtotal_itens", 0));
                intent.PutExtra("vr_frete", Intent.GetDoubleExtra("vr_frete", 0));
                intent.PutExtra("modo_entrega", Intent.GetIntExtra("modo_entrega", 0));
                intent.PutExtra("endereco_estabelecimento", Intent.GetStringExtra("endereco_estabelecimento"));
                intent.PutExtra("vr_desconto", Intent.GetDoubleExtra("vr_desconto", 0));
                if (Intent.HasExtra("id_voucher")) {
                    intent.PutExtra("id_voucher", Intent.GetIntExtra("id_voucher", 0));
                    intent.PutExtra("vr_voucher", Intent.GetDoubleExtra("vr_voucher", 0));
                } else if (Intent.HasExtra("codigo_promocional")) {
                    intent.PutExtra("codigo_promocional", Intent.GetStringExtra("codigo_promocional"));
                    intent.PutExtra("codigo_tipo_desconto", Intent.GetIntExtra("codigo_tipo_desconto", 0));
                    intent.PutExtra("codigo_valor_desconto", Intent.GetDoubleExtra("codigo_valor_desconto", 0));
                    intent.PutExtra("codigo_vr_max_desconto", Intent.GetDoubleExtra("codigo_vr_max_desconto", 9999));
                }
                // The slot JSON is passed through unchanged; it is null if this screen was opened
                // without it.
                intent.PutExtra("horarioEscolhidoJson", Intent.GetStringExtra("horarioEscolhidoJson"));
                // Each answer is true only when its specific button (sim or tambem) is checked.
                // With nothing checked, CheckedRadioButtonId is -1 and the answer is false.
                intent.PutExtra("substituir_produtos", rgSubstituirProdutos.CheckedRadioButtonId == Resource.Id.sim);
                intent.PutExtra("avisar_alteracoes", rgAvisoAlteracao.CheckedRadioButtonId == Resource.Id.tambem);
                StartActivityForResult(intent, 1);

            };
        }
        /// <summary>
        /// Home goes through OnBackPressed before the base call runs.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Saves the user as JSON for OnCreate to restore; nothing is written when there is no
        /// user.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (usuario != null) { 
                String usuarioStr = JsonConvert.SerializeObject(usuario);
                outState.PutString("savedUsuario", usuarioStr);
            }

            base.OnSaveInstanceState(outState);
        }
	}
}
