/*
 * Shows the options for an address in a bottom sheet: edit, make primary, delete and cancel.
 * Cancel dismisses the sheet. Each other button only invokes its callback and leaves the sheet
 * open, so the host handles both the action and closing. When built with IsSelected true, the
 * primary button is disabled and greyed.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using System;

namespace RaltaTor.Fragments
{
    class OpcoesEnderecoFragment : BottomSheetDialogFragment
    {
        public Action OnBtnEditarClicked = null;
        public Action OnBtnPrincipalClicked = null;
        public Action OnBtnRemoverClicked = null;
        /// <summary>
        /// Set only through the second constructor; the default false leaves the primary button
        /// enabled.
        /// </summary>
        bool IsSelected = false;

        public OpcoesEnderecoFragment()
        {

        }

        public OpcoesEnderecoFragment(bool IsSelected)
        {
            this.IsSelected = IsSelected;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.opcoes_endereco_layout, container, false);
            Button btnEditar = view.FindViewById<Button>(Resource.Id.btn_editar);
            Button btnPrincipal = view.FindViewById<Button>(Resource.Id.btn_principal);
            Button btnExcluir = view.FindViewById<Button>(Resource.Id.btn_excluir);
            Button btnCancelar = view.FindViewById<Button>(Resource.Id.btn_cancelar);

            // A disabled button raises no Click, so OnBtnPrincipalClicked cannot fire for an
            // address marked as selected.
            if (IsSelected)
            {
                btnPrincipal.Enabled = false;
                btnPrincipal.SetTextColor(Color.LightGray);
            }

            btnCancelar.Click += (s, e) =>
            {
                Dismiss();
            };

            btnEditar.Click += (s, e) =>
            {
                OnBtnEditarClicked();
            };

            btnPrincipal.Click += (s, e) =>
            {
                OnBtnPrincipalClicked();
            };

            btnExcluir.Click += (s, e) =>
            {
                OnBtnRemoverClicked();
            };

            return view;
        }

    }
}
