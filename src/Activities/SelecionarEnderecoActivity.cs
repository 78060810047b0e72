/*
 * Lists the user's delivery addresses and lets them add, edit or remove one, or make one the main
 * address. When opened with the selectOnly extra, choosing an address returns its delivery fee to
 * the caller. Every server call runs on a worker thread and posts its outcome to the UI thread;
 * success reloads the list through asyncGetEnderecos, which also dismisses the shared progress
 * dialog. Child screens report back through OnActivityResult by request code: 1 for adding, 2 for
 * editing, and 3 or 4 for logging in again after an unauthorized reply while loading or removing.
 * The user is kept across recreation by saving it as JSON in the instance state and writing it
 * back into LoginHelper on create.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Fragments;
using RaltaTor.Helpers;
using RaltaTor.Models;
using static RaltaTor.Api.UsuariosApp;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SelecionarEnderecoActivity : AppCompatActivity
    {
        ISharedPreferences preferences;
        LoginHelper LoginHelper;
        Usuario usuario;
        ProgressBar loader;
        ListView listaEnderecos;
        /// <summary>
        /// Address to preselect on the next reload after the main address was edited; it is cleared
        /// as soon as it has been passed to that reload.
        /// </summary>
        Endereco selecionarEndereco;
        /// <summary>
        /// Single progress dialog reused for loading, updating and removing; callers show it, and a
        /// successful list load dismisses it.
        /// </summary>
        ProgressDialog progressDialog;
        /// <summary>
        /// Read from the launching Intent when a list load succeeds; it decides whether choosing an
        /// address ends this screen with a result.
        /// </summary>
        bool selectOnly;
        /// <summary>
        /// Set when an edit starts on the selected address, so that the edit's returned address
        /// gets preselected; reset once that result arrives or the edit is cancelled.
        /// </summary>
        bool editandoPrincipal = false;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Selecionar_endereco);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            CrashAnalyticsPush.Start();

            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);
            preferences = PreferenceManager.GetDefaultSharedPreferences(this.Application);

            // On recreation the saved user is written back into LoginHelper before it is read
            // below, so the restored instance continues with the same user.
            if (bundle != null)
            {
                string strUsuario = bundle.GetString("savedUsuario");

                if (strUsuario != null) LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(strUsuario));
            }

            usuario = LoginHelper.GetUsuario();

            loader = FindViewById<ProgressBar>(Resource.Id.loader);
            listaEnderecos = FindViewById<ListView>(Resource.Id.listaEnderecos);

            Button btnNovoEndereco = FindViewById<Button>(Resource.Id.btnNovoEndereco);

            ImageView btnBack = FindViewById<ImageView>(Resource.Id.btnBack);

            btnNovoEndereco.Click += delegate
            {
                btnNovoEndereco.StartAnimation(new Android.Views.Animations.AlphaAnimation(1, 0.8f));
                StartActivityForResult(new Intent(this, typeof(NovoEnderecoStep1)), 1);
            };

            btnBack.Click += delegate
            {
                OnBackPressed();
            };

            progressDialog = new ProgressDialog(this);
            progressDialog.SetTitle("Carregando");
            progressDialog.Indeterminate = true;
            progressDialog.SetProgressNumberFormat(null); /* Workaround fix https://forums.xamarin.com/discussion/comment/198853/#Comment_198853 */
            progressDialog.SetProgressNumberFormat(null); /* Workaround fix https://forums.xamarin.com/discussion/comment/198853/#Comment_198853 */
            progressDialog.SetCancelable(false);
            // Initial load with no preselection; the loader view stays visible until a load
            // succeeds.
            asyncGetEnderecos(null);
        }

        /// <summary>
        /// Callers here don't await the returned Task. The parameter shadows the field of the same
        /// name, so only the address passed in is preselected.
        /// </summary>
        public async Task asyncGetEnderecos(Endereco selecionarEndereco = null)
        {
            await Task.Run(() =>
            {
                UsuariosApp api = new UsuariosApp(LoginHelper);

                var subdominio = preferences.GetString("subdominio", "");

                // Blocking on Result holds the pool thread started by Task.Run, not the UI thread.
                String json = api.GetEnderecos(this.usuario, subdominio).Result;

                try
                {
                    var jsonType = new
                    {
                        retorno = "",
                        enderecos = new System.Collections.Generic.List<Endereco>()
                    };

                    // An empty reply deserializes to null; falling back to the template gives a
                    // retorno of "" rather than "ok", so the retry dialog is shown instead of
                    // dereferencing null.
                    var response = JsonConvert.DeserializeAnonymousType(json, jsonType) ?? jsonType;

                    Application.SynchronizationContext.Post(delegate
                    {
                        if (response.retorno == "unauthorized")
                        {
                            LoginHelper.ClearUsuario(this.Application);
                            // Request code 3 tells OnActivityResult to reload the list after this
                            // login.
                            StartActivityForResult(new Intent(this, typeof(LoginActivity)), 3);
                        }
                        else if (response.retorno != "ok")
                        {
                            AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetTitle("Falha na Conexão");
                            builder.SetCancelable(false);
                            builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            builder.SetPositiveButton("Tentar novamente", delegate (object sender, DialogClickEventArgs e) {
                                // The retry keeps the same preselection as the failed attempt.
                                asyncGetEnderecos(selecionarEndereco);
                            });
                            builder.Show();

                        }
                        else
                        {
                            usuario = LoginHelper.GetUsuario();

                            loader.Visibility = ViewStates.Gone;
                            progressDialog.Dismiss();
                            // selectOnly is only read once a load succeeds, which is before any
                            // address can be picked from the list.
                            selectOnly = Intent.GetBooleanExtra("selectOnly", false);
                            // The adapter receives the select-only flag and the address to
                            // preselect, which is null on plain reloads.
                            listaEnderecos.Adapter = new ListaEnderecosEntregaAdapter(this, response.enderecos, selectOnly, selecionarEndereco);
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    ExceptionTracking.logException("Activities.SelecionarEnderecoActivity: asyncGetEnderecos", e);

                    Application.SynchronizationContext.Post(_ =>
                    {
                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na Conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (senderAlert, args) =>
                        {
                            asyncGetEnderecos(selecionarEndereco);
                        });

                        //run the alert in UI thread to display in the screen  
                        alert.Show();
                    }, null);

                }
            });
        }

        public Endereco GetUsuarioEndereco()
        {
            return usuario.endereco;
        }

        /// <summary>
        /// Makes the address the main one in memory and persists the whole user as JSON under
        /// UsuarioJson; Commit writes synchronously on the calling thread.
        /// </summary>
        public void UpdatePrincipal(Endereco endereco)
        {
            usuario.endereco = endereco;

            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(this.Application);
            ISharedPreferencesEditor editor = preferences.Edit();
            editor.PutString("UsuarioJson", JsonConvert.SerializeObject(usuario));
            editor.Commit();
        }

        public void SelecionarEndereco(Endereco endereco)
        {
            // A missing delivery fee means the area isn't served: for example, a null
            // vr_taxa_entrega shows a dialog naming bairro, cidade and uf and leaves the main
            // address unchanged.
            if (!endereco.vr_taxa_entrega.HasValue)
            {
                AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(this);
                dialogBuilder.SetTitle("Sem entrega");
                dialogBuilder.SetMessage("Desculpe, não estamos realizando entregas para " + endereco.bairro + " - " + endereco.cidade + "/" + endereco.uf + ".");
                dialogBuilder.SetNegativeButton("OK", (senderAlert, args) =>
                {
                    Console.WriteLine("Button clicked");
                });
                dialogBuilder.Show();

                return;
            }

            // The chosen address becomes the main one even when the screen stays open; the list is
            // not reloaded here.
            UpdatePrincipal(endereco);

            if (selectOnly)
            {
                Intent intentRetorno = new Intent();
                // In select mode the fee goes back under taxa_entrega as a double, for example
                // 5.5, and the screen closes with Result.Ok.
                intentRetorno.PutExtra("taxa_entrega", (double)endereco.vr_taxa_entrega);
                SetResult(Result.Ok, intentRetorno);
                Finish();
            }
        }

        /// <summary>
        /// Opens the options sheet for one address. IsSelected marks it as the current main
        /// address, which blocks its removal and flags an edit so that its result gets preselected.
        /// </summary>
        public void AbrirOpcoes(Endereco endereco, bool IsSelected)
        {
            var bottomSheetFragment = new OpcoesEnderecoFragment(IsSelected);
            bottomSheetFragment.Show(SupportFragmentManager, "opcoesEndereco");

            bottomSheetFragment.OnBtnEditarClicked += delegate
            {
                bottomSheetFragment.Dismiss();
                if (IsSelected)
                {
                    // Remembered until OnActivityResult handles request 2, which then reads the
                    // returned address.
                    editandoPrincipal = true;
                }
                var intent = new Intent(this, typeof(NovoEnderecoStep2));
                intent.PutExtra("editando", true);
                intent.PutExtra("endereco", JsonConvert.SerializeObject(endereco));
                // Request code 2 routes the edit screen's result back to OnActivityResult.
                StartActivityForResult(intent, 2);
            };

            bottomSheetFragment.OnBtnPrincipalClicked += delegate
            {
                bottomSheetFragment.Dismiss();

                // The change is saved locally first; the reload below has no preselection and
                // reflects the new main address.
                UpdatePrincipal(endereco);

                progressDialog.SetMessage("Atualizando ...");
                progressDialog.Show();
                asyncGetEnderecos();
            };

            bottomSheetFragment.OnBtnRemoverClicked += delegate
            {
                bottomSheetFragment.Dismiss();
                if (IsSelected)
                {
                    AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(this);
                    dialogBuilder.SetTitle("Endereço em uso");
                    dialogBuilder.SetMessage("Não é permitido remover o endereço principal. Torne outro endereço como principal para que possa remover este.");
                    dialogBuilder.SetNegativeButton("OK", (senderAlert, args) =>
                    {
                        Console.WriteLine("Button clicked");
                    });
                    dialogBuilder.Show();
                }
                else
                {
                    progressDialog.SetMessage("Removendo endereço ...");
                    progressDialog.Show();

                    // The progress dialog stays up through the removal and the reload that follows
                    // it.
                    asyncRemoverEndereco(endereco.id_endereco);
                }
            };
        }

        /// <summary>
        /// Removes an address on the server, then reloads the list on success; a failure offers to
        /// try the removal again.
        /// </summary>
        public async Task asyncRemoverEndereco(int id_endereco)
        {
            await Task.Run(() =>
            {
                UsuariosApp api = new UsuariosApp(LoginHelper);

                String json = api.RemoverEndereco(this.usuario, id_endereco).Result;

                try
                {
                    var jsonType = new
                    {
                        retorno = "",
                        enderecos = new System.Collections.Generic.List<Endereco>()
                    };

                    // Same null fallback as in asyncGetEnderecos: an empty reply leads to the
                    // retry dialog.
                    var response = JsonConvert.DeserializeAnonymousType(json, jsonType) ?? jsonType;

                    Application.SynchronizationContext.Post(delegate
                    {
                        if (response.retorno == "unauthorized")
                        {
                            LoginHelper.ClearUsuario(this.Application);
                            // Request code 4 brings the user back through OnActivityResult, which
                            // reloads the list but does not repeat this removal.
                            StartActivityForResult(new Intent(this, typeof(LoginActivity)), 4);
                        }
                        else if (response.retorno != "ok")
                        {
                            AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetTitle("Falha na Conexão");
                            builder.SetCancelable(false);
                            builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            builder.SetPositiveButton("Tentar novamente", delegate (object sender, DialogClickEventArgs e) {
                                asyncRemoverEndereco(id_endereco);
                            });
                            builder.Show();

                        }
                        else
                        {
                            usuario = LoginHelper.GetUsuario();
                            // Dismissing and re-showing the same dialog swaps its message, and the
                            // dialog stays visible until the reload below succeeds.
                            progressDialog.Dismiss();

                            progressDialog.SetMessage("Carregando endereços ...");
                            progressDialog.Show();
                            asyncGetEnderecos();
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    ExceptionTracking.logException("Activities.SelecionarEnderecoActivity: asyncRemoverEndereco", e);

                    Application.SynchronizationContext.Post(_ =>
                    {
                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na Conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (senderAlert, args) =>
                        {
                            asyncRemoverEndereco(id_endereco);
                        });

                        //run the alert in UI thread to display in the screen  
                        alert.Show();
                    }, null);

                }
            });
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The toolbar's Home item behaves like the back button.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Request code 1 is the add-address flow; a successful add reloads the list behind the
            // progress dialog.
            if (requestCode == 1 && resultCode == Result.Ok)
            {
                progressDialog.SetMessage("Carregando endereços ...");
                progressDialog.Show();

                this.usuario = LoginHelper.GetUsuario();
                asyncGetEnderecos();
            }
            else if (requestCode == 1 && LoginHelper.GetUsuario() == null)
            {
                Finish();
            }

            if (requestCode == 2 && resultCode == Result.Ok)
            {
                progressDialog.SetMessage("Carregando endereços ...");
                progressDialog.Show();

                // The edit screen returns the edited address under "selecionarEndereco" only when
                // the main one was edited; this one reload preselects it.
                if (editandoPrincipal)
                {
                    selecionarEndereco = JsonConvert.DeserializeObject<Endereco>(data.GetStringExtra("selecionarEndereco"));
                    editandoPrincipal = false;
                }
                // The reload receives the preselection as its parameter, so the field can be
                // cleared right after the call.
                this.usuario = LoginHelper.GetUsuario();
                asyncGetEnderecos(selecionarEndereco);
                selecionarEndereco = null;
            }
            else if (requestCode == 2)
            {
                // A cancelled edit drops the flag, so a later edit of another address doesn't read
                // a stale result.
                editandoPrincipal = false;
            }
            else if ((requestCode == 3 || requestCode == 4) && resultCode == Result.Ok)
            {
                // After a re-login from loading (3) or removing (4), the list is simply reloaded.
                this.usuario = LoginHelper.GetUsuario();
                asyncGetEnderecos();
            }
            else if ((requestCode == 3 || requestCode == 4) && LoginHelper.GetUsuario() == null)
            {
                Finish();
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Saved only when a user is loaded; OnCreate reads it back under the same key.
            if (usuario != null)
            {
                string strUsuario = JsonConvert.SerializeObject(usuario);
                outState.PutString("savedUsuario", strUsuario);
            };
            base.OnSaveInstanceState(outState);
        }
    }
}
