/*
 * Shows shopping lists as rows with the list name, total value in currency and item count. Taps on
 * a row go to the caller-supplied OnRowClick callback with that row's position. The owner assigns
 * OnRowClick before rows can be tapped.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Activities;
using RaltaTor.Models;
using System;
using System.Collections.Generic;

namespace RaltaTor.Adapters
{
    class ListaListasCompraAdapter : BaseAdapter<ListasCompra>
    {
        readonly IList<ListasCompra> _items;
        readonly Context _context;

        /// <summary>
        /// Assigned by the owning screen; receives the position of the tapped row.
        /// </summary>
        public Action<int> OnRowClick;

        public ListaListasCompraAdapter(Context context, IList<ListasCompra> items)
        {
            _items = items;
            _context = context;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];

            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = new View(_context);

            LayoutInflater inflater = LayoutInflater.FromContext(_context);
            view = inflater.Inflate(Resource.Layout.listaListasCompras, parent, false);

            LinearLayout llLista = view.FindViewById<LinearLayout>(Resource.Id.llLista);
            TextView lblDLista = view.FindViewById<TextView>(Resource.Id.lblDLista);
            TextView lblTotalQtde = view.FindViewById<TextView>(Resource.Id.lblTotalQtde);


            lblDLista.Text = item.dlista;
            // "C2" formats with the current culture's currency symbol and two decimals. The word
            // is singular only for exactly 1 item, so 0 items shows "0 produtos".
            lblTotalQtde.Text = item.vr_itens.ToString("C2") + " - " + item.qtde_itens.ToString() + (item.qtde_itens == 1 ? " produto" : " produtos");
            // The handler captures this call's position, so the callback receives the index of the
            // row that was bound. When OnRowClick is null, the invocation throws
            // NullReferenceException.
            llLista.Click += delegate {
                
                OnRowClick(position);
            };

            return view;
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override ListasCompra this[int position]
        {
            get { return _items[position]; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }
    }
}
