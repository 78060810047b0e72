/*
 * A list of radio buttons, one per payment type. Each radio's checked state is recomputed on every
 * draw from the id stored by UpdateChecked. A click reports the row's position through
 * OnRadioChecked. Each radio's view Id is replaced by its payment type id.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;
using View = Android.Views.View;

namespace RaltaTor.Adapters
{
    class ListaTiposPagtoAdapter : BaseAdapter<TiposFormasPagto>
    {
        private readonly IList<TiposFormasPagto> _items;
        private readonly Context _context;
        /// <summary>
        /// Called directly on each radio click, so it must be assigned before the list is shown;
        /// invoking a null delegate throws NullReferenceException.
        /// </summary>
        public Action<int> OnRadioChecked;
        /// <summary>
        /// Defaults to 0 until UpdateChecked runs, so only a type whose id is 0 would appear
        /// checked before then.
        /// </summary>
        private int _checkedId;

        public ListaTiposPagtoAdapter(Context context, IList<TiposFormasPagto> items)
        {
            _items = items;
            _context = context;
        }

        public void UpdateChecked(int checkedId)
        {
            // Only stores the id. The radios show it once the list redraws, for example after
            // NotifyDataSetChanged.
            _checkedId = checkedId;
        }
        
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Android.Views.View GetView (int position, Android.Views.View convertView, ViewGroup parent)
        {
            var item = _items[position];
            var view = convertView ?? new View(_context);

            LayoutInflater inflater = LayoutInflater.FromContext(_context);
            view = inflater.Inflate(Resource.Layout.rowTiposPagtoEvnodor, parent, false);

            var radioTipoPagto = view.FindViewById<RadioButton>(Resource.Id.radioTipoPagto);
            // The radio takes the payment type's id, so type 3 gets view Id 3.
            radioTipoPagto.Id = item.id_tipo_pagto;
            radioTipoPagto.Text = item.dtipo_pagto;
            // With _checkedId 2, only the row whose id_tipo_pagto is 2 is checked. All the others
            // are unchecked on this draw.
            radioTipoPagto.Checked = (item.id_tipo_pagto == _checkedId);

            radioTipoPagto.Click += (s, e) =>
            {
                OnRadioChecked(position);
            };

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
