/*
 * Lists Categorias as home sections. Each row shows the section name and an offer count with a
 * singular or plural noun. Its icon is loaded from the icon path plus nome_icone and tinted white,
 * or, when nome_icone is null, Android's gallery drawable is used untinted. Rows are
 * EVNODORSecaoVh holders, whose clicks reach OnClick and then ItemClick with the position.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Bumptech.Glide;
using RaltaTor.Models;
using Java.Lang;
using View = Android.Views.View;

namespace RaltaTor.Adapters
{
    public class EVNODORSecoesHomeAdapter : RecyclerView.Adapter
    {
        protected LayoutInflater mInflater;
        public Activity mContext;
        public List<Categorias> mListaSecoes;

        public event EventHandler<int> ItemClick;

        public EVNODORSecoesHomeAdapter(Activity context, List<Categorias> listaSecoes)
        {
            mContext = context;
            mListaSecoes = listaSecoes;
            mInflater = LayoutInflater.FromContext(context);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = mInflater.Inflate(Resource.Layout.row_secao_home_evnodor, parent, false);

            return new EVNODORSecaoVh(itemView, OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            EVNODORSecaoVh myHolder = (holder as EVNODORSecaoVh);
            
            // dgrupo fills the view with id product, which the holder exposes as sectionName.
            myHolder.sectionName.Text = mListaSecoes[position].dgrupo;

            // qtde_ofertas is compared as text: "1" gives "1 produto", while "12" or "0" give "12
            // produtos" and "0 produtos".
            myHolder.offerCount.Text = mListaSecoes[position].qtde_ofertas + (mListaSecoes[position].qtde_ofertas == "1" ? " produto" : " produtos");
            
            if (mListaSecoes[position].nome_icone != null)
            {
                // No transform options are applied here, so the icon is loaded at its own shape.
                Glide.With(mContext).Load("https://uploads.example/categories/icones_evnodor/" + mListaSecoes[position].nome_icone).Into(myHolder.imageView);
                // Tints the loaded icon solid white. The fallback branch clears this filter and
                // cancels a load still pending for a recycled holder.
                myHolder.imageView.SetColorFilter(Color.Argb(255, 255, 255, 255));
                myHolder.imageView.Visibility = ViewStates.Visible;
            }
            else
            {
                // Android's gallery icon is the fallback icon when nome_icone is null.
                Glide.With(mContext).Clear(myHolder.imageView);
                myHolder.imageView.ClearColorFilter();
                myHolder.imageView.SetImageResource(Android.Resource.Drawable.IcMenuGallery);
                myHolder.imageView.Visibility = ViewStates.Visible;
            }
        }

        public override int ItemCount
        {
            get
            {
                return mListaSecoes.Count;
            }
        }

        public override int GetItemViewType(int position)
        {
            // Delegating to the base keeps a single view type, 0, for every row.
            return base.GetItemViewType(position);
        }

        public void OnClick(int position)
        {
            // Invoked by the holder's click handler with its LayoutPosition.
            ItemClick?.Invoke(this, position);
        }
    }
}
