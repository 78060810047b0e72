/*
 * Lists the payment methods offered in the cart. Each row has a brand image loaded by Glide from
 * nome_img and a caption. A tap reports the brand id, parsed to int, together with the brand text
 * through OnRowClick.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;

namespace RaltaTor.Adapters
{
    class ListaFormasPagtoAdapter : BaseAdapter<FormasPagto>
    {
		IList<FormasPagto> _items;
		Context _context;
		/// <summary>
		/// Called without a null check, so the host must assign it before any row can be tapped.
		/// </summary>
		public System.Action<int, string> OnRowClick;
        
		public ListaFormasPagtoAdapter(Context context, IList<FormasPagto> items)
		{
			this._items = items;
			this._context = context;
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
			view = inflater.Inflate(Resource.Layout.linha_carrinho_forma_pagto, parent, false);

			LinearLayout rowRoot = view.FindViewById<LinearLayout>(Resource.Id.rowRoot);
			ImageView imageViewBandeira = view.FindViewById<ImageView>(Resource.Id.imageViewBandeira);
			TextView textViewBandeira = view.FindViewById<TextView>(Resource.Id.textViewBandeira);

			Com.Bumptech.Glide.Glide.With(_context).Load("https://uploads.example/payment-brands/" + item.nome_img).Into(imageViewBandeira);

			// For tipo_pagto 2 with brand id "5" or "6", the caption becomes an installment notice
			// instead of the brand text. Every other row shows dbandeira.
			if (item.tipo_pagto == 2 && (item.id_bandeira_cartao == "5" || item.id_bandeira_cartao == "6"))
			{
				textViewBandeira.Text = "Até em 3x sem juros - solicite no momento da entrega";
			}
			else
			{
				textViewBandeira.Text = item.dbandeira;
			}

			rowRoot.Click += delegate
			{
				// int.Parse throws on text that is not a number, so id_bandeira_cartao must hold
				// digits for every tappable row.
				OnRowClick(int.Parse(item.id_bandeira_cartao), item.dbandeira);
			};

            return view;
		}


		public override int Count
		{
			get { return _items.Count; }
		}

		public override FormasPagto this[int position]
		{
			get { return _items[position];  }
		}
    }
}
