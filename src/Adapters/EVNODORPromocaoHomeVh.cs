/*
 * Holders for EVNODORProdutosAdapter: one product-row holder shared by all three product layouts,
 * and one for the infinite-scroll loader row. The product holder looks up all its views once. It
 * sends row clicks and wine-sheet button clicks to the adapter's callbacks, passing the position
 * at click time.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Com.Bumptech.Glide.Request;
using RaltaTor.Models;

namespace RaltaTor.Adapters
{
    /// <summary>
    /// The setters are public, so callers can swap a cached view after construction.
    /// </summary>
    public class EVNODORPromocaoHomeVh : RecyclerView.ViewHolder
    {
        public ImageView imageView { get;  set; }
        public TextView product { get; set; }
        public TextView price { get;  set; }
        public TextView originalPrice { get; set; }
        public ImageView imgClubeMais { get; set; }
        public ImageView imgPeriodoEspecial { get; set; }
        public ImageView imgBandeiraVinho { get; set; }
        public Button btnFichaVinho { get; set; }

        /// <summary>
        /// listener receives row clicks; btnFichaVinhoListener receives clicks on the wine-sheet
        /// button. Both are given the holder's LayoutPosition.
        /// </summary>
        public EVNODORPromocaoHomeVh(View itemView, Action<int> listener, Action<int> btnFichaVinhoListener) : base(itemView)
        {
            imageView = itemView.FindViewById<ImageView>(Resource.Id.imageView);
            imgClubeMais = itemView.FindViewById<ImageView>(Resource.Id.imgClubeMais);
            imgPeriodoEspecial = itemView.FindViewById<ImageView>(Resource.Id.imgPeriodoEspecial);
            product = itemView.FindViewById<TextView>(Resource.Id.product);
            price = itemView.FindViewById<TextView>(Resource.Id.price);
            originalPrice = itemView.FindViewById<TextView>(Resource.Id.originalPrice);
            imgBandeiraVinho = itemView.FindViewById<ImageView>(Resource.Id.imgBandeiraVinho);
            btnFichaVinho = itemView.FindViewById<Button>(Resource.Id.btnFichaVinho);
            
            // Attached once per holder, so handlers don't pile up as the holder is rebound to
            // other products.
            itemView.Click += (sender, e) => listener(base.LayoutPosition);

            // FindViewById returns null when the inflated layout lacks the id, so the handler is
            // attached only in layouts that contain the button.
            if(btnFichaVinho != null)
                btnFichaVinho.Click += (sender, e) => btnFichaVinhoListener(base.LayoutPosition);
        }
    }

    //Responsavel pelo Loader
    public class LoaderViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Its visibility is set by the adapter's showLoader flag on each bind of the loader row.
        /// </summary>
        public ProgressBar progressBar { get; private set; }

        public LoaderViewHolder(View itemView) : base(itemView)
        {
            progressBar = itemView.FindViewById<ProgressBar>(Resource.Id.progressBar);
        }
    }
}
