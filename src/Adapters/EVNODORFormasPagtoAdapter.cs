/*
 * A list adapter of payment-method groups, one row per TiposFormasPagto. Each row shows the
 * group's description above a nested RecyclerView. That RecyclerView lists the group's
 * formas_pagto through RvFormaPagtoAdapter in a three-column grid.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;
using Java.Lang;
using View = Android.Views.View;

namespace RaltaTor.Adapters
{
    class EVNODORFormasPagtoAdapter : BaseAdapter<TiposFormasPagto>
    {
        private readonly IList<TiposFormasPagto> _items;
        private readonly Context _context;

        public EVNODORFormasPagtoAdapter(Context context, IList<TiposFormasPagto> items)
        {
            _items = items;
            _context = context;
        }
        
        public override long GetItemId(int position)
        {
            // Ids are simply positions, so they are not stable if the list's order changes.
            return position;
        }

        public override Android.Views.View GetView (int position, Android.Views.View convertView, ViewGroup parent)
        {
            var item = _items[position];
            var view = convertView ?? new View(_context);

            LayoutInflater inflater = LayoutInflater.FromContext(_context);
            // Every call inflates a new row, replacing whatever the previous line picked. The
            // nested adapter and layout manager are therefore built fresh for each row drawn.
            view = inflater.Inflate(Resource.Layout.rowFormasPagtoEvnodor, parent, false);

            var txtTipoPagto = view.FindViewById<TextView>(Resource.Id.txtTipoPagto);
            var rvTiposPagto = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.rvTiposPagto);

            txtTipoPagto.Text = item.dtipo_pagto;

            rvTiposPagto.SetAdapter(new RvFormaPagtoAdapter(_context, item.formas_pagto));
            // A span count of 3 lays out items in rows of three: 7 payment forms fill rows of 3, 3
            // and 1.
            rvTiposPagto.SetLayoutManager(new AndroidX.RecyclerView.Widget.GridLayoutManager(_context, 3));

            return view;
        }

        public override int Count
        {
            get { return _items.Count;}
        }

        public override TiposFormasPagto this[int position]
        {
            get {return _items[position];}
        }
    }
}
