/*
 * Shows the signed-in user's saved payment cards in a list, and lets the user add a card by
 * scanning it or remove one from a bottom sheet. Every server call runs inside Task.Run and posts
 * its UI work back through Application.SynchronizationContext. These calls share the fields
 * usuario, usuarioCartoes, adapter, cpf_cnpj and the one progressDialog. Adding a card follows a
 * fixed chain: the scan result arrives in OnActivityResult, tokenizarCartao gets a Cielo card
 * token into cielo_creditcard_id, and asyncArmazenarCartao sends that token to the server and
 * appends the card locally. An "unauthorized" reply clears the user and opens login under request
 * code 2, whose result either reloads the list or closes the activity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using Card.IO;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Fragments;
using RaltaTor.Helpers;
using RaltaTor.Listeners;
using RaltaTor.Models;
using Newtonsoft.Json;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", ScreenOrientation = ScreenOrientation.Portrait, Icon = "@mipmap/ic_launcher")]
    public class MeusCartoesActivity : AppCompatActivity
    {
        /// <summary>
        /// Passed to each UsuariosApp client and used to read, set or clear the current user;
        /// created in OnCreate before any server call.
        /// </summary>
        private LoginHelper LoginHelper;
        /// <summary>
        /// Reloaded from LoginHelper after every successful server reply and after login, and
        /// serialized in OnSaveInstanceState so it survives recreation.
        /// </summary>
        private Usuario usuario;
        /// <summary>
        /// One dialog is shared by loading, removing and adding; OnActivityResult replaces it with
        /// a new instance before adding, so later dismissals act on whichever instance is current.
        /// </summary>
        private ProgressDialog progressDialog;
        private ListView listaCartoes;
        private ImageView btnNovoCartao;
        /// <summary>
        /// Backing list for the adapter; rows are looked up by position in this field at click
        /// time, so it must stay in the same order as the adapter's items.
        /// </summary>
        private List<Cartoes> usuarioCartoes = new List<Cartoes>();
        private ListaCartoesAdapter adapter;
        /// <summary>
        /// Comes from the card list reply or from the CPF modal with its mask stripped, and is sent
        /// along when a new card is stored.
        /// </summary>
        private string cpf_cnpj;
        /// <summary>
        /// Set only by tokenizarCartao from the Cielo reply; asyncArmazenarCartao does nothing
        /// while it is still null.
        /// </summary>
        private string cielo_creditcard_id;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ImageView btnCancelar;

            SetContentView(Resource.Layout.activity_meuscartoes);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            CrashAnalyticsPush.Start();

            // Both the formatting culture and the UI culture of the main thread are set to
            // Brazilian Portuguese.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);
            // On recreation the user saved by OnSaveInstanceState under "savedUsuario" is pushed
            // back into LoginHelper before it is read on the next step.
            if (bundle != null)
            {
                var savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
                }
            }
            usuario = LoginHelper.GetUsuario();

            progressDialog = new ProgressDialog(this);
            progressDialog.SetTitle("Carregando");
            progressDialog.Indeterminate = true;
            progressDialog.SetProgressNumberFormat(null);
            progressDialog.SetProgressNumberFormat(null);
            progressDialog.SetCancelable(false);
            progressDialog.SetMessage("Carregando cartões ...");
            // The loading dialog is shown before the first fetch and is dismissed by
            // asyncGetCartoes on success or on an exception.
            progressDialog.Show();

            listaCartoes = FindViewById<ListView>(Resource.Id.listaCartoes);
            btnNovoCartao = FindViewById<ImageView>(Resource.Id.btnNovoCartao);

            // Toolbar
            btnCancelar = FindViewById<ImageView>(Resource.Id.btnCancelar);
            btnCancelar.Click += delegate
            {
                OnBackPressed();
            };
            btnNovoCartao.Click += delegate
            {
                // Dims the button to 80% opacity as click feedback before the scanner opens.
                btnNovoCartao.StartAnimation(new AlphaAnimation(1f, .8f));
                // Inicia a atividade de scanear o cartão
                var scanIntent = new Intent(this, typeof(CardIOActivity));
                // The scanner must return expiry, CVV and cardholder name, which the tokenize and
                // store steps read; postal code is not requested.
                scanIntent.PutExtra(CardIOActivity.ExtraRequireExpiry, true);
                scanIntent.PutExtra(CardIOActivity.ExtraRequireCvv, true);
                scanIntent.PutExtra(CardIOActivity.ExtraRequirePostalCode, false);
                scanIntent.PutExtra(CardIOActivity.ExtraUseCardioLogo, false);
                scanIntent.PutExtra(CardIOActivity.ExtraRequireCardholderName, true);
                // Request code 1 sends the scan result to the first branch of OnActivityResult.
                StartActivityForResult(scanIntent, 1);
            };

            // Not awaited, so OnCreate returns while the fetch runs on a pool thread.
            asyncGetCartoes();
        }

        /* ============================= TASKS ============================= */
        public async Task asyncGetCartoes()
        {
            // The blocking .Result calls run on a thread-pool thread; every view change is posted
            // back to the UI thread through Application.SynchronizationContext.
            await Task.Run(() =>
            {
                var client = new UsuariosApp(LoginHelper);
                var strResponse = client.GetCartoes(usuario).Result;
                try
                {
                    // Template for DeserializeAnonymousType: the reply is read as a status string,
                    // a card list and the user's CPF/CNPJ.
                    var anon = new { retorno = "", cartoes = new List<Cartoes>(), cpf_cnpj = "" };
                    var response = JsonConvert.DeserializeAnonymousType(strResponse, anon);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        // Request code 2 routes the login result to OnActivityResult, which
                        // reloads the list on success or closes this screen otherwise.
                        if (response.retorno == "unauthorized")
                        {
                            LoginHelper.ClearUsuario(Application);
                            Intent intent = new Intent(this, typeof(LoginActivity));
                            StartActivityForResult(intent, 2);
                        }
                        else if (response.retorno != "ok")
                        {
                            // On a non-ok status the progress dialog is left showing, and the only
                            // button retries the whole fetch.
                            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            dialog.SetTitle("Falha na Conexão");
                            dialog.SetCancelable(false);
                            dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            dialog.SetPositiveButton("Tentar novamente", delegate
                            {
                                asyncGetCartoes();
                            });
                            dialog.Show();
                        }
                        else
                        {
                            usuario = LoginHelper.GetUsuario();
                            cpf_cnpj = response.cpf_cnpj;
                            AndroidUtils.dismissProgressDialog(progressDialog);
                            usuarioCartoes = response.cartoes;
                            // A fresh adapter is built on the first load, and also whenever the
                            // server has no CPF on record; in that case the user is asked for it
                            // right after the list is bound. Later loads with a known CPF only
                            // refresh the existing adapter.
                            if (adapter == null || cpf_cnpj == null)
                            {
                                adapter = new ListaCartoesAdapter(this, usuarioCartoes);
                                adapter.OnRowClick += (e, pos) =>
                                {
                                    // Reads the field at click time, so positions map into the
                                    // latest list even after later loads replace it.
                                    Cartoes c = usuarioCartoes[pos];
                                    AbrirOpcoes(c);
                                };
                                listaCartoes.Adapter = adapter;
                                if (cpf_cnpj == null)
                                {
                                    InformarCPF();
                                }
                            }
                            else
                            {
                                adapter.UpdateItems(usuarioCartoes);
                                adapter.NotifyDataSetChanged();
                            }
                        }
                    }, null);

                }
                catch (Exception e)
                {
                    // Any failure while parsing or posting is logged, then shown as a dialog that
                    // retries the fetch.
                    ExceptionTracking.logException("Activities.MeusCartoesActivity: asyncGetCartoes", e);

                    Application.SynchronizationContext.Post(_ =>
                    {
                        AndroidUtils.dismissProgressDialog(progressDialog);
                        var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                        dialog.SetTitle("Falha na Conexão");
                        dialog.SetCancelable(false);
                        dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        dialog.SetPositiveButton("Tentar novamente", delegate
                        {
                            asyncGetCartoes();
                        });
                        dialog.Show();
                    }, null);
                }
            });
        }
        public void AbrirOpcoes(Cartoes cartao)
        {
            // The remove handler is attached after Show; only the remove button is wired here.
            var bottomSheetFragment = new OpcoesCartaoFragment();
            bottomSheetFragment.Show(SupportFragmentManager, "opcoesCartao");
            bottomSheetFragment.OnBtnRemoverClicked += () =>
            {
                bottomSheetFragment.Dismiss();
                progressDialog.SetMessage("Removendo cartão ...");
                progressDialog.Show();
                // The progress dialog shown above stays up until asyncRemoverCartao finishes or
                // the user cancels one of its error dialogs.
                asyncRemoverCartao(cartao.id_cartao);
            };

        }
        public async Task tokenizarCartao(CreditCard card)
        {
            await Task.Run(() =>
            {
                var cieloClient = new Cielo();
                // The expiry month is zero-padded to two digits and the year is sent as given,
                // e.g. month 3, year 2027 become "03" and "2027"; the card type name is sent as
                // the brand.
                var tokenRequest = cieloClient.CriarTokenPagamento(card.CardNumber, card.CardholderName,
                    card.ExpiryMonth.ToString().PadLeft(2, '0'), card.ExpiryYear.ToString(), card.CardType.Name).Result;
                try
                {
                    var tokenAnon = new { CardToken = "" };
                    var tokenResponse = JsonConvert.DeserializeAnonymousType(tokenRequest, tokenAnon);
                    // A reply without a CardToken field leaves the property null, and that case is
                    // sent to the catch below as an error.
                    if (tokenResponse.CardToken == null)
                    {
                        throw new Exception("Retorno inválido Cielo: " + tokenRequest);
                    }
                    else
                    {
                        cielo_creditcard_id = tokenResponse.CardToken;
                        // Stores the token in the field first, because asyncArmazenarCartao reads
                        // it from there; that call is not awaited, so this task ends without
                        // waiting for the store.
                        asyncArmazenarCartao(card);
                    }
                }
                catch (Exception e)
                {
                    ExceptionTracking.logException("Activities.MeusCartoesActivity: tokenizarCartao", e);

                    Application.SynchronizationContext.Post(_ =>
                    {
                        AndroidUtils.dismissProgressDialog(progressDialog);
                        var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                        dialog.SetTitle("Falha no Cadastro");
                        dialog.SetCancelable(false);
                        dialog.SetMessage("Não foi possível cadastrar o cartão. Por favor, entre em contato para verificarmos.");
                        // The only button just closes the dialog and writes to the console; the
                        // progress dialog was already dismissed above.
                        dialog.SetPositiveButton("Cancelar", delegate
                        {
                            System.Console.Write("Button clicked");
                        });
                        dialog.Show();
                    }, null);
                }
            });
        }
        public async Task asyncArmazenarCartao(CreditCard card)
        {
            await Task.Run(() =>
            {
                // Runs only after tokenizarCartao has stored a token; otherwise the task finishes
                // without doing anything.
                if (cielo_creditcard_id != null)
                {
                    var client = new UsuariosApp(LoginHelper);
                    // Sends the token along with the CVV, last four digits, brand and the CPF/CNPJ
                    // collected earlier; the full card number is not included.
                    var strResponse = client.ArmazenarCartao(usuario, cielo_creditcard_id, card.Cvv, card.LastFourDigitsOfCardNumber, card.CardType.Name, cpf_cnpj).Result;
                    try
                    {
                        // On success the "response" field carries the server's numeric id for the
                        // stored card.
                        var anon = new { retorno = "", response = 0 };
                        var response = JsonConvert.DeserializeAnonymousType(strResponse, anon);
                        Application.SynchronizationContext.Post(_ =>
                        {
                            if (response.retorno == "unauthorized")
                            {
                                LoginHelper.ClearUsuario(Application);
                                Intent intent = new Intent(this, typeof(LoginActivity));
                                StartActivityForResult(intent, 2);
                            }
                            else if (response.retorno != "ok")
                            {
                                var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                dialog.SetTitle("Falha na Conexão");
                                dialog.SetCancelable(false);
                                dialog.SetMessage("Não foi possível cadastrar o cartão. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                                dialog.SetPositiveButton("Tentar novamente", delegate
                                {
                                    // Retrying reuses the stored token and the same scanned card;
                                    // it does not tokenize again.
                                    asyncArmazenarCartao(card);
                                });
                                dialog.SetNegativeButton("Cancelar", delegate
                                {
                                    AndroidUtils.dismissProgressDialog(progressDialog);
                                });
                                dialog.Show();
                            }
                            else
                            {
                                usuario = LoginHelper.GetUsuario();
                                AndroidUtils.dismissProgressDialog(progressDialog);
                                // The card is built locally from the server id and the scan data
                                // and appended, so the list refreshes without another fetch. This
                                // relies on the adapter already created by asyncGetCartoes.
                                var cartao = new Cartoes
                                {
                                    id_cartao = response.response,
                                    cielo_creditcard_id = this.cielo_creditcard_id,
                                    cielo_cvv = card.Cvv,
                                    dbandeira = card.CardType.Name,
                                    last4 = card.LastFourDigitsOfCardNumber
                                };
                                usuarioCartoes.Add(cartao);
                                adapter.UpdateItems(usuarioCartoes);
                                adapter.NotifyDataSetChanged();
                            }
                        }, null);
                    }
                    catch (Exception e)
                    {
                        ExceptionTracking.logException("Activities.MeusCartoesActivity: asynCadastrarCartao", e);
                        Application.SynchronizationContext.Post(_ =>
                        {
                            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            dialog.SetTitle("Falha na Conexão");
                            dialog.SetCancelable(false);
                            dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                            // The retry resends the same card with the token already in
                            // cielo_creditcard_id.
                            dialog.SetPositiveButton("Tentar novamente", delegate
                                {
                                    asyncArmazenarCartao(card);
                                });
                            dialog.Show();
                        }, null);
                    }
                }
            });
        }
        public async Task asyncRemoverCartao(int id_cartao)
        {
            await Task.Run(() =>
            {
                var client = new UsuariosApp(LoginHelper);
                // The card is picked by its server id, not by its list position.
                var strResponse = client.RemoverCartao(usuario, id_cartao).Result;
                try
                {
                    // Only the status is used from this reply; the card list in the template is
                    // not read.
                    var anon = new { retorno = "", cartoes = new List<Cartoes>() };
                    var response = JsonConvert.DeserializeAnonymousType(strResponse, anon);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (response.retorno == "unauthorized")
                        {
                            LoginHelper.ClearUsuario(Application);
                            Intent intent = new Intent(this, typeof(LoginActivity));
                            StartActivityForResult(intent, 2);
                        }
                        else if (response.retorno != "ok")
                        {
                            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            dialog.SetTitle("Falha na Conexão");
                            dialog.SetCancelable(false);
                            dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            dialog.SetPositiveButton("Tentar novamente", delegate
                            {
                                asyncRemoverCartao(id_cartao);
                            });
                            dialog.SetNegativeButton("Cancelar", delegate
                            {
                                AndroidUtils.dismissProgressDialog(progressDialog);
                            });
                            dialog.Show();
                        }
                        else
                        {
                            AndroidUtils.dismissProgressDialog(progressDialog);
                            usuario = LoginHelper.GetUsuario();
                            // Takes the first local card whose id matches and drops it, so the
                            // list matches the server without a reload.
                            usuarioCartoes.Remove(usuarioCartoes.Where(x => x.id_cartao == id_cartao).FirstOrDefault());
                            adapter.UpdateItems(usuarioCartoes);
                            adapter.NotifyDataSetChanged();
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    ExceptionTracking.logException("Activities.MeusCartoesActivity: asyncRemoverCartao", e);
                    // Unlike the parse failure in asyncGetCartoes, this dialog offers Cancel,
                    // which closes the still-visible progress dialog.
                    Application.SynchronizationContext.Post(_ =>
                    {
                        var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                        dialog.SetTitle("Falha na Conexão");
                        dialog.SetCancelable(false);
                        dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        dialog.SetPositiveButton("Tentar novamente", delegate
                        {
                            asyncRemoverCartao(id_cartao);
                        });
                        dialog.SetNegativeButton("Cancelar", delegate
                        {
                            AndroidUtils.dismissProgressDialog(progressDialog);
                        });
                        dialog.Show();
                    }, null);
                }
            });
        }
        public void InformarCPF()
        {
            Button btnConfirmCPF, btnCancelCPF;
            EditText edtCPF;

            // A non-cancelable modal; it closes only through confirm with a valid CPF or through
            // cancel, which also closes the activity.
            var softKeyboard = new SoftInputKeyboard(this);
            Dialog dialog = new Dialog(this);
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            dialog.SetContentView(Resource.Layout.modal_cpf);
            dialog.SetCancelable(false);

            edtCPF = dialog.FindViewById<EditText>(Resource.Id.edtCPF);
            btnConfirmCPF = dialog.FindViewById<Button>(Resource.Id.btnConfirmCPF);
            btnCancelCPF = dialog.FindViewById<Button>(Resource.Id.btnCancelCPF);

            // Formats typing into the CPF mask, so the text holds dots and a dash by the time it
            // is checked.
            edtCPF.AddTextChangedListener(new RaltaTor.Listeners.Mask(edtCPF, "###.###.###-##"));

            btnCancelCPF.Click += delegate
            {
                InputMethodManager imm = (InputMethodManager)GetSystemService(InputMethodService);
                imm.HideSoftInputFromWindow(edtCPF.WindowToken, 0);
                dialog.Dismiss();
                // Cancelling leaves the card screen altogether, since a card cannot be stored
                // without a CPF.
                Finish();
            };
            btnConfirmCPF.Click += delegate
            {
                // On an invalid CPF the modal stays open and focus goes back to the field once the
                // warning is acknowledged.
                if (!RegexValidations.IsValidCPF(edtCPF.Text))
                {
                    var dialogValid = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                    dialogValid.SetTitle("Atenção");
                    dialogValid.SetMessage("Informe um CPF válido.");
                    dialogValid.SetPositiveButton("OK", delegate (object sender, DialogClickEventArgs e)
                    {
                        edtCPF.RequestFocus();
                    });
                    dialogValid.Show();
                }
                else
                {
                    // Strips the mask punctuation, e.g. "123.456.789-09" becomes "12345678909",
                    // before it is kept in cpf_cnpj.
                    cpf_cnpj = edtCPF.Text.Replace(".", string.Empty).Replace("-", string.Empty);
                    InputMethodManager imm = (InputMethodManager)GetSystemService(InputMethodService);
                    imm.HideSoftInputFromWindow(edtCPF.WindowToken, 0);
                    dialog.Dismiss();
                }
            };


            dialog.Show();
            edtCPF.RequestFocus();
            softKeyboard.Toggle(edtCPF, false);
        }
        /* ============================= TASKS ============================= */


        // Botão voltar no toolbar
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar home button behaves like the system back button; the base call still
            // runs afterwards.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            return base.OnOptionsItemSelected(item);
        }

        /* ======================= ACTIVITY LIFECYCLE ======================= */
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Request code 1 with data means the scanner returned a card; with null data the scan
            // produced no result and the next branch handles it.
            if (requestCode == 1 && data != null)
            {
                // Resultado CARD.IO
                AndroidUtils.dismissProgressDialog(progressDialog);
                var scanResult = data.GetParcelableExtra(CardIOActivity.ExtraScanResult).JavaCast<CreditCard>();
                var cardholderName = scanResult.CardholderName;
                // A name with no space is rejected, e.g. a single word fails while two words pass;
                // retry reopens the scanner by clicking the add button.
                if (!cardholderName.Contains(' '))
                {
                    var dialogNameInvalid = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                    dialogNameInvalid.SetTitle("Nome do Titular Inválido");
                    dialogNameInvalid.SetMessage("Por favor, informe o nome do titular como está impresso no cartão.");
                    dialogNameInvalid.SetPositiveButton("Tentar novamente", delegate
                    {
                        btnNovoCartao.PerformClick();
                    });
                    dialogNameInvalid.Show();
                    return;
                }
                // A new dialog replaces the field, so the tokenize and store steps dismiss this
                // instance.
                progressDialog = new ProgressDialog(this);
                progressDialog.SetTitle("Carregando");
                progressDialog.Indeterminate = true;
                progressDialog.SetProgressNumberFormat(null);
                progressDialog.SetProgressNumberFormat(null);
                progressDialog.SetCancelable(false);
                progressDialog.SetMessage("Verificando dados ...");
                progressDialog.Show();

                // The brand is lower-cased before matching, so "Visa" becomes "visa" and passes;
                // only amex, mastercard, visa and dinersclub are accepted.
                var bandeira = scanResult.CardType.Name.ToLowerInvariant();
                if (!bandeira.Equals("amex") && !bandeira.Equals("mastercard") && !bandeira.Equals("visa") && !bandeira.Equals("dinersclub"))
                {
                    AndroidUtils.dismissProgressDialog(progressDialog);
                    var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                    dialog.SetTitle("Bandeira inválida");
                    dialog.SetMessage("Desculpe, a bandeira do seu cartão não é aceita para o pagamento online.");
                    dialog.SetPositiveButton("OK", delegate
                    {
                        System.Console.Write("Button clicked");
                    });
                    dialog.Show();
                }
                else
                {
                    // Not awaited; the progress dialog stays up until tokenizing or storing
                    // finishes or fails.
                    tokenizarCartao(scanResult);
                }
            }
            else if (requestCode == 1)
            {
                AndroidUtils.dismissProgressDialog(progressDialog);
                // After a scan with no result, the screen closes if no user is signed in;
                // otherwise it stays on the list.
                if (LoginHelper.GetUsuario() == null)
                {
                    this.Finish();
                }
            }
            else if (requestCode == 2)
            {
                // Login finished with Ok: the fresh user is read and the card list is fetched
                // again. Any other result closes the screen.
                if(resultCode == Result.Ok)
                {
                    usuario = LoginHelper.GetUsuario();
                    asyncGetCartoes();
                }
                else
                {
                    this.Finish();
                }
            }
        }
        /* ==================== END ACTIVITY LIFECYCLE ==================== */

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The user is written only when present; OnCreate restores it from this key when the
            // activity is recreated.
            if (usuario != null)
            {
                var jsonUsuario = JsonConvert.SerializeObject(usuario);
                outState.PutString("savedUsuario", jsonUsuario);
            }
            base.OnSaveInstanceState(outState);
        }
    }
}
