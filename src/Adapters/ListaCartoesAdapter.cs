/*
 * Backs a list of stored payment cards. Each row shows the brand image fetched with Glide, the
 * brand text, the last four digits behind a mask, and a marker that appears only on the row
 * holding the selected card. The host replaces the data through UpdateItems and learns of taps
 * through OnRowClick, which receives the row position.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;

namespace RaltaTor.Adapters
{
    class ListaCartoesAdapter : BaseAdapter<Cartoes>
    {
		IList<Cartoes> _items;
		Context _context;
		/// <summary>
		/// Receives the tapped row's position as its int argument. The null-conditional call in
		/// GetView means subscribing is optional.
		/// </summary>
		public EventHandler<int> OnRowClick;
        /// <summary>
        /// GetView compares this by reference, so it must be the very instance held in the list,
        /// not an equal copy.
        /// </summary>
        public Cartoes _selected;

		public ListaCartoesAdapter(Context context, IList<Cartoes> items)
		{
			this._items = items;
            this._context = context;
		}

        /// <summary>
        /// Only replaces the two fields, so rows change when the list next redraws. Calling it
        /// without a selected card sets the field to null, which hides the marker on every row.
        /// </summary>
        public void UpdateItems(IList<Cartoes> items, Cartoes selected = null)
        {
            this._items = items;
            this._selected = selected;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

		public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];

            View view = convertView;

			if (view == null)
			{
				view = new View(_context);
			}

			LayoutInflater inflater = LayoutInflater.FromContext(_context);
			view = inflater.Inflate(Resource.Layout.linha_cartoes_salvos, parent, false);

            LinearLayout card_linha_cartao_row = view.FindViewById<LinearLayout>(Resource.Id.rowRoot);
            ImageView card_linha_cartao_bandeira = view.FindViewById<ImageView>(Resource.Id.card_linha_cartao_bandeira);
            TextView card_linha_cartao_bandeira_descr = view.FindViewById<TextView>(Resource.Id.card_linha_cartao_bandeira_descr);
            TextView card_linha_cartao_numero = view.FindViewById<TextView>(Resource.Id.card_linha_cartao_numero);
            ImageView radioImageCartao = view.FindViewById<ImageView>(Resource.Id.radioImageCartao);

            card_linha_cartao_row.Click += delegate {
                OnRowClick?.Invoke(this, position);
            };

            // The brand text is lowercased to form the image file name, so dbandeira must not be
            // null here.
            Com.Bumptech.Glide.Glide.With(_context).Load("https://uploads.example/card-brands/" + item.dbandeira.ToLower() + ".png").Into(card_linha_cartao_bandeira);
            card_linha_cartao_bandeira.Visibility = ViewStates.Visible;
            card_linha_cartao_bandeira_descr.Text = item.dbandeira;
            // Only the stored last four digits are shown, e.g. last4 "1234" renders as "****
            // 1234".
            card_linha_cartao_numero.Text = "**** " + item.last4;
            if (item == _selected)
            {
                radioImageCartao.Visibility = ViewStates.Visible;
            }
            else
            {
                radioImageCartao.Visibility = ViewStates.Gone;
            }

            return view;
		}


		/// <summary>
		/// Reads whatever list the adapter holds now, so after UpdateItems the count follows the
		/// new list.
		/// </summary>
		public override int Count
		{
			get { return _items.Count; }
		}

		public override Cartoes this[int position]
		{
			get { return _items[position];  }
		}
    }
}
