/*
 * A horizontal RecyclerView of promotional banners, one CapasPromocionais per row. Each row's
 * image is loaded with Glide from a fixed upload path plus the item's nome_foto, then
 * center-cropped and given rounded corners. The row bound at the last position also gets a right
 * margin on its root layout.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using RaltaTor.Models;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Request;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Load.Resource.Bitmap;

namespace RaltaTor.Adapters
{
    public class EVNODORCapasAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Holds the row's root layout and image, looked up once per inflated row so each bind
        /// skips the FindViewById calls.
        /// </summary>
        public class CapaEVNODORVh : RecyclerView.ViewHolder
        {
            public LinearLayout rootLayout { get; private set; }
            public ImageView imageView { get; private set; } 
            
            public CapaEVNODORVh(View itemView) : base(itemView)
            {
                rootLayout = itemView.FindViewById<LinearLayout>(Resource.Id.rootLayout);
                imageView = itemView.FindViewById<ImageView>(Resource.Id.imageView);
            }
        }

        protected LayoutInflater mInflater;
        public Activity mContext;
        public List<CapasPromocionais> mListaCapas;

        public EVNODORCapasAdapter(Activity context, List<CapasPromocionais> listaCapas)
        {
            mContext = context;
            mListaCapas = listaCapas;
            mInflater = LayoutInflater.FromContext(context);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = mInflater.Inflate(Resource.Layout.row_banner_evnodor, parent, false);

            return new CapaEVNODORVh(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            CapaEVNODORVh myHolder = (holder as CapaEVNODORVh);
            
            // Only the last position qualifies: with 5 banners, position 4 gets a RightMargin of
            // 30. Layout margins are in pixels. The cast works because the row is a direct child
            // of the RecyclerView.
            if(position == mListaCapas.Count - 1)
            {
                var lp = (RecyclerView.LayoutParams)myHolder.rootLayout.LayoutParameters;
                lp.RightMargin = 30;
                myHolder.rootLayout.LayoutParameters = lp;
            }
            
            RequestOptions options = new RequestOptions();
            // The order of the transforms matters: the image is cropped to the view first, then
            // its corners are rounded with a radius of 20 pixels.
            options = options.Transforms(new CenterCrop(), new RoundedCorners(20));

            // The address is built by plain concatenation, so nome_foto is appended exactly as
            // stored.
            Glide.With(mContext).Load("https://uploads.example/carousel-evnodor/" + mListaCapas[position].nome_foto).Apply(options).Into(myHolder.imageView);
        }

        public override int ItemCount
        {
            get
            {
                // The count is read live from the list the caller passed in, which is kept by
                // reference.
                return mListaCapas.Count;
            }
        }
    }
}
