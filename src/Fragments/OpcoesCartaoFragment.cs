/*
 * Shows a bottom sheet with delete and cancel buttons for a card. Cancel dismisses the sheet.
 * Delete only invokes OnBtnRemoverClicked and leaves the sheet open, so the host closes it.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using System;

namespace RaltaTor.Fragments
{
    class OpcoesCartaoFragment : BottomSheetDialogFragment
    {
        /// <summary>
        /// The host must assign this before the delete button is tapped; the fragment only invokes
        /// it.
        /// </summary>
        public Action OnBtnRemoverClicked = null;

        public OpcoesCartaoFragment()
        {

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.opcoes_cartao_layout, container, false);
            Button btnExcluir = view.FindViewById<Button>(Resource.Id.btn_excluir);
            Button btnCancelar = view.FindViewById<Button>(Resource.Id.btn_cancelar);

            btnCancelar.Click += (s, e) =>
            {
                Dismiss();
            };

            btnExcluir.Click += (s, e) =>
            {
                OnBtnRemoverClicked();
            };

            return view;
        }

    }
}
