/*
 * Shows the delivery or pickup time slots for the current store and lets the user pick one before
 * checkout continues. OnCreate restores the signed-in user, wires the buttons and starts
 * asyncGetHorariosEntrega, which fetches the slots on a pool thread and posts the outcome back to
 * the UI thread to fill the list or show a retry dialog. SelecionarHorario records a chosen slot
 * in horarioEscolhido, and BtnFinalizarPedidoClick then sends it as JSON either forward to the
 * observations screen or back to a caller that is changing the slot. Login detours use request
 * code 1, and OnActivityResult either reloads the slots or cancels this screen.
 */
using System;
using System.Threading.Tasks;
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
using System.Collections.Generic;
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
    public class EscolherHorarioActivity : AppCompatActivity
    {
        ISharedPreferences preferences;
        LoginHelper LoginHelper;
        Usuario usuario;

        ListView listaHorarios;
        ProgressBar loader;
        Button btnFinalizarPedido;
        ListaHorariosEntregaAdapter listaHorariosEntregaAdapter;

        /// <summary>
        /// Set only by SelecionarHorario; it stays null until a slot is chosen and is serialized as
        /// it is when the finish button is clicked.
        /// </summary>
        public HorariosEntrega horarioEscolhido;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.EscolherHorarioActivity);

            Window.AddFlags(Android.Views.WindowManagerFlags.Fullscreen);

            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);
            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);

            // After the system recreates the activity, the user saved by OnSaveInstanceState is
            // pushed back into LoginHelper first, so the GetUsuario call that follows sees it.
            if (bundle != null)
            {
                string savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
                }
            }

            usuario = LoginHelper.GetUsuario();

            TextView titulo = FindViewById<TextView>(Resource.Id.textView2);

            loader = FindViewById<ProgressBar>(Resource.Id.spinnerHorarios);
            listaHorarios = FindViewById<ListView>(Resource.Id.listaHorarios);
            btnFinalizarPedido = FindViewById<Button>(Resource.Id.btnFinalizarPedido);
            ImageView btnVoltar = FindViewById<ImageView>(Resource.Id.btnVoltar);

            btnVoltar.Click += delegate
            {
                OnBackPressed();
            };

            // Mode 1 relabels the title by turning "Entrega" into "Retirada". An absent extra
            // reads as 0 and leaves the title unchanged.
            if (Intent.GetIntExtra("modo_entrega", 0) == 1)
            {
                titulo.Text = titulo.Text.Replace("Entrega", "Retirada");
            }

            btnFinalizarPedido.Click += BtnFinalizarPedidoClick;

            asyncGetHorariosEntrega();
        }

        /// <summary>
        /// This is async void, so callers cannot await it. It is entered again from both retry
        /// dialogs and from OnActivityResult after a login.
        /// </summary>
        private async void asyncGetHorariosEntrega()
        {
            // The API task is waited on with .Result inside Task.Run, so the blocking wait happens
            // on a pool thread and not on the UI thread.
            await Task.Run(() =>
            {
                var Estabelecimentos = new Api.Estabelecimentos(LoginHelper);

                try
                {
                    // The store is chosen by the "subdominio" preference, which is empty if unset.
                    // The volume count and item subtotal default to 99 when the caller did not
                    // pass them. usuario and its endereco must be non-null here; otherwise the
                    // exception lands in the catch below.
                    string resultJson = Estabelecimentos.GetHorariosEntregaBySubdominio(preferences.GetString("subdominio", ""), Intent.GetIntExtra("modo_entrega", 0), usuario.endereco.id_bairro, Intent.GetIntExtra("qtde_volumes", 99), Intent.GetDoubleExtra("vr_subtotal_itens", 99)).Result;
                    // Only the "retorno" and "horarios" keys are read from the reply. The
                    // anonymous object serves only as a type template.
                    var response = JsonConvert.DeserializeAnonymousType(resultJson, new
                    {
                        retorno = "",
                        horarios = new List<HorariosEntrega>()
                    });

                    // Views and dialogs may only be touched on the main thread, so the outcome is
                    // posted to the application's synchronization context. The IsFinishing check
                    // skips that work when the activity is already closing.
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        if (!IsFinishing)
                        {
                            // A rejected session clears the stored user and opens the login screen
                            // with request code 1. OnActivityResult then either reloads the slots
                            // or closes this screen.
                            if (response?.retorno == "unauthorized")
                            {
                                LoginHelper.ClearUsuario(Application);
                                StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                                
                                return;
                            }
                            else if (response?.retorno != "ok")
                            {
                                // Any other reply, including a null response, shows a retry dialog
                                // that reruns the whole fetch.
                                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                alert.SetTitle("Falha na Conexão");
                                alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                                alert.SetPositiveButton("Tentar novamente", (sender, e) => {
                                    asyncGetHorariosEntrega();
                                });
                                alert.Show();
                                return;
                            }

                            usuario = LoginHelper.GetUsuario();

                            loader.Visibility = ViewStates.Gone;

                            // A new adapter is built on each successful load and replaces any
                            // earlier list.
                            listaHorariosEntregaAdapter = new ListaHorariosEntregaAdapter(this, response.horarios);
                            listaHorarios.DividerHeight = 0;
                            listaHorarios.Adapter = listaHorariosEntregaAdapter;
                        }
                    }, null);
                }
                catch (Exception ex)
                {
                    // This catch covers only the request and the parsing; the callback posted
                    // above runs later, outside it. Its retry dialog cannot be dismissed without
                    // retrying.
                    RaltaTor.Helpers.ExceptionTracking.logException("Activities.EscolherHorarioActivity: asyncGetHorariosEntrega", ex);

                    Android.App.Application.SynchronizationContext.Post(_ => {
                        if (!IsFinishing)
                        {
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Falha na Conexão");
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados (Cod 01). Por favor, verifique sua conexão com a Internet.");
                            alert.SetPositiveButton("Tentar novamente", (sender, e) => {
                                asyncGetHorariosEntrega();
                            });
                            alert.Show();
                        }
                    }, null);
                }
            });
        }

        /// <summary>
        /// Records the chosen slot and redraws the list through the adapter so the rows can reflect
        /// the choice. It then enables the finish button with white text. It relies on the adapter,
        /// which exists only after a successful load.
        /// </summary>
        public void SelecionarHorario(HorariosEntrega horario)
        {
            horarioEscolhido = horario;

            listaHorariosEntregaAdapter.NotifyDataSetChanged();
            btnFinalizarPedido.Enabled = true;
            btnFinalizarPedido.SetTextColor(Color.ParseColor("#FFFFFF"));
        }

        /// <summary>
        /// With no signed-in user it opens login with request code 1 instead of going on. Otherwise
        /// the checkout extras received are copied to the next intent. A voucher takes precedence
        /// over a promotional code, so only one of them is forwarded, and a missing maximum
        /// discount becomes 9999.
        /// </summary>
        void BtnFinalizarPedidoClick(object sender, EventArgs e)
        {
            btnFinalizarPedido.StartAnimation(new AlphaAnimation(1F, 0.8F));
            if (LoginHelper.GetUsuario() == null)
            {
                Intent it = new Intent(this, typeof(LoginActivity));
                StartActivityForResult(it, 1);
            }
            else
            {
                Intent intent = new Intent(this, typeof(ObservacoesPedidoEVNODORActivity));
                intent.PutExtra("vr_subtotal_itens", Intent.GetDoubleExtra("vr_subtotal_itens", 0));
                intent.PutExtra("vr_frete", Intent.GetDoubleExtra("vr_frete", 0));
                intent.PutExtra("modo_entrega", Intent.GetIntExtra("modo_entrega", 0));
                intent.PutExtra("endereco_estabelecimento", Intent.GetStringExtra("endereco_estabelecimento"));
                intent.PutExtra("vr_desconto", Intent.GetDoubleExtra("vr_desconto", 0));
                if (Intent.HasExtra("id_voucher"))
                {
                    intent.PutExtra("id_voucher", Intent.GetIntExtra("id_voucher", 0));
                    intent.PutExtra("vr_voucher", Intent.GetDoubleExtra("vr_voucher", 0));
                }
                else if (Intent.HasExtra("codigo_promocional"))
                {
                    intent.PutExtra("codigo_promocional", Intent.GetStringExtra("codigo_promocional"));
                    intent.PutExtra("codigo_tipo_desconto", Intent.GetIntExtra("codigo_tipo_desconto", 0));
                    intent.PutExtra("codigo_valor_desconto", Intent.GetDoubleExtra("codigo_valor_desconto", 0));
                    intent.PutExtra("codigo_vr_max_desconto", Intent.GetDoubleExtra("codigo_vr_max_desconto", 9999));
                }

                // When opened with "trocando_horario", the screen only returns the new slot to its
                // caller as JSON with Result.Ok. Otherwise it moves on to the observations screen
                // with request code 2.
                if (!this.Intent.HasExtra("trocando_horario"))
                {
                    intent.PutExtra("horarioEscolhidoJson", JsonConvert.SerializeObject(horarioEscolhido));
                    StartActivityForResult(intent, 2);
                } else
                {
                    Intent i = new Intent();
                    i.PutExtra("horarioEscolhidoJson", JsonConvert.SerializeObject(horarioEscolhido));
                    SetResult(Result.Ok, i);
                    Finish();
                }

            }

        }

        private void onDialogClick(Object sender, DialogClickEventArgs e)
        {
            asyncGetHorariosEntrega();
        }

        /// <summary>
        /// Only request code 1 (login) is acted on. Success refreshes the user and reloads the
        /// slots, while any other result cancels and closes this screen too. Other codes, such as
        /// 2, leave the screen as it is.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == 1 && resultCode == Result.Ok)
            {
                usuario = LoginHelper.GetUsuario();
                asyncGetHorariosEntrega();
            }
            else
            {
                if (requestCode == 1)
                {
                    SetResult(Result.Canceled);
                    Finish();
                }
            }
        }

        /// <summary>
        /// Home goes through OnBackPressed, which finishes the activity; the base call still runs
        /// afterwards.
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
        /// Always reports Canceled, so a caller waiting for a changed slot knows that none was
        /// chosen.
        /// </summary>
        public override void OnBackPressed()
        {
            SetResult(Result.Canceled);
            Finish();
        }

        /// <summary>
        /// Saves the user as JSON under "savedUsuario", the key OnCreate reads back. Nothing is
        /// saved when there is no user.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (usuario != null)
            {
                String usuarioStr = JsonConvert.SerializeObject(usuario);
                outState.PutString("savedUsuario", usuarioStr);
            }

            base.OnSaveInstanceState(outState);
        }

    }
}
