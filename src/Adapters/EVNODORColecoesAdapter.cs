/*
 * Binds EVNODORColecoes items into rows with a title and a rounded, center-cropped image. Where
 * the image comes from depends on the item's ordem. Clicks flow from ColecaoViewHolder's listener
 * into the adapter's OnClick. OnClick raises ItemClick with the clicked position.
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
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Com.Bumptech.Glide.Request;
using RaltaTor.Models;
using Java.Lang;
using View = Android.Views.View;

namespace RaltaTor.Adapters
{
    public class EVNODORColecoesAdapter : RecyclerView.Adapter
    {
        protected LayoutInflater mInflater;
        /// <summary>
        /// Keeps only the most recently inflated row; each OnCreateViewHolder call overwrites it.
        /// </summary>
        public View itemView;
        public Activity mContext;
        public List<EVNODORColecoes> mListaColecoes;
        /// <summary>
        /// Subscribers receive the adapter position of the clicked row. With no subscribers, the
        /// null-conditional call does nothing.
        /// </summary>
        public event EventHandler<int> ItemClick;

        public EVNODORColecoesAdapter(Activity context, List<EVNODORColecoes> listaColecoes)
        {
            mContext = context;
            mListaColecoes = listaColecoes;
            mInflater = LayoutInflater.FromContext(context);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            itemView = mInflater.Inflate(Resource.Layout.row_colecoes_home_evnodor, parent, false);

            // OnClick is passed as an Action<int>. This is what routes the holder's clicks to
            // ItemClick.
            return new ColecaoViewHolder(itemView, OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ColecaoViewHolder myHolder = (holder as ColecaoViewHolder);
            
            myHolder.title.Text = mListaColecoes[position].dcolecao;

            RequestOptions options = new RequestOptions();
            options = options.Transforms(new CenterCrop(), new RoundedCorners(16));

            // An ordem of -1 or 0 loads nome_foto as it stands, as a complete address. Any other
            // value, such as 3, loads it under the collections upload path.
            if (mListaColecoes[position].ordem == -1 || mListaColecoes[position].ordem == 0)
            {
                Glide.With(mContext).Load(mListaColecoes[position].nome_foto).Apply(options).Into(myHolder.imageView);
            }
            else
            {
                Glide.With(mContext).Load("https://uploads.example/colecoes-evnodor/" + mListaColecoes[position].nome_foto).Apply(options).Into(myHolder.imageView);
            }
        }

        public override int ItemCount
        {
            get
            {
                return mListaColecoes.Count;
            }
        }

        public void OnClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }
    }

    /// <summary>
    /// Row holder for collections. It caches the image and title views and reports clicks through
    /// the listener given at construction.
    /// </summary>
    public class ColecaoViewHolder : RecyclerView.ViewHolder
    {
        public ImageView imageView { get; private set; }
        public TextView title { get; private set; }

        public ColecaoViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            imageView = itemView.FindViewById<ImageView>(Resource.Id.imageView);
            title = itemView.FindViewById<TextView>(Resource.Id.title);

            // The handler is attached once, in the constructor, so handlers don't stack across
            // rebinds. It reads LayoutPosition at click time, so a recycled holder reports the row
            // it currently shows.
            itemView.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }
}
