/*
 * Renders the items of a shopping list and lets the user change quantities or remove items from
 * each row. Each row shows a photo, the name, the quantity or weight, the line total, the first
 * option and the note. Every row gets a ListaCompraItemVh that wires its plus, minus and remove
 * buttons back to UpdateQtde and ShowDialogRemoverItem with the row's position. Quantity changes
 * mutate the item in place, rewrite that row's labels and pass the item to the hosting
 * ListasCompraItensActivity. Removals reach the same activity after a confirmation dialog.
 * UpdateItems only swaps the references and does not notify the list view.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Com.Bumptech.Glide;
using RaltaTor.Activities;
using RaltaTor.Models;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace RaltaTor.Adapters
{
    class ListaListasCompraItensAdapter : BaseAdapter<TblPedidoItens>
    {
        IList<TblPedidoItens> _items;
        /// <summary>
        /// Options belong to items through id_pedido_item; several options may share one item.
        /// </summary>
        IList<TblPedidoItensOpcoesEVNODOR> _opcoes;
        EVNODORPeriodoEspecial _periodo_especial;
        /// <summary>
        /// Both UpdateQtde and ShowDialogRemoverItem cast this to ListasCompraItensActivity, so any
        /// other context throws InvalidCastException when they run.
        /// </summary>
        Context _context;

        public ListaListasCompraItensAdapter(Context context, IList<TblPedidoItens> items, IList<TblPedidoItensOpcoesEVNODOR> opcoes, EVNODORPeriodoEspecial periodo_especial)
        {
            _items = items;
            _context = context;
            _opcoes = opcoes;
            _periodo_especial = periodo_especial;
        }

        public void UpdateItems(IList<TblPedidoItens> items, IList<TblPedidoItensOpcoesEVNODOR> opcoes, EVNODORPeriodoEspecial periodo_especial)
        {
            _items = items;
            _opcoes = opcoes;
            _periodo_especial = periodo_especial;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];

            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = new View(_context);

            LayoutInflater inflater = LayoutInflater.FromContext(_context);
            view = inflater.Inflate(Resource.Layout.listaComprasItens, parent, false);

            // A new holder is built on every bind, so its button handlers capture this call's
            // position.
            ListaCompraItemVh viewHolder = new ListaCompraItemVh(view, position, UpdateQtde, ShowDialogRemoverItem);

            // With a photo name, Glide loads the thumbnail asynchronously into the image. Without
            // one, the platform gallery icon is shown in its place.
            if (item.nome_foto != null)
            {
                Glide.With(_context).Load("https://s3-sa-east-1.amazonaws.com/raltator-uploads/products/evnodor-new-layout/thumb/" + item.nome_foto).Into(viewHolder.imgProduto);
                viewHolder.imgProduto.Visibility = ViewStates.Visible;
            }
            else
            {
                viewHolder.imgProduto.SetImageResource(Android.Resource.Drawable.IcMenuGallery);
                viewHolder.imgProduto.Visibility = ViewStates.Visible;
            }
            
            viewHolder.lblDProduto.Text = item.dprodweb;

            // When fracionada is 0, the quantity is shown with default number formatting. For any
            // other value it is shown as a weight with three decimals, e.g. 1.5 becomes "1.500"
            // with the culture's decimal separator.
            viewHolder.lblQtde.Text = item.fracionada == 0 ? "Qtd: " + item.qtde : "Peso: " + item.qtde.ToString("N3");

            double preco;

            preco = item.preco_venda;

            // The line total is unit price times quantity, e.g. 4.50 × 3 = 13.50, shown as
            // currency.
            viewHolder.lblPreco.Text = (preco * item.qtde).ToString("C2");

            // Only the first matching option is displayed; any further options for the same item
            // are not shown.
            var opcoes = _opcoes.Where(x => x.id_pedido_item == item.id_pedido_item).ToList();

            if (opcoes.Count > 0)
            {
                viewHolder.lblDescricao.Text = opcoes[0].dopcao;
                viewHolder.lblDescricao.Visibility = ViewStates.Visible;
            }
            else
                viewHolder.lblDescricao.Visibility = ViewStates.Gone;

            // The note is hidden both when it is null and when it is empty.
            if (item.observacao != "" && item.observacao != null)
            {
                viewHolder.lblObs.Text = item.observacao;
                viewHolder.lblObs.Visibility = ViewStates.Visible;
            }
            else
                viewHolder.lblObs.Visibility = ViewStates.Gone;

            

            return view;
        }

        /// <summary>
        /// Whole-unit items step by 1 and weighed items by 0.1. A step that would reach 0 or below
        /// is ignored, so minus on a quantity of 1 or a weight of 0.1 leaves the row as it is;
        /// removing the item needs the remove button. Labels are rewritten through the holder
        /// rather than by redrawing the list.
        /// </summary>
        public void UpdateQtde(int position, ListaCompraItemVh vh, bool increment)
        {
            var item = _items[position];
            double qtde;

            if (item.fracionada == 0)
            {
                qtde = increment ? item.qtde + 1 : item.qtde - 1;
                if (qtde > 0)
                {
                    vh.lblQtde.Text = "Qtd: " + qtde.ToString("N0");
                    vh.lblPreco.Text = (item.preco_venda * qtde).ToString("C2");
                    // The item in the shared list is changed in place, so a later GetView shows
                    // the new quantity before the activity is told.
                    item.qtde = qtde;
                    ((ListasCompraItensActivity)_context).UpdateItem(item);
                }
            }
            else
            {
                // Rounding to three decimals removes floating-point drift, e.g. 0.3 + 0.1 gives
                // 0.4 rather than 0.40000000000000004.
                qtde = System.Math.Round(increment ? item.qtde + 0.1 : item.qtde - 0.1, 3);
                if (qtde > 0)
                {
                    vh.lblQtde.Text = "Peso: " + qtde.ToString("N3");
                    vh.lblPreco.Text = (item.preco_venda * qtde).ToString("C2");
                    item.qtde = qtde;
                    ((ListasCompraItensActivity)_context).UpdateItem(item);
                }
            }
        }

        /// <summary>
        /// The item is read when the dialog opens and captured by the Remover handler, which passes
        /// it to the activity. Cancel only writes a console line.
        /// </summary>
        public void ShowDialogRemoverItem(int position)
        {
            var item = _items[position];
            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(_context);
            alert.SetTitle("Remover produto?");
            alert.SetMessage("Este produto será removido do seu carrinho de compras.");
            alert.SetNegativeButton("Cancelar", (sender, e) =>
            {
                System.Console.WriteLine("Button clicked");
            });
            alert.SetPositiveButton("Remover", (sender, e) =>
            {
                ((ListasCompraItensActivity)_context).RemoverItem(item);
            });

            alert.Show();
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override TblPedidoItens this[int position]
        {
            get { return _items[position]; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Looks up the row's widgets once and binds the three buttons to the adapter's callbacks.
        /// The quantity callback receives the holder itself so it can rewrite only this row's
        /// labels.
        /// </summary>
        public class ListaCompraItemVh
        {
            public ImageView imgProduto { get; private set; }
            public TextView lblDProduto { get; private set; }
            public TextView lblDescricao { get; private set; }
            public TextView lblObs { get; private set; }
            public TextView lblPreco { get; private set; }
            public TextView lblQtde { get; private set; }
            public ImageView btnMais { get; private set; }
            public ImageView btnMenos { get; private set; }
            public TextView btnRemover { get; private set; }
            public ImageView imgClubeMais { get; private set; }
            public ImageView imgPeriodoEspecial { get; private set; }

            public ListaCompraItemVh(View itemView, int position, Action<int, ListaCompraItemVh, bool> updateQtdeListener, Action<int> btnRemoverListener)
            {
                imgProduto = itemView.FindViewById<ImageView>(Resource.Id.imgProduto);
                lblDProduto = itemView.FindViewById<TextView>(Resource.Id.lblDProduto);
                lblDescricao = itemView.FindViewById<TextView>(Resource.Id.lblDescricao);
                lblObs = itemView.FindViewById<TextView>(Resource.Id.lblObs);
                lblPreco = itemView.FindViewById<TextView>(Resource.Id.lblPreco);
                lblQtde = itemView.FindViewById<TextView>(Resource.Id.lblQtde);
                btnMais = itemView.FindViewById<ImageView>(Resource.Id.btnMais);
                btnMenos = itemView.FindViewById<ImageView>(Resource.Id.btnMenos);
                btnRemover = itemView.FindViewById<TextView>(Resource.Id.btnRemover);
                imgClubeMais = itemView.FindViewById<ImageView>(Resource.Id.imgClubeMais);
                imgPeriodoEspecial = itemView.FindViewById<ImageView>(Resource.Id.imgPeriodoEspecial);

                // Plus and minus share one callback and differ only in the bool flag; position is
                // fixed when the holder is built.
                btnMais.Click += (sender, e) => updateQtdeListener(position, this, true);
                btnMenos.Click += (sender, e) => updateQtdeListener(position, this, false);
                btnRemover.Click += (sender, e) => btnRemoverListener(position);
            }
        }
    }
}
