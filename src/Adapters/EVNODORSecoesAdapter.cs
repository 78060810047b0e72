/*
 * Feeds a RecyclerView with category sections, each showing a title, an offer count and an icon,
 * followed by one loader row at the end. ItemCount adds that extra position only when the list is
 * non-empty, and GetItemViewType assigns the loader layout to the last position. Clicks reported
 * by each section holder reach OnClick or OnImgClick and are re-raised as ItemClick or ImgClick
 * with the position. ShowLoading only stores a flag, which the loader row applies the next time it
 * is bound.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using RaltaTor.Models;
using Com.Bumptech.Glide;
using RaltaTor.ViewHolders;
using Android.Graphics;
using Android.Content;

namespace RaltaTor.Adapters
{
    public class EVNODORSecoesAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Read only when the loader row is bound, so changing it takes effect after that row is
        /// rebound.
        /// </summary>
        protected bool showLoader;

        private static int VIEWTYPE_ITEM = 1;
        private static int VIEWTYPE_LOADER = 2;

        protected LayoutInflater mInflater;

        public Activity mContext;
        public string mSubdominio;
        /// <summary>
        /// The caller's list is kept by reference; ItemCount and binding read it directly on each
        /// call.
        /// </summary>
        public List<Categorias> mListaSecoes;

        public event System.EventHandler<int> ItemClick;

        public event System.EventHandler<int> ImgClick;


        public EVNODORSecoesAdapter(Activity context, string subdominio, List<Categorias> listaSecoes)
        {
            mContext = context;
            mSubdominio = subdominio;
            mListaSecoes = listaSecoes;
            mInflater = LayoutInflater.FromContext(context);
        }

        /// <summary>
        /// Loader positions get the spinner layout; every other position gets the section template,
        /// whose holder reports clicks through OnClick and OnImgClick.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == VIEWTYPE_LOADER)
            {
                View view = mInflater.Inflate(Resource.Layout.LayoutLoader, parent, false);
                return new ViewHolders.LoaderViewHolder(view);
            }
            else
            {
                View view = mInflater.Inflate(Resource.Layout.EVNODORSecoesTemplate, parent, false);
                return new EVNODORSecoesViewHolder(view, OnClick, OnImgClick);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The exact holder type, not the position, selects which binding runs.
            if (holder.GetType() == typeof(ViewHolders.LoaderViewHolder))
            {
                ViewHolders.LoaderViewHolder justHolder = holder as ViewHolders.LoaderViewHolder;

                if (showLoader)
                {
                    justHolder.mProgressBar.Visibility = ViewStates.Visible;
                }
                else
                {
                    justHolder.mProgressBar.Visibility = ViewStates.Gone;
                }
            }
            else
            {

                EVNODORSecoesViewHolder vh = holder as EVNODORSecoesViewHolder;

                vh.lblTitle.Text = mListaSecoes[position].dgrupo;
                // qtde_ofertas is text, so only the exact string "1" gives the singular: "1" shows
                // "1 produto", "5" shows "5 produtos".
                vh.lblDescricao.Text = mListaSecoes[position].qtde_ofertas + (mListaSecoes[position].qtde_ofertas == "1" ? " produto" : " produtos");

                if (mListaSecoes[position].nome_icone != null)
                {
                    // The icon name is appended to a fixed base address and loaded by Glide, then
                    // tinted solid white with full alpha.
                    Glide.With(mContext).Load("https://raltator-uploads.example/categories/icones_evnodor/" + mListaSecoes[position].nome_icone).Into(vh.imgProduto);

                    vh.imgProduto.SetColorFilter(Color.Argb(255, 255, 255, 255));
                    vh.imgProduto.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Clearing the Glide request stops a pending load from an earlier bound row;
                    // the tint is removed too, so the gallery placeholder shows in its own colors.
                    Glide.With(mContext).Clear(vh.imgProduto);
                    vh.imgProduto.ClearColorFilter();
                    vh.imgProduto.SetImageResource(Android.Resource.Drawable.IcMenuGallery);
                    vh.imgProduto.Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Example: 3 sections give 4 positions, the last being the loader; a null or empty list
        /// gives 0, so not even the loader row appears.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                if (mListaSecoes != null && mListaSecoes.Count != 0)
                {
                    return mListaSecoes.Count + 1;
                }
                else
                    return 0;
            }
        }

        public override int GetItemViewType(int position)
        {
            // With 3 sections, ItemCount is 4, so positions 0 to 2 are sections and position 3 is
            // the loader; position 0 is always a section.
            return (position == 0 || position != ItemCount - 1) ? VIEWTYPE_ITEM : VIEWTYPE_LOADER;
        }

        public void OnClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }

        public void OnImgClick(int position)
        {
            ImgClick?.Invoke(this, position);
        }

        public void ShowLoading(bool status)
        {
            // Only stores the flag; no change notification is sent from here.
            showLoader = status;
        }
    }
}
