/*
 * Lets the user choose a product sort order in a bottom sheet. The constructor receives the
 * current sort key, and the matching radio button is checked when the view is built. Each later
 * change is mapped from radio id back to a key string and reported at once through
 * OnCheckboxChanged. The sheet stays open until the close icon is tapped.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using System;

namespace RaltaTor.Fragments
{
    class OrdenarProdutosFragment : BottomSheetDialogFragment
    {
        /// <summary>
        /// Holds the current key, one of "recomendados", "alfabetica", "promocoes", "menor_preco"
        /// or "maior_preco"; it is null if the parameterless constructor was used.
        /// </summary>
        string _ordenacao;
        bool _ocultar_recomendados;
        public Action<string> OnCheckboxChanged;

        public OrdenarProdutosFragment()
        {

        }

        public OrdenarProdutosFragment(string ordenacao, bool ocultar_recomendados = false)
        {
            _ordenacao = ordenacao;
            this._ocultar_recomendados = ocultar_recomendados;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.ordenar_produtos_bttn_sheet, container, false);
            ImageView btnCancelar = view.FindViewById<ImageView>(Resource.Id.btn_cancelar);

            RadioGroup rdGrp = view.FindViewById<RadioGroup>(Resource.Id.rdGrp);
            if (_ocultar_recomendados)
            {
                // Removes whatever view is first in the radio group, as laid out.
                rdGrp.RemoveViewAt(0);
            }

            btnCancelar.Click += (s,e) =>
            {
                Dismiss();
            };

            int idSelecionado;
            // Any key not listed, including null or "recomendados", selects rdRecomendados; for
            // example, "menor_preco" selects rdMenorPreco.
            switch (_ordenacao)
            {
                case "alfabetica":
                    idSelecionado = Resource.Id.rdAlfabetica;
                    break;
                case "promocoes":
                    idSelecionado = Resource.Id.rdPromocoes;
                    break;
                case "menor_preco":
                    idSelecionado = Resource.Id.rdMenorPreco;
                    break;
                case "maior_preco":
                    idSelecionado = Resource.Id.rdMaiorPreco;
                    break;
                default:
                    idSelecionado = Resource.Id.rdRecomendados;
                    break;
            }

            // Checked before CheckedChange is subscribed, so setting the initial selection does
            // not invoke the callback.
            rdGrp.Check(idSelecionado);

            rdGrp.CheckedChange += (s,e) =>
            {
                // An id not matched here leaves _ordenacao as it was, and the callback still fires
                // with that previous key.
                switch (e.CheckedId)
                {
                    case Resource.Id.rdRecomendados:
                        _ordenacao = "recomendados";
                        break;
                    case Resource.Id.rdAlfabetica:
                        _ordenacao = "alfabetica";
                        break;
                    case Resource.Id.rdMenorPreco:
                        _ordenacao = "menor_preco";
                        break;
                    case Resource.Id.rdMaiorPreco:
                        _ordenacao = "maior_preco";
                        break;
                    case Resource.Id.rdPromocoes:
                        _ordenacao = "promocoes";
                        break;
                }
                // The host must assign OnCheckboxChanged; it is never given a default value here.
                OnCheckboxChanged(_ordenacao);
            };
            return view;
        }

    }
}
