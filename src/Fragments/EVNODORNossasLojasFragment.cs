/*
 * Shows the store's saved address at once and then fills in its opening hours, fetched from the
 * backend for the saved subdomain, with a loader visible until they arrive. OnCreateView reads the
 * preferences, starts asyncLoadHorarios without waiting for it and returns the view. When the
 * fetch fails, the load shows the connection-failure dialog, and its retry button runs the same
 * load again.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using RaltaTor.Helpers;
using RaltaTor.Models;

namespace RaltaTor.Fragments
{
    /// <summary>
    /// The store's address (saved with the city) and its opening hours, one line a weekday.
    /// </summary>
    public class EVNODORNossasLojasFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Set in OnCreateView before asyncLoadHorarios starts, which reads the subdomain from it.
        /// </summary>
        ISharedPreferences preferences;
        ProgressBar loader;
        LinearLayout layoutHorarios;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.evnodor_nossas_lojas, null);
            preferences = PreferenceManager.GetDefaultSharedPreferences(Activity.Application);

            loader = view.FindViewById<ProgressBar>(Resource.Id.loader);
            layoutHorarios = view.FindViewById<LinearLayout>(Resource.Id.layoutHorarios);
            view.FindViewById<TextView>(Resource.Id.lblEndereco).Text = preferences.GetString("endereco_completo", "");

            // Not awaited, so the view is returned with the loader still showing and the rows are
            // added when the fetch completes.
            asyncLoadHorarios();
            return view;
        }

        public async Task asyncLoadHorarios()
        {
            string subdominio = preferences.GetString("subdominio", "");
            // The blocking API call runs on the thread pool; the code after await touches views,
            // so it relies on continuing on the UI thread that started it.
            List<HorariosFuncionamento> horarios = await Task.Run(() => new Api.Estabelecimentos(new LoginHelper(Activity)).GetHorariosFuncionamento(subdominio));

            // A null list is a failed call (GetHorariosFuncionamento logs it).
            if (horarios == null)
            {
                ProdutosHelper.FalhaConexao(Activity, () => asyncLoadHorarios());
                return;
            }

            loader.Visibility = ViewStates.Gone;
            // Clears earlier rows so that a repeated load does not list the weekdays twice.
            layoutHorarios.RemoveAllViews();
            foreach (var h in horarios)
            {
                // "Seg: 07:00 às 21:00"
                var linha = new TextView(Activity);
                // Substring(0, 5) keeps the first five characters of each time, the hours and
                // minutes shown in the line above.
                linha.Text = h.abreviacao + ": " + h.horario_inicial.Substring(0, 5) + " às " + h.horario_final.Substring(0, 5);
                layoutHorarios.AddView(linha);
            }
        }
    }
}
