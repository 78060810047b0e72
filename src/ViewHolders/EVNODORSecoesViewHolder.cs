/*
 * RecyclerView holder for a row with a title, a description and an image; it wires taps on the
 * image and taps on the whole row to two callbacks that receive the row's position.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace RaltaTor.ViewHolders
{
    public class EVNODORSecoesViewHolder:RecyclerView.ViewHolder
    {
		public TextView lblTitle { get; private set; }
		public TextView lblDescricao { get; private set; }

		public ImageView imgProduto { get; private set; }

		public EVNODORSecoesViewHolder(View itemView, Action<int> listener, Action<int> imgListener) : base(itemView)
		{
			lblTitle = itemView.FindViewById<TextView>(Resource.Id.lblDProduto);
			lblDescricao = itemView.FindViewById<TextView>(Resource.Id.lblDescricao);

			imgProduto = itemView.FindViewById<ImageView>(Resource.Id.imgProduto);

			// LayoutPosition is read when the tap happens, so the callback gets the row's current
			// position even after the holder is reused.
			imgProduto.Click += (sender, e) => imgListener(this.LayoutPosition);
			itemView.Click += (sender, e) => listener(this.LayoutPosition);

		}
	}
}
