/*
 * Feeds a RecyclerView with one row per subsection, plus a trailing loader row whenever the list
 * is not empty. The loader's spinner follows a flag set by ShowLoading. OnCreateViewHolder and
 * OnBindViewHolder branch on the view type that GetItemViewType picks, and that method puts the
 * loader at the last position. Item rows show the subsection name, a product count and an icon
 * loaded with Glide. Taps travel from the view holder back through OnClick and OnImgClick into the
 * ItemClick and ImgClick events.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Com.Bumptech.Glide.Request;
using RaltaTor.Models;
using RaltaTor.ViewHolders;
using Java.Lang;

namespace RaltaTor.Activities
{
    public class EVNODORSubsecoesAdapter : RecyclerView.Adapter
    {
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> ImgClick;
        protected bool showLoader;

        protected LayoutInflater mInflater;
        public Activity mContext;
        public string mSubdominio;
        public List<Subcategorias> mListaSubsecoes;
        private static int VIEWTYPE_ITEM = 1;
        private static int VIEWTYPE_LOADER = 2;

        public EVNODORSubsecoesAdapter(Activity context, string subdominio, List<Subcategorias> listaSubsecoes)
        {
            mContext = context;
            mSubdominio = subdominio;
            mListaSubsecoes = listaSubsecoes;
            mInflater = LayoutInflater.FromContext(context);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == VIEWTYPE_LOADER)
            {
                View vloader = mInflater.Inflate(Resource.Layout.loader, parent, false);
                LoaderViewHolder LoaderVH = new LoaderViewHolder(vloader);
                return LoaderVH;
            }
            else
            {
                View v = mInflater.Inflate(Resource.Layout.item_todos_os_produtos, parent, false);
                EVNODORSecoesViewHolder VH = new EVNODORSecoesViewHolder(v, OnClick, OnImgClick);

                return VH;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The footer has no data of its own: it only mirrors showLoader. It returns before the
            // list is indexed, because its position equals the list count and would be out of
            // range.
            if (holder.GetType() == typeof(LoaderViewHolder))
            {
                var loadingViewHolder = holder as LoaderViewHolder;
                if (showLoader)
                {
                    loadingViewHolder.mProgressBar.Visibility = ViewStates.Visible;
                }
                else
                {
                    loadingViewHolder.mProgressBar.Visibility = ViewStates.Gone;
                }
                return;
            }

            var vh = holder as EVNODORSecoesViewHolder;

            vh.lblTitle.Text = mListaSubsecoes[position].dsubgrupo;
            // Only a count of exactly 1 takes the singular, so 1 reads as "1 produto" and 0 reads
            // as "0 produtos".
            vh.lblDescricao.Text = mListaSubsecoes[position].qtde_produtos.ToString() + (mListaSubsecoes[position].qtde_produtos == 1 ? " produto" : " produtos");

            if (mListaSubsecoes[position].nome_icone != null)
            {
                // The icon name is appended to a fixed upload path, and the image gets an opaque
                // white colour filter.
                Glide.With(mContext).Load("https://uploads.example/subcategories/icones_evnodor/" + mListaSubsecoes[position].nome_icone).Into(vh.imgProduto);
                vh.imgProduto.SetColorFilter(Color.Argb(255,255,255,255));
                vh.imgProduto.Visibility = ViewStates.Visible;
            }
            else
            {
                // Clearing the request stops an icon requested for an earlier row from landing in
                // this recycled view. Dropping the filter lets the placeholder keep its own
                // colours.
                Glide.With(mContext).Clear(vh.imgProduto);
                vh.imgProduto.ClearColorFilter();
                vh.imgProduto.SetImageResource(Android.Resource.Drawable.IcMenuGallery);
                vh.imgProduto.Visibility = ViewStates.Visible;
            }
        }

        // Return the number of items
        public override int ItemCount
        {
            get
            {
                // A null or empty list yields no rows at all, not even the loader. Otherwise the
                // loader adds one row, so 3 subsections give 4 rows: positions 0 to 2 are items
                // and 3 is the loader.
                if (mListaSubsecoes == null)
                    return 0;
                else
                    if (mListaSubsecoes.Count == 0)
                    return 0;

                return mListaSubsecoes.Count + 1;
            }
        }

        public override int GetItemViewType(int position)
        {
            // Position 0 is never the loader. With two subsections ItemCount is 3, and only
            // position 2 gets VIEWTYPE_LOADER.
            if (position != 0 && position == ItemCount - 1)
            {   //FOOTER
                return VIEWTYPE_LOADER;
            }
            else
            {   //ITEM
                return VIEWTYPE_ITEM;
            }
        }

        /// <summary>
        /// Passed to each item view holder in OnCreateViewHolder. It raises ItemClick with the row
        /// position only when something has subscribed.
        /// </summary>
        public void OnClick(int position)
        {
            if (ItemClick != null)
                ItemClick(this, position);
        }

        public void OnImgClick(int position)
        {
            if (ImgClick != null)
                ImgClick(this, position);
        }

        /// <summary>
        /// Only stores the flag, which is read when the footer is bound. The caller must get the
        /// footer rebound, for instance by notifying the adapter, before the spinner changes.
        /// </summary>
        public void ShowLoading(bool status)
        {
            showLoader = status;
        }
    }
}
