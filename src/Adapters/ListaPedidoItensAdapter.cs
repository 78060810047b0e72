/*
 * Renders cart items with pricing details fetched per row from CarrinhoRepository. For each item
 * it loads parts, add-ons and options by id_pedido_item. When there are none, the row shows the
 * plain description and preco_venda times qtde. Otherwise it builds an HTML description listing
 * them and derives a unit price from the parts and add-ons, then multiplies that by qtde. The
 * three repository queries run synchronously inside every GetView call.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;

namespace RaltaTor.Adapters
{
    class ListaPedidoItensAdapter : BaseAdapter<TblPedidoItens>
    {
        private readonly IList<TblPedidoItens> _items;
        private readonly Context _context;
        public CarrinhoRepository _CarrinhoRep;

        public ListaPedidoItensAdapter(Context context, IList<TblPedidoItens> items, CarrinhoRepository CarrinhoRep)
        {
            _items = items;
            _context = context;
            _CarrinhoRep = CarrinhoRep;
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
            view = inflater.Inflate(Resource.Layout.linha_pedido_detalhe_item, parent, false);

            LinearLayout rowRoot = view.FindViewById<LinearLayout>(Resource.Id.rowRoot);
            TextView card_pedido_detalhe_item_nome = view.FindViewById<TextView>(Resource.Id.card_pedido_detalhe_item_nome);
            TextView card_pedido_detalhe_item_qtde = view.FindViewById<TextView>(Resource.Id.card_pedido_detalhe_item_qtde);
            TextView card_pedido_detalhe_item_obs = view.FindViewById<TextView>(Resource.Id.card_pedido_detalhe_item_obs);
            TextView card_pedido_detalhe_item_valor = view.FindViewById<TextView>(Resource.Id.card_pedido_detalhe_item_valor);

            if (item.fracionada == 0)
            {
                // Whole-unit items show the name alone at quantity 1 and a "Nx " prefix otherwise.
                // Fractional items always get a three-decimal prefix, e.g. qtde 0.5 gives "0.500x
                // " (separator per culture).
                card_pedido_detalhe_item_nome.Text = item.qtde == 1 ? item.dprodweb : item.qtde.ToString() + "x " + item.dprodweb;
            }
            else
            {
                card_pedido_detalhe_item_nome.Text = item.qtde.ToString("N3") + "x " + item.dprodweb;
            }

            IList<TblPedidoItensPartes> itensPartes = _CarrinhoRep.GetItemPartes(item.id_pedido_item);
            IList<TblPedidoItensAdicionais> itensAdicionais = _CarrinhoRep.GetItemAdicionais(item.id_pedido_item);
            List<TblPedidoItensOpcoesEVNODOR> itensOpcoes = new List<TblPedidoItensOpcoesEVNODOR>();
            itensOpcoes = _CarrinhoRep.GetItemOpcoes(item.id_pedido_item);
            // With no parts, add-ons or options, the description is shown as plain text and the
            // total is unit price times quantity.
            if (itensPartes.Count == 0 && itensAdicionais.Count == 0 && itensOpcoes.Count == 0)
            {
                card_pedido_detalhe_item_qtde.Text = item.descricao;
                card_pedido_detalhe_item_valor.Text = (item.preco_venda * item.qtde).ToString("C2");
            }
            else
            {
                string html = item.descricao;
                // Worked example: preco_venda 30 with parts priced 25 and 35 gives a base of 35.
                // Two add-ons with qtde 1 and preco_venda 4 raise it to 43. Item qtde 2 then shows
                // 86 as currency.
                double valorFinal = item.preco_venda;
                foreach (TblPedidoItensPartes parte in itensPartes)
                {
                    html += "<br/>+ Parte: " + parte.dprodweb;
                    // The base is the greatest of the item price and the parts' prices. It is not
                    // cumulative across parts.
                    valorFinal = (parte.preco_venda > valorFinal) ? parte.preco_venda : valorFinal;
                }
                foreach (TblPedidoItensAdicionais adicional in itensAdicionais)
                {
                    // Each add-on contributes its own quantity times its price to the unit price,
                    // before the item quantity is applied.
                    html += "<br/>+ " + adicional.qtde.ToString() + "x " + adicional.dadicional;
                    valorFinal += (adicional.qtde * adicional.preco_venda);
                }
                foreach (TblPedidoItensOpcoesEVNODOR opcao in itensOpcoes)
                {
                    // Options add text only and never change the price.
                    html += "<br/>" + opcao.dopcao;
                }
                card_pedido_detalhe_item_qtde.TextFormatted = Html.FromHtml(html);
                card_pedido_detalhe_item_valor.Text = (valorFinal * item.qtde).ToString("C2");
            }

            // An empty or null observation hides the note view. Otherwise its text is set and the
            // view keeps the layout's visibility.
            if (item.observacao != "" && item.observacao != null)
            {
                card_pedido_detalhe_item_obs.Text = item.observacao;
            }
            else
            {
                card_pedido_detalhe_item_obs.Visibility = ViewStates.Gone;
            }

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
