/*
 * A bottom sheet that lists the payment forms (card brands) of one payment type and reports the
 * choice. A row tap calls OnRowClick with the type id, the brand id and its name, and leaves the
 * sheet open for the caller to close. The close button and a cancel both raise OnCanceled.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using RaltaTor.Adapters;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Google.Android.Material.BottomSheet;

namespace RaltaTor.Fragments
{
    class EscolherBandeiraFragment : BottomSheetDialogFragment
    {
        public EscolherBandeiraFragment()
        {
        }

        /// <summary>
        /// OnCreateView reads _tipoPagto, so the sheet must be built with this constructor before
        /// it is shown.
        /// </summary>
        public EscolherBandeiraFragment(TiposFormasPagto tipoPagto)
        {
            _tipoPagto = tipoPagto;
        }

        TiposFormasPagto _tipoPagto;

        /// <summary>
        /// Arguments: payment type id, card brand id, brand description.
        /// </summary>
        public Action<int, int, string> OnRowClick;
        public Action OnCanceled;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.escolher_bandeira, container, false);

            TextView lblTitulo = view.FindViewById<TextView>(Resource.Id.lblTitulo);
            ListView listView = view.FindViewById<ListView>(Resource.Id.listView);
            ImageView btnClose = view.FindViewById<ImageView>(Resource.Id.btnClose);

            //ListView
            ListaFormasPagtoAdapter adapter = new ListaFormasPagtoAdapter(Activity, _tipoPagto.formas_pagto);

            //Action ao fechar
            btnClose.Click += (s, e) =>
            {
                // Calling Dismiss does not run OnCancel, so OnCanceled is raised here explicitly.
                // Both actions must be assigned before the user can act, since they are invoked
                // without null checks.
                Dismiss();
                OnCanceled();
            };

            adapter.OnRowClick += (id_bandeira_cartao, dbandeira) => 
            { 
                OnRowClick(_tipoPagto.id_tipo_pagto, id_bandeira_cartao, dbandeira); 
            };

            //Instanciando componentes de interface
            lblTitulo.Text = _tipoPagto.dtipo_pagto;
            listView.DividerHeight = 1;
            listView.Adapter = adapter;

            return view;
        }

        /// <summary>
        /// Runs for back presses and taps outside the sheet.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            OnCanceled();
        }
    }
}
