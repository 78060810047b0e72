/*
 * A RecyclerView adapter for the card brands inside one payment group, nested in each row of
 * EVNODORFormasPagtoAdapter. Each FormasPagto row shows a brand image, loaded from the card-brand
 * path plus nome_img and fit without cropping, and a title. The title is the brand name,
 * dbandeira, except for payment type 2 with brand id "5" or "6". Those two show an installment
 * notice instead.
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
    public class RvFormaPagtoAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Caches the brand image and title views, looked up once per inflated row.
        /// </summary>
        public class FormaPagtoVh : RecyclerView.ViewHolder
        {
            public ImageView imageview { get; private set; }
            public TextView title { get; private set; }

            public FormaPagtoVh(View itemView) : base(itemView)
            {
                imageview = itemView.FindViewById<ImageView>(Resource.Id.imageview);
                title = itemView.FindViewById<TextView>(Resource.Id.title);
            }
        }

        protected LayoutInflater mInflater;
        private Context mContext;
        /// <summary>
        /// Kept by reference, so it reflects whatever list the parent row passed in.
        /// </summary>
        private List<FormasPagto> mItems;

        public RvFormaPagtoAdapter(Context context, List<FormasPagto> items)
        {
            mContext = context;
            mItems = items;
            mInflater = LayoutInflater.FromContext(context);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = mInflater.Inflate(Resource.Layout.row_formas_pagto, parent, false);

            return new FormaPagtoVh(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Every row is created as FormaPagtoVh, so this check matches on every bind.
            if(holder is FormaPagtoVh)
            {
                FormaPagtoVh myHolder = (holder as FormaPagtoVh);
                var item = mItems[position];

                RequestOptions options = new RequestOptions();
                options = options.Transforms(new FitCenter());

                Glide.With(mContext).Load("https://uploads.example/bandeiras_cartoes/" + item.nome_img).Apply(options).Into(myHolder.imageview);

                // tipo_pagto 2 with brand "5" shows the installment notice. tipo_pagto 2 with
                // brand "3", or tipo_pagto 1 with brand "5", shows dbandeira.
                if (item.tipo_pagto == 2)
                {
                    // The brand ids are strings and compared by value, so "5" matches but "05"
                    // does not.
                    if (item.id_bandeira_cartao == "5" || item.id_bandeira_cartao == "6")
                    {
                        myHolder.title.Text = "Até em 3x sem juros - solicite no momento da entrega";
                    }
                    else
                    {
                        myHolder.title.Text = item.dbandeira;
                    }
                }
                else
                {
                    myHolder.title.Text = item.dbandeira;
                }
            }
        }

        public override int ItemCount
        {
            get
            {
                return mItems.Count;
            }
        }

        public override int GetItemViewType(int position)
        {
            // Delegating to the base keeps one view type, 0, for every row.
            return base.GetItemViewType(position);
        }
    }
}
