/*
 * Renders the items of one placed order. Each row shows a thumbnail loaded with Glide, or a stock
 * gallery icon when there is no photo. It also shows the product name, the quantity with the line
 * total, and an HTML note joining the item's options with its free-text observation. Options come
 * from one shared list for the whole order. GetView filters that list per row by id_pedido_item.
 */
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;

namespace RaltaTor.Adapters
{
    class ListaPedidoDetalheItensAdapter : BaseAdapter<TblPedidoItens>
    {
        private readonly IList<TblPedidoItens> _items;
        private readonly IList<TblPedidoItensOpcoesEVNODOR> _opcoes;
        private readonly EVNODORPeriodoEspecial _periodo_especial;
        private readonly Context _context;

        public ListaPedidoDetalheItensAdapter(Context context, IList<TblPedidoItens> items, IList<TblPedidoItensOpcoesEVNODOR> opcoes, EVNODORPeriodoEspecial periodo_especial)
        {
            _context = context;
            _items = items;
            _opcoes = opcoes;
            _periodo_especial = periodo_especial;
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

            ImageView card_pedido_detalhe_item_imagem = view.FindViewById<ImageView>(Resource.Id.card_pedido_detalhe_item_imagem);
            TextView card_pedido_detalhe_item_nome = view.FindViewById<TextView>(Resource.Id.card_pedido_detalhe_item_nome);
            TextView card_pedido_detalhe_item_qtde = view.FindViewById<TextView>(Resource.Id.card_pedido_detalhe_item_qtde);
            TextView card_pedido_detalhe_item_obs = view.FindViewById<TextView>(Resource.Id.card_pedido_detalhe_item_obs);
            ImageView card_pedido_detalhe_off_semana = view.FindViewById<ImageView>(Resource.Id.card_pedido_detalhe_off_semana);
            ImageView card_pedido_detalhe_off_periodo = view.FindViewById<ImageView>(Resource.Id.card_pedido_detalhe_off_periodo);

            // Without nome_foto, the framework gallery icon fills the slot, so the image view is
            // visible in both branches.
            if (item.nome_foto != null)
            {
                Com.Bumptech.Glide.Glide.With(_context).Load("https://uploads.example/products/thumb/" + item.nome_foto).Into(card_pedido_detalhe_item_imagem);
                card_pedido_detalhe_item_imagem.Visibility = ViewStates.Visible;
            }
            else
            {
                card_pedido_detalhe_item_imagem.SetImageResource(Android.Resource.Drawable.IcMenuGallery);
                card_pedido_detalhe_item_imagem.Visibility = ViewStates.Visible;

            }
            card_pedido_detalhe_item_nome.Text = item.dprodweb;

            // Whole-unit items (fracionada 0) show the quantity with no decimals, fractional ones
            // with three. For example, qtde 1.25 and preco_venda 8 show 1.250 (separator per
            // culture) and a total of 10.00 as currency.
            card_pedido_detalhe_item_qtde.Text = "Quantidade " + (item.fracionada == 0 ? item.qtde.ToString("N0") : item.qtde.ToString("N3")) + " - " + (item.preco_venda * item.qtde).ToString("C2");

            // Scans the full option list for every row, so the work grows with items times
            // options.
            List<TblPedidoItensOpcoesEVNODOR> opcoesItem = _opcoes.Where(x => x.id_pedido_item == item.id_pedido_item).ToList();
            // The note appears when there is a non-empty observation or at least one option.
            if ((item.observacao != "" && item.observacao != null) || (opcoesItem.Count > 0))
            {
                string textoObs = "";
                // Options are joined with no separator between them. A single <br/> then separates
                // the options from the observation.
                foreach (TblPedidoItensOpcoesEVNODOR opcao in opcoesItem)
                {
                    textoObs += opcao.dopcao;
                }
                if (textoObs != "")
                {
                    textoObs += "<br/>";
                }
                // Appending a null observation adds nothing, because string concatenation treats
                // null as empty.
                textoObs += item.observacao;
                // Html.FromHtml turns the <br/> into a line break. Any markup inside option or
                // observation text is interpreted as well.
                card_pedido_detalhe_item_obs.TextFormatted = Html.FromHtml(textoObs);
                card_pedido_detalhe_item_obs.Visibility = ViewStates.Visible;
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
