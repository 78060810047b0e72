/*
 * A product list adapter with three row layouts, chosen by mRowType. Every row type except 0
 * appends one trailing loader row after the products. That row's progress bar follows the flag set
 * by ShowLoading the next time it is bound. Each product bind sets the name, a price or an
 * unavailable notice, an optional struck-through original price with the clube image, and an
 * optional special-period banner. Row type 1 also gets a country flag and a wine-sheet button.
 * Clicks on the row and on that button travel through EVNODORPromocaoHomeVh into ItemClick and
 * FichaVinhoClick with the clicked position.
 */
using System;
using System.Collections.Generic;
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
    public class EVNODORProdutosAdapter : RecyclerView.Adapter
    {
        protected LayoutInflater mInflater;
        /// <summary>
        /// Read only when the loader row is bound. Changing it has no visible effect until that row
        /// is bound again.
        /// </summary>
        protected bool showLoader;
        //Tipo de linha: 0 lista horizontal, 1 ofertas imperdiveis, demais valores grid padrão
        public int mRowType;
        public Activity mContext;
        public List<EVNODORProdutos>mListaPromocoes;
        /// <summary>
        /// Optional: when null, no special-period banner is loaded, even for products flagged
        /// periodo_especial.
        /// </summary>
        public EVNODORPeriodoEspecial mPeriodoEspecial;

        public event EventHandler<int> ItemClick;
        public event EventHandler<int> FichaVinhoClick;

        public EVNODORProdutosAdapter(Activity context, List<EVNODORProdutos> listaPromocoes, int rowType, EVNODORPeriodoEspecial periodoEspecial = null)
        {
            mContext = context;
            mListaPromocoes = listaPromocoes;
            mInflater = LayoutInflater.FromContext(context);
            mRowType = rowType;
            mPeriodoEspecial = periodoEspecial;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView;

            // The loader type comes from GetItemViewType and only ever marks the last row for
            // positive row types.
            if (viewType == VIEWTYPE_LOADER)
            {
                itemView = mInflater.Inflate(Resource.Layout.row_loader_infinite_scroll, parent, false);

                return new LoaderViewHolder(itemView);
            }
            
            // All three layouts share one holder class. Views missing from a layout come back as
            // null from FindViewById, which is why the holder null-checks the wine-sheet button.
            if (mRowType == 0)
            {
                itemView = mInflater.Inflate(Resource.Layout.row_list_hori_evnodor, parent, false);
            }
            else if (mRowType == 1)
            {
                itemView = mInflater.Inflate(Resource.Layout.row_imperdiveis_evnodor, parent, false);
            }
            else
            {
                itemView = mInflater.Inflate(Resource.Layout.row_produtos_evnodor, parent, false);
            }

            return new EVNODORPromocaoHomeVh(itemView, OnClick, OnFichaVinhoClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // An exact type comparison picks the loader branch; any other holder is treated as a
            // product row.
            if (holder.GetType() == typeof(LoaderViewHolder))
            {
                var myLoaderHolder = (holder as LoaderViewHolder);

                if (showLoader)
                {
                    myLoaderHolder.progressBar.Visibility = ViewStates.Visible;
                }
                else
                {
                    myLoaderHolder.progressBar.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                EVNODORPromocaoHomeVh myitemsVh = (holder as EVNODORPromocaoHomeVh);
                
                // Product positions index the list directly. This holds because the loader row
                // sits at index Count, past the last product.
                myitemsVh.product.Text = mListaPromocoes[position].product;

                // Zero or negative stock shows "Indisponível" in red and hides the original price
                // and the clube image, whatever the discount.
                if(mListaPromocoes[position].estoque_atual <= 0)
                {
                    myitemsVh.price.SetTextColor(Color.ParseColor("#BA071E"));
                    myitemsVh.price.Text = "Indisponível";
                    myitemsVh.originalPrice.Visibility = ViewStates.Gone;
                    myitemsVh.imgClubeMais.Visibility = ViewStates.Gone;
                } 
                else
                {
                    myitemsVh.price.SetTextColor(Color.ParseColor("#8E8E93"));

                    // When the prices differ, for example originalPrice 59.90 and price 49.90, the
                    // row shows "De R$ 59,90" struck through and "por R$ 49,90" (under pt-BR). The
                    // clube image is also shown. "C2" uses the current culture's currency format.
                    if (mListaPromocoes[position].price != mListaPromocoes[position].originalPrice)
                    {
                        myitemsVh.originalPrice.Text = "De " + mListaPromocoes[position].originalPrice.ToString("C2");
                        // Assigning PaintFlags replaces any flags the view already had, leaving
                        // strike-through as the only one.
                        myitemsVh.originalPrice.PaintFlags = Android.Graphics.PaintFlags.StrikeThruText;
                        myitemsVh.originalPrice.Visibility = ViewStates.Visible;
                        myitemsVh.price.Text = "por " + mListaPromocoes[position].price.ToString("C2");

                        myitemsVh.imgClubeMais.Visibility = ViewStates.Visible;

                        RequestOptions options = new RequestOptions();
                        options = options.Transforms(new CenterCrop(), new RoundedCorners(20));

                        Glide.With(mContext).Load("https://uploads.example/evnodor_periodos_especiais/clube_mais.jpg").Apply(options).Into(myitemsVh.imgClubeMais);
                    }
                    else
                    {
                        // With equal prices, only the formatted price shows; the original price
                        // and the clube image are hidden.
                        myitemsVh.price.Text = mListaPromocoes[position].price.ToString("C2");
                        myitemsVh.originalPrice.Visibility = ViewStates.Gone;
                        myitemsVh.imgClubeMais.Visibility = ViewStates.Gone;
                    }

                    
                }

                // Only a value of exactly 1 counts as a special-period product. The banner address
                // comes from the mPeriodoEspecial passed to the constructor.
                if (mListaPromocoes[position].periodo_especial == 1)
                {
                    RequestOptions options = new RequestOptions();
                    options = options.Transforms(new CenterCrop(), new RoundedCorners(20));

                    if(mPeriodoEspecial != null)
                    {
                        myitemsVh.imgPeriodoEspecial.Visibility = ViewStates.Visible;
                        Glide.With(mContext).Load(mPeriodoEspecial.banner_url).Apply(options).Into(myitemsVh.imgPeriodoEspecial);
                    }
                    
                }
                else
                {
                    myitemsVh.imgPeriodoEspecial.Visibility = ViewStates.Gone;
                }

                // FitCenter keeps the whole product thumbnail visible without cropping, unlike the
                // rounded center crop used for the banners.
                if (mListaPromocoes[position].image != null)
                {
                    RequestOptions options = new RequestOptions();
                    options = options.Transforms(new FitCenter());

                    Glide.With(mContext).Load("https://uploads.example/products/evnodor-new-layout/thumb/" + mListaPromocoes[position].image).Apply(options).Into(myitemsVh.imageView);
                    myitemsVh.imageView.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Android's gallery icon is used as the fallback image when the product
                    // has no image; a load still pending for the recycled holder is cancelled first.
                    Glide.With(mContext).Clear(myitemsVh.imageView);
                    myitemsVh.imageView.SetImageResource(Android.Resource.Drawable.IcMenuGallery);
                    myitemsVh.imageView.Visibility = ViewStates.Visible;
                }


                // Only the type-1 layout binds the flag and the wine-sheet button. The flag file
                // is the sommelier's dpais plus ".png".
                if(mRowType == 1)
                {
                    if (mListaPromocoes[position].sommelier != null)
                    {
                        Glide.With(mContext).Load("https://uploads.example/bandeiras_vinhos/" + mListaPromocoes[position].sommelier.dpais + ".png").Into(myitemsVh.imgBandeiraVinho);
                        myitemsVh.imgBandeiraVinho.Visibility = ViewStates.Visible;

                        myitemsVh.btnFichaVinho.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        myitemsVh.imgBandeiraVinho.Visibility = ViewStates.Gone;
                        myitemsVh.btnFichaVinho.Visibility = ViewStates.Gone;
                    }
                        
                }
            }
        }

        /// <summary>
        /// With row type 2 and 10 products, the count is 11, and the last row is the loader. With
        /// row type 0 it is 10. A null or empty list gives 0 for any type, so no loader is shown.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                if (mListaPromocoes != null && mListaPromocoes.Count > 0)
                {
                    if(mRowType != 0)
                    {
                        return mListaPromocoes.Count + 1;
                    }
                    else
                    {
                        return mListaPromocoes.Count;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Maps positions to view types. For positive row types, the last position is the loader
        /// and every other position is a product. With row type 0, every position is a product.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (mRowType > 0)
            {
                if (position == 0)
                {
                    return VIEWTYPE_ITEM;
                }

                if (position == ItemCount - 1)
                {
                    return VIEWTYPE_LOADER;
                }
            }

            return VIEWTYPE_ITEM;
        }

        public void OnClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }

        /// <summary>
        /// Raised by the wine-sheet button's click with that row's position.
        /// </summary>
        public void OnFichaVinhoClick(int position)
        {
            FichaVinhoClick?.Invoke(this, position);
        }

        
        /// <summary>
        /// Only stores the flag. The progress bar changes when the loader row is bound again, for
        /// example after a NotifyItemChanged on the last position.
        /// </summary>
        public void ShowLoading(bool status)
        {
            showLoader = status;
        }

        /// <summary>
        /// Only the distinctness of these two values matters; they are compared against the
        /// viewType RecyclerView passes back.
        /// </summary>
        private static int VIEWTYPE_ITEM = 1;
        private static int VIEWTYPE_LOADER = 2;
    }
}
