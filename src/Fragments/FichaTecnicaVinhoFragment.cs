/*
 * Bottom sheet that shows a wine's technical details from the Sommelier object, the product name
 * and the photo file name given to the constructor. OnCreateView loads the bottle photo and the
 * country flag through Glide, then fills one label for each Sommelier field. The close button
 * dismisses the sheet.
 */
using System.Globalization;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide;
using Google.Android.Material.BottomSheet;
using RaltaTor.Models;

namespace RaltaTor.Fragments
{
    /// <summary>
    /// Bottom sheet with a wine's technical sheet: photo, name, flag and the Sommelier fields.
    /// </summary>
    public class FichaTecnicaVinhoFragment : BottomSheetDialogFragment
    {
        /// <summary>
        /// Kept from the constructor and read only in OnCreateView; Glide loads are tied to this
        /// activity.
        /// </summary>
        private Activity activity;
        private Sommelier sommelier;
        private string dprodweb;
        private string foto;

        public FichaTecnicaVinhoFragment(Activity activity, Sommelier sommelier, string dprodweb, string foto)
        {
            this.activity = activity;
            this.sommelier = sommelier;
            this.dprodweb = dprodweb;
            this.foto = foto;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the dialog attaches the returned view itself.
            View view = inflater.Inflate(Resource.Layout.ficha_tecnica_vinho, container, false);

            view.FindViewById<ImageView>(Resource.Id.btnFechar).Click += delegate
            {
                Dismiss();
            };

            Glide.With(activity).Load("https://uploads.example/products/new-layout/" + foto).Into(view.FindViewById<ImageView>(Resource.Id.imgVinho));
            // dpais is the flag's file name ("chile"), shown with capitals ("Chile").
            Glide.With(activity).Load("https://uploads.example/bandeiras_vinhos/" + sommelier.dpais + ".png").Into(view.FindViewById<ImageView>(Resource.Id.imgBandeira));

            view.FindViewById<TextView>(Resource.Id.lblNomeVinho).Text = dprodweb;
            // A null country becomes empty text, because ToTitleCase does not accept null; "nova
            // zelândia" becomes "Nova Zelândia".
            view.FindViewById<TextView>(Resource.Id.lblPais).Text = new CultureInfo("pt-BR").TextInfo.ToTitleCase(sommelier.dpais ?? "");
            view.FindViewById<TextView>(Resource.Id.lblRegiao).Text = sommelier.dregiao;
            view.FindViewById<TextView>(Resource.Id.lblUva).Text = sommelier.dtipo_uva;
            view.FindViewById<TextView>(Resource.Id.lblVinicola).Text = sommelier.vinicula;
            view.FindViewById<TextView>(Resource.Id.lblHarmonizacao).Text = sommelier.armonizacao;
            // Either temperature may be missing: "16 °C a 18 °C", "16 °C" or nothing.
            view.FindViewById<TextView>(Resource.Id.lblTemperatura).Text = string.Join(" a ", new[] { sommelier.temperatura1, sommelier.temperatura2 }.Where(t => t != null).Select(t => t + " °C"));

            return view;
        }
    }
}
