/*
 * Builds a contact form and a frequently-asked-questions list in one screen. At view creation a
 * background request loads the questions and binds them to the expandable list. The message itself
 * is typed in FaleConoscoMessageActivity, started with request code 1, and OnActivityResult copies
 * the returned text into lblMsg. The send button checks the form, shows the progressDialog field
 * and starts asyncEnviaMensagem. That method calls the API off the UI thread and posts back to
 * dismiss the dialog and show either a retry prompt or a success prompt. The FAQ load follows the
 * same background-then-post pattern.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using RaltaTor.Activities;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace RaltaTor.Fragments
{
    public class EVNODORFaleConoscoFragment : Fragment
    {
        /// <summary>
        /// Assigned in OnCreateView and read by asyncEnviaMensagem for the "subdominio" key, so a
        /// message can only be sent after the view has been created.
        /// </summary>
        ISharedPreferences preferences;
        /// <summary>
        /// Created in the send handler just before asyncEnviaMensagem starts, and dismissed in that
        /// method's UI-thread callback.
        /// </summary>
        ProgressDialog progressDialog;
        /// <summary>
        /// Holds the message text itself, not a caption; "Mensagem" is the value that marks an
        /// empty message, and send reads Text from here.
        /// </summary>
        TextView lblMsg;
        ExpandableListView pegsList;
        ProgressBar loader;


        public EVNODORFaleConoscoFragment()
        {
            // Keeps this fragment instance, and so its fields, when the host activity is
            // re-created on a configuration change.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.hscfaleconosco_tab, null);
            LoginHelper loginHelper = new LoginHelper(Activity);
            // A null user means nobody is logged in; this decides whether the email field is shown
            // and which address is sent.
            Usuario user = loginHelper.GetUsuario();

            preferences = PreferenceManager.GetDefaultSharedPreferences(Activity.Application);

            Spinner cmbAssunto = view.FindViewById<Spinner>(Resource.Id.cmbAssunto);
            LinearLayout placeholder = view.FindViewById<LinearLayout>(Resource.Id.placeholder);
            EditText edtEmail = view.FindViewById<EditText>(Resource.Id.edt_email);

            var edit_mensagem   = view.FindViewById<View>(Resource.Id.edit_mensagem);
            lblMsg              = view.FindViewById<TextView>(Resource.Id.lblMsg);

            var enviarEmail     = view.FindViewById<Button>(Resource.Id.enviar_email);

            pegsList            = view.FindViewById<ExpandableListView>(Resource.Id.pegsList);
            loader              = view.FindViewById<ProgressBar>(Resource.Id.loader);


            List<string> dataSpinner = new List<string>();
            // The empty entry at position 0 means "no subject chosen"; the placeholder toggle and
            // both click handlers test for position 0.
            dataSpinner.Add("");
            dataSpinner.Add("Dúvidas");
            dataSpinner.Add("Sugestões");
            dataSpinner.Add("Relatar Erros");
            dataSpinner.Add("Outros");
            var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, dataSpinner);
            cmbAssunto.Adapter = adapter;
            // The placeholder is shown only while the empty entry is selected and is hidden for
            // any real subject.
            cmbAssunto.ItemSelected += (s, e) =>
            {
                if (e.Position == 0)
                {
                    placeholder.Visibility = ViewStates.Visible;
                }
                else
                {
                    placeholder.Visibility = ViewStates.Gone;
                }
            };

            // Refuses to open the editor until a subject is chosen; otherwise passes the current
            // text so the editor starts from it, using request code 1, which OnActivityResult
            // matches.
            edit_mensagem.Click += (s, e) =>
            {
                if(cmbAssunto.SelectedItemPosition == 0)
                {
                    var builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("Por favor, informe um assunto.");
                    builder.SetPositiveButton("OK", (s2, e2) => { });
                    builder.Show();
                    return;
                }
                else
                {
                    Intent it = new Intent(Activity, typeof(FaleConoscoMessageActivity));
                    it.PutExtra("message", lblMsg.Text);
                    StartActivityForResult(it, 1);
                }
            };

            // Checks run in order and the first failure shows its dialog and stops: subject
            // chosen, then a valid email (only when logged out), then not the placeholder, then at
            // least 5 trimmed characters. For example, "  abc " trims to 3 characters and is
            // rejected.
            enviarEmail.Click += (s, e) =>
            {
                if(cmbAssunto.SelectedItemPosition == 0)
                {
                    var builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("Por favor, informe um assunto.");
                    builder.SetPositiveButton("OK", (s2, e2) => { });
                    builder.Show();
                }
                else if(user == null && !RegexValidations.IsValidEmail(edtEmail.Text))
                {
                    var builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("Informe um email válido.");
                    builder.SetPositiveButton("OK", (sender, e2) =>
                    {
                        edtEmail.RequestFocus();
                    });
                    builder.Show();
                }
                else if(lblMsg.Text.Trim() == "Mensagem")
                {
                    var builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("Por favor, informe uma mensagem.");
                    builder.SetPositiveButton("OK", (s2, e2) =>
                    {
                        lblMsg.RequestFocus();
                    });
                    builder.Show();
                }
                else if (lblMsg.Text.Trim().Length < 5)
                {
                    var builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("Atenção!");
                    builder.SetMessage("Por favor, informe pelo menos 5 caracteres na sua mensagem.");
                    builder.SetPositiveButton("OK", (s2, e2) =>
                    {
                        lblMsg.RequestFocus();
                    });
                    builder.Show();
                }
                else
                {
                    // Not cancelable, so the user cannot dismiss it; it closes only when
                    // asyncEnviaMensagem's callback runs.
                    progressDialog = new ProgressDialog(Activity);
                    progressDialog.SetTitle("Carregando");
                    progressDialog.SetMessage("Enviando mensagem...");
                    progressDialog.Indeterminate = true;
                    progressDialog.SetCancelable(false);
                    progressDialog.Show();

                    // A logged-in user's stored email is used and the field is ignored; only
                    // anonymous users supply their own.
                    string email = (user != null) ? user.email : edtEmail.Text;
                    // The returned task is not awaited, so the click handler returns at once while
                    // the request runs.
                    asyncEnviaMensagem(email, cmbAssunto.SelectedItem.ToString(), lblMsg.Text);
                }


            };

            //Só deixa informar o email se o usuário não estiver logado
            if (user == null)
            {
                // Shown only for anonymous users; for logged-in users the field keeps whatever
                // visibility the layout gives it.
                edtEmail.Visibility = ViewStates.Visible;
            }

            // Starts the FAQ load each time the view is created; the call is not awaited, so the
            // view is returned before the list is filled.
            asyncGetPerguntasFrequentesEVNODOR();

            return view;
        }

        /// <summary>
        /// Blocks on .Result inside a thread-pool task, so only that worker waits. It then posts to
        /// Application.SynchronizationContext because the views may be touched only on the UI
        /// thread.
        /// </summary>
        public async Task asyncGetPerguntasFrequentesEVNODOR()
        {
            await Task.Run(() =>
            {
                var EstabelecimentosApi = new Api.Estabelecimentos(null);

                string jsonResponse = EstabelecimentosApi.GetPerguntasFrequentesEVNODOR().Result;
                //preencher itens expandablelist
                Application.SynchronizationContext.Post(_ =>
                {
                    // Activity is null once the fragment is detached, for example when the user
                    // left during the request; the result is then dropped.
                    if (Activity == null) return;
                    // This template only gives DeserializeAnonymousType the shape to fill: a
                    // string retorno and a list of questions.
                    var anonymousObj = new {
                                    retorno = "",
                                    perguntas = new List<EVNODORPerguntaFrequente>(),
                        };
                    var jsonDeserialize = JsonConvert.DeserializeAnonymousType(jsonResponse, anonymousObj);

                    // Any retorno other than "ok" shows a non-cancelable dialog whose only button
                    // runs this method again. The loader stays visible until a load succeeds.
                    if (jsonDeserialize.retorno != "ok")
                    {
                        var builder = new AlertDialog.Builder(Activity);
                        builder.SetTitle("Falha na Conexão");
                        builder.SetCancelable(false);
                        builder.SetMessage("Não foi possível enviar a mensagem. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                        builder.SetPositiveButton("Tentar novamente", (sender, e) =>
                        {
                            asyncGetPerguntasFrequentesEVNODOR();
                        });
                        builder.Show();
                        return;
                    }


                    // The loader is hidden only on success, and the adapter is built from the
                    // deserialized question list.
                    loader.Visibility = ViewStates.Gone;
                    var adapter = new EVNODORPerguntasFrequentesAdapter(Activity, jsonDeserialize.perguntas);
                    pegsList.SetAdapter(adapter);
                }, null);
            });

        }

        /// <summary>
        /// Uses the same pattern as the FAQ load: blocking call on a worker thread, then UI work
        /// posted back. The subdomain comes from preferences and is an empty string when it is not
        /// stored.
        /// </summary>
        public async Task asyncEnviaMensagem(string emailUsuario, string tipo, string msg)
        {
            await Task.Run(() =>
            {
                var UsuariosApp = new UsuariosApp(null);

                bool msgEnviada = UsuariosApp.EnviarContato(emailUsuario, tipo, msg, preferences.GetString("subdominio", "")).Result;
                Application.SynchronizationContext.Post(_ =>
                {
                    // Skips all UI work, including dismissing the progress dialog, if the fragment
                    // was detached while sending.
                    if (Activity == null) return;
                    progressDialog.Dismiss();
                    if (!msgEnviada)
                    {
                        var builder = new AlertDialog.Builder(Activity);
                        builder.SetTitle("Falha na Conexão");
                        builder.SetCancelable(false);
                        builder.SetMessage("Não foi possível enviar a mensagem. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                        builder.SetPositiveButton("Tentar novamente", (sender, e) =>
                        {
                            // Retry resends the same email, subject and text, so the user does not
                            // have to enter them again.
                            asyncEnviaMensagem(emailUsuario, tipo, msg);
                        });
                        builder.Show();
                        return;
                    }

                    var builder2 = new AlertDialog.Builder(Activity);
                    builder2.SetTitle("Sucesso!");
                    builder2.SetCancelable(false);
                    builder2.SetMessage("Sua mensagem foi enviada e iremos responder para o seu email de cadastro assim que possível. Agradecemos o contato!");
                    builder2.SetPositiveButton("OK", (sender, e) =>
                    {
                        ((MainActivity)Activity).bottomBar.SelectTabAtPosition(0, true);
                    });
                    builder2.Show();
                }, null);
            });
        }


        /// <summary>
        /// Reacts only to request 1 returning Ok; a cancelled editor leaves lblMsg unchanged. An
        /// empty returned message resets the label to "Mensagem" so the send checks treat it as
        /// missing.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == 1 && resultCode == (int)Result.Ok)
            {
                if(data.GetStringExtra("message") != "")
                {
                    lblMsg.Text = data.GetStringExtra("message");
                }
                else
                {
                    lblMsg.Text = "Mensagem";
                }
            }
        }

    }

}
