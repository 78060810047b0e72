using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    /// <summary>
    /// The rest of an address ("endereco" JSON: the CEP's lookup, or with "editando" the address to edit):
    /// number, complement and reference. Saved, it returns Result.Ok with the saved address as
    /// "selecionarEndereco".
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class NovoEnderecoStep2 : AppCompatActivity
    {
        ISharedPreferences preferences;
        LoginHelper LoginHelper;
        Usuario usuario;
        Endereco endereco;
        bool editando;
        List<Bairros> bairros;

        EditText edtLogradouro;
        Spinner spnBairro;
        EditText edtNumero;
        EditText edtComplemento;
        EditText edtReferencia;
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            SetContentView(Resource.Layout.novo_endereco_step2);

            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);
            LoginHelper = new LoginHelper(this);
            if (bundle != null && bundle.GetString("savedUsuario") is string savedUsuario)
                LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
            usuario = LoginHelper.GetUsuario();

            editando = Intent.GetBooleanExtra("editando", false);
            endereco = JsonConvert.DeserializeObject<Endereco>(Intent.GetStringExtra("endereco"));

            TextView lblLogradouro = FindViewById<TextView>(Resource.Id.lblLogradouro);
            edtLogradouro = FindViewById<EditText>(Resource.Id.edtLogradouro);
            spnBairro = FindViewById<Spinner>(Resource.Id.spnBairro);
            edtNumero = FindViewById<EditText>(Resource.Id.edtNumero);
            edtComplemento = FindViewById<EditText>(Resource.Id.edtComplemento);
            edtReferencia = FindViewById<EditText>(Resource.Id.edtReferencia);
            Button btnSalvar = FindViewById<Button>(Resource.Id.btnSalvar);

            FindViewById<TextView>(Resource.Id.lblTitulo).Text = editando ? "Editar endereço" : "Novo endereço";
            FindViewById<TextView>(Resource.Id.lblCEP).Text = "CEP " + endereco.cep;
            FindViewById<TextView>(Resource.Id.lblBairro).Text = (endereco.bairro != "" ? endereco.bairro + " - " : "") + endereco.cidade + "/" + endereco.uf;
            lblLogradouro.Text = endereco.logradouro;

            // The CEP of a whole city gives no street and no bairro: the user types the one and picks the other.
            if (endereco.logradouro == "")
            {
                lblLogradouro.Visibility = ViewStates.Gone;
                edtLogradouro.Visibility = ViewStates.Visible;
            }
            if (endereco.bairro == "")
            {
                spnBairro.Visibility = ViewStates.Visible;
                asyncGetBairros();
            }

            edtNumero.Text = endereco.numero_lograd;
            edtComplemento.Text = endereco.complemento;
            edtReferencia.Text = endereco.referencia;

            FindViewById<ImageView>(Resource.Id.btnBack).Click += delegate
            {
                OnBackPressed();
            };

            edtReferencia.EditorAction += (s, e) =>
            {
                e.Handled = false;
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    btnSalvar.PerformClick();
                    e.Handled = true;
                }
            };

            progressDialog = new ProgressDialog(this);

            btnSalvar.Click += delegate
            {
                BtnSalvarClick();
            };
        }

        async void asyncGetBairros()
        {
            bairros = await new Api.Cidades().GetBairrosByCidadeIbge(endereco.ibge);
            if (bairros == null)
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Falha na Conexão");
                alert.SetCancelable(false);
                alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                alert.SetPositiveButton("Tentar novamente", (s, e) => {
                    asyncGetBairros();
                });
                alert.Show();
                return;
            }
            var nomes = new List<string> { "Selecione o bairro" };
            nomes.AddRange(bairros.Select(b => b.dbairro));
            spnBairro.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, nomes);
        }

        void BtnSalvarClick()
        {
            string mensagem = null;
            View campo = null;
            if (edtLogradouro.Visibility == ViewStates.Visible && edtLogradouro.Text.Trim() == "")
            {
                mensagem = "Informe o logradouro.";
                campo = edtLogradouro;
            }
            else if (spnBairro.Visibility == ViewStates.Visible && spnBairro.SelectedItemPosition < 1)
            {
                mensagem = "Selecione o bairro.";
                campo = spnBairro;
            }
            else if (edtNumero.Text.Trim() == "")
            {
                mensagem = "Informe o número.";
                campo = edtNumero;
            }

            if (mensagem != null)
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage(mensagem);
                alert.SetPositiveButton("OK", (s, e) => {
                    campo.RequestFocus();
                });
                alert.Show();
                return;
            }

            if (edtLogradouro.Visibility == ViewStates.Visible)
                endereco.logradouro = edtLogradouro.Text.Trim();
            if (spnBairro.Visibility == ViewStates.Visible)
            {
                endereco.bairro = bairros[spnBairro.SelectedItemPosition - 1].dbairro;
                endereco.id_bairro = bairros[spnBairro.SelectedItemPosition - 1].id_bairro;
            }
            endereco.numero_lograd = edtNumero.Text.Trim();
            endereco.complemento = edtComplemento.Text.Trim();
            endereco.referencia = edtReferencia.Text.Trim();

            progressDialog.SetMessage("Salvando endereço ...");
            progressDialog.SetCancelable(false);
            progressDialog.Show();
            asyncSalvarEndereco();
        }

        async Task asyncSalvarEndereco()
        {
            await Task.Run(() =>
            {
                UsuariosApp api = new UsuariosApp(LoginHelper);
                string subdominio = preferences.GetString("subdominio", "");
                string json = (editando ? api.TryAlterarEndereco(usuario, endereco, subdominio) : api.TryCadastrarEndereco(usuario, endereco, subdominio)).Result;

                try
                {
                    var response = JsonConvert.DeserializeAnonymousType(json, new { retorno = "", endereco = new Endereco() });

                    Application.SynchronizationContext.Post(_ =>
                    {
                        progressDialog.Dismiss();
                        if (response.retorno == "unauthorized")
                        {
                            // Request 1: OnActivityResult saves again once logged in.
                            LoginHelper.ClearUsuario(Application);
                            StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                        }
                        else if (response.retorno != "ok")
                        {
                            AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetTitle("Falha na Conexão");
                            builder.SetCancelable(false);
                            builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            builder.SetPositiveButton("Tentar novamente", (s, e) => {
                                progressDialog.Show();
                                asyncSalvarEndereco();
                            });
                            builder.Show();
                        }
                        else
                        {
                            // As the server keeps it (with its id and this store's fee), so the list can find it.
                            Intent intent = new Intent();
                            intent.PutExtra("selecionarEndereco", JsonConvert.SerializeObject(response.endereco));
                            SetResult(Result.Ok, intent);
                            Finish();
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    ExceptionTracking.logException("Activities.NovoEnderecoStep2: asyncSalvarEndereco", e);

                    Application.SynchronizationContext.Post(_ =>
                    {
                        progressDialog.Dismiss();
                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na Conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (s, e2) => {
                            progressDialog.Show();
                            asyncSalvarEndereco();
                        });
                        alert.Show();
                    }, null);
                }
            });
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == 1 && resultCode == Result.Ok)
            {
                usuario = LoginHelper.GetUsuario();
                progressDialog.Show();
                asyncSalvarEndereco();
            }
            else if (requestCode == 1)
            {
                SetResult(Result.Canceled);
                Finish();
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (usuario != null)
                outState.PutString("savedUsuario", JsonConvert.SerializeObject(usuario));
            base.OnSaveInstanceState(outState);
        }
    }
}
