/*
 * Shows order items in a plain row with the product name from dprodweb and the sale price as
 * currency. Rows have no click handling, and the list stays the one given at construction.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;

namespace RaltaTor.Adapters
{
    class ListaItensIndisponiveisAdapter : BaseAdapter<TblPedidoItens>
    {
        private readonly IList<TblPedidoItens> _items;
        private readonly Context _context;
        public CarrinhoRepository _CarrinhoRep;

        public ListaItensIndisponiveisAdapter(Context context, IList<TblPedidoItens> items)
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
            // The row is inflated with parent only for layout parameters and is not attached. The
            // list attaches the returned view itself.
            view = inflater.Inflate(Resource.Layout.linha_itens_indisponiveis, parent, false);

            TextView card_linha_ind_titulo = view.FindViewById<TextView>(Resource.Id.card_pedido_detalhe_item_nome);
            TextView card_linha_ind_valor = view.FindViewById<TextView>(Resource.Id.card_linha_ind_valor);

            card_linha_ind_titulo.Text = item.dprodweb;
            // Shows the unit price, not multiplied by qtde. It is formatted with the current
            // culture's currency symbol and two decimals.
            card_linha_ind_valor.Text = item.preco_venda.ToString("C2");

            return view;
        }


        public override int Count
        {
            get { return _items.Count; }
        }

        public override TblPedidoItens this[int position]
        {
            get { return _items[position]; }
        }
    }
}
