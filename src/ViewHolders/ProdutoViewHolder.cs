/*
 * RecyclerView holder for a product row: it finds the name, description, price, original price and
 * image views once, then routes taps on the image and taps on the rest of the row to two separate
 * callbacks, each given the row position.
 */
using Android.Views;
using Android.Widget;
using System;
using AndroidX.RecyclerView.Widget;

namespace RaltaTor.ViewHolders
{
    public class ProdutoViewHolder : RecyclerView.ViewHolder
    {
        public TextView lblDProduto { get; private set; }
        public TextView lblDescricao { get; private set; }
        public TextView lblPreco { get; private set; }
        public TextView lblPrecoOriginal { get; private set; }
        public ImageView imgProduto { get; private set; }

        public ProdutoViewHolder(View itemView, Action<int> listener, Action<int> imgListener) : base(itemView)
        {
            lblDProduto = itemView.FindViewById<TextView>(Resource.Id.lblDProduto);
            lblDescricao = itemView.FindViewById<TextView>(Resource.Id.lblDescricao);
            lblPreco = itemView.FindViewById<TextView>(Resource.Id.lblPreco);
            lblPrecoOriginal = itemView.FindViewById<TextView>(Resource.Id.lblPrecoOriginal);
            imgProduto = itemView.FindViewById<ImageView>(Resource.Id.imgProduto);

            imgProduto.Click += (sender, e) =>
            {
                imgListener(this.LayoutPosition);
            };
            // The position is read at tap time through LayoutPosition, so it stays correct after
            // the holder is recycled to show another row.
            itemView.Click += (sender, e) =>
            {
                listener(this.LayoutPosition);
            } ;

        }
    }
}
