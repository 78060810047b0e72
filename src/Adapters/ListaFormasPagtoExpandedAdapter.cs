/*
 * Lists payment methods in an expanded layout that has two alternative containers per row. An
 * empty id_bandeira_cartao selects the container without a card and puts dbandeira in its
 * description. Any other id shows the card container with dbandeira as the brand label. Rows carry
 * no click handlers.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Helpers;
using RaltaTor.Models;

namespace RaltaTor.Adapters
{
    class ListaFormasPagtoExpandedAdapter : BaseAdapter<FormasPagto>
    {
        private readonly IList<FormasPagto> _items;
        private readonly Context _context;

        public ListaFormasPagtoExpandedAdapter(Context context, CustomDialog senderDialog, IList<FormasPagto> items)
        {
            _items = items;
            _context = context;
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
            // The parent supplies layout parameters only. The list attaches the returned row
            // itself, which is why attachToRoot is false.
            view = inflater.Inflate(Resource.Layout.linha_carrinho_forma_pagto_expanded, parent, false);

            LinearLayout linhaFormasPagtoRow = view.FindViewById<LinearLayout>(Resource.Id.rowRoot);
            LinearLayout linhaFormasPagtoComCartaoContainer = view.FindViewById<LinearLayout>(Resource.Id.linhaFormasPagtoComCartaoContainer);
            LinearLayout linhaFormasPagtoSemCartaoContainer = view.FindViewById<LinearLayout>(Resource.Id.linhaFormasPagtoSemCartaoContainer);
            TextView linhaFormasPagtoBandeira = view.FindViewById<TextView>(Resource.Id.textViewBandeira);
            TextView formaPagtoExpandedDescricao = view.FindViewById<TextView>(Resource.Id.formaPagtoExpandedDescricao);

            // Both containers are set on every call, so exactly one is visible and the layout's
            // defaults never decide. A null id goes to the card branch, because only the empty
            // string compares equal here.
            if (item.id_bandeira_cartao == "")
            {
                linhaFormasPagtoComCartaoContainer.Visibility = ViewStates.Gone;
                linhaFormasPagtoSemCartaoContainer.Visibility = ViewStates.Visible;
                formaPagtoExpandedDescricao.Text = item.dbandeira;
            }
            else
            {
                linhaFormasPagtoComCartaoContainer.Visibility = ViewStates.Visible;
                linhaFormasPagtoSemCartaoContainer.Visibility = ViewStates.Gone;
                linhaFormasPagtoBandeira.Text = item.dbandeira;
            }

            return view;
        }


        public override int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// The count and this indexer read the list given at construction, which this adapter never
        /// replaces.
        /// </summary>
        public override FormasPagto this[int position]
        {
            get { return _items[position]; }
        }
    }
}
