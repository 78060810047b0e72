/*
 * Lists cart items under a header row where the user chooses between delivery and pickup. Position
 * 0 is always the header, so every item index is its adapter position minus one. That holds both
 * when binding and when the plus and minus buttons call TryUpdateQtde. Quantity changes go through
 * UpdateQtde, which rewrites the row's labels in place, saves the item through CarrinhoRepository
 * and asks the hosting CarrinhoActivity to recompute the total, without notifying the adapter.
 * Removal and the delivery choice are handed out through the OnBtnRemoverClick and
 * OnRadioGroupChanged actions, which the owner assigns.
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
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Com.Bumptech.Glide.Request;
using RaltaTor.Helpers;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;
using Java.Lang;

namespace RaltaTor.Activities
{
    public class RvCarrinhoAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Position 0 gets this type. Every other position uses the base view type, which
        /// OnCreateViewHolder treats as an item.
        /// </summary>
        private static int VIEWTYPE_HEADER = 1;

        protected LayoutInflater mInflater;
        
        /// <summary>
        /// Both actions are read in OnCreateViewHolder and passed to the view holders by value, so
        /// they must be set before the first rows are created. Reassigning them later does not
        /// reach holders already built.
        /// </summary>
        public Action<int> OnRadioGroupChanged;
        public Action<int> OnBtnRemoverClick;

        private Activity mContext;
        private List<TblPedidoItens> mItems;
        private CarrinhoRepository mCarrinhoRep;
        private EVNODORPeriodoEspecial mPeriodoEspecial;

        //Constructor
        public RvCarrinhoAdapter(Activity context, List<TblPedidoItens> items, CarrinhoRepository carrinhoRep, EVNODORPeriodoEspecial periodoEspecial = null)
        {
            mContext = context;
            mItems = items;
            mCarrinhoRep = carrinhoRep;
            mPeriodoEspecial = periodoEspecial;
            mInflater = LayoutInflater.FromContext(context);
        }

        /// <summary>
        /// Swaps the data only; the caller must notify the adapter before rows are rebound.
        /// </summary>
        public void UpdateItems(List<TblPedidoItens> items, EVNODORPeriodoEspecial periodoEspecial)
        {
            mItems = items;
            mPeriodoEspecial = periodoEspecial;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if(viewType == VIEWTYPE_HEADER)
            {
                var v1 = mInflater.Inflate(Resource.Layout.header_rv_carrinho, parent, false);
                return new CarrinhoHeaderVh(v1, OnRadioGroupChanged); 
            }

            var v = mInflater.Inflate(Resource.Layout.item_rv_carrinho, parent, false);
            return new CarrinhoItemVh(v, TryUpdateQtde, OnBtnRemoverClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The header row is left as inflated, since nothing in it depends on the items.
            if(holder is CarrinhoItemVh)
            {
                var vh = holder as CarrinhoItemVh;
                var item = mItems[position - 1]; //-1 header

                #region REGION IMAGEM  
                RequestOptions requestOptions = new RequestOptions();
                // Images are center-cropped first, then given rounded corners with a radius of 10.
                requestOptions = requestOptions.Transforms(new ITransformation[] { new CenterCrop(), new RoundedCorners(10) });
                if (item.nome_foto != null)
                {
                    Glide.With(mContext).Load("https://uploads.example/products/evnodor-new-layout/thumb/" + item.nome_foto).Apply(requestOptions).Into(vh.imgProduto);

                    vh.imgProduto.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Clearing the request keeps an image asked for by a previous row from loading
                    // into this recycled view after the placeholder is set.
                    Glide.With(mContext).Clear(vh.imgProduto);
                    vh.imgProduto.SetImageResource(Android.Resource.Drawable.IcMenuGallery);
                    vh.imgProduto.Visibility = ViewStates.Visible;
                }
                #endregion
                
                #region REGION TEXTOS
                vh.lblDProduto.Text = item.dprodweb;
                // A fracionada of 0 marks a unit item, shown as a plain count. Any other value
                // means a weight with three decimals, so a qtde of 1.25 shows as 1.250 in the
                // current culture's format.
                vh.lblQtde.Text = item.fracionada == 0 ? "Qtd: " + item.qtde.ToString() : "Peso: " + item.qtde.ToString("N3");

                double preco = item.preco_venda;

                // The line total is the unit price times the quantity, in the current culture's
                // currency format. For example, 4.5 × 3 = 13.5 is shown with two decimals.
                vh.lblPreco.Text = (preco * item.qtde).ToString("C2");

                var opcoes = mCarrinhoRep.GetItemOpcoes(item.id_pedido_item);
                // Only the first saved option is shown, even when an item has several.
                if (opcoes.Count > 0)
                {
                    vh.lblDescricao.Text = opcoes[0].dopcao;
                    vh.lblDescricao.Visibility = ViewStates.Visible;
                }
                else
                {
                    vh.lblDescricao.Visibility = ViewStates.Gone;
                }

                if (item.observacao != "" && item.observacao != null)
                {
                    vh.lblObs.Text = item.observacao;
                    vh.lblObs.Visibility = ViewStates.Visible;
                }
                else
                {
                    vh.lblObs.Visibility = ViewStates.Gone;
                }
                #endregion
            }
        }

        // Return the number of items
        public override int ItemCount
        {
            get
            {
                // The header is counted even when the cart is empty, so the list always has at
                // least one row.
                return mItems.Count + 1; //HEADER
            }
        }

        public override int GetItemViewType(int position)
        {
            if(position == 0)
            {   //HEADER
                return VIEWTYPE_HEADER;
            }

            return base.GetItemViewType(position);
        }

        public class CarrinhoHeaderVh : RecyclerView.ViewHolder
        {
            public RadioGroup rgModoEntrega { get; private set; }
            public RadioButton radioDelivery { get; private set; }
            public RadioButton radioRetirada { get; private set; }

            public CarrinhoHeaderVh(View itemView, Action<int> radioClick) : base(itemView)
            {
                RadioGroup rgModoEntrega = itemView.FindViewById<RadioGroup>(Resource.Id.rg_modo_entrega);
                RadioButton radioDelivery = itemView.FindViewById<RadioButton>(Resource.Id.radio_delivery);
                RadioButton radioRetirada = itemView.FindViewById<RadioButton>(Resource.Id.radio_retirada);

                // Each change calls radioClick with 0 when the delivery button is checked and with
                // 1 for any other state, including pickup.
                rgModoEntrega.CheckedChange += (s, e) =>
                {
                    int useRetirada = rgModoEntrega.CheckedRadioButtonId == Resource.Id.radio_delivery ? 0 : 1;
                    radioClick(useRetirada);
                };
            }
        }

        /// <summary>
        /// Only increments are checked against a per-order limit, and only when limite_por_pedido
        /// is set and above zero; the repository supplies how much of that product is already
        /// ordered. With a limit of 3 and 3 already ordered, 3 + 1 &gt; 3 shows the toast and
        /// nothing changes. Decrements always go straight to UpdateQtde.
        /// </summary>
        public void TryUpdateQtde(int position, CarrinhoItemVh vh, bool increment)
        {
            var item = mItems[position - 1]; //Header

            if (increment)
            {
                if(item.limite_por_pedido != null)
                {
                    if(item.limite_por_pedido > 0)
                    {
                        var qtdePedido = mCarrinhoRep.GetProdutoLimitadoQtde(item.id_produto);
                        if((qtdePedido + 1) > item.limite_por_pedido)
                        {
                            Toast.MakeText(mContext, "Quantidade máxima atingida", ToastLength.Short).Show();
                            return;
                        }
                        else
                        {
                            UpdateQtde(item, vh, increment);
                        }
                    }
                    else
                    {
                        UpdateQtde(item, vh, increment);
                    }

                }
                else
                {
                    UpdateQtde(item, vh, increment);
                }
            }
            else
            {
                UpdateQtde(item, vh, increment);
            }
        }

        /// <summary>
        /// Expects mContext to be a CarrinhoActivity, because UpdateTotal is called through that
        /// cast after every save.
        /// </summary>
        public void UpdateQtde(TblPedidoItens item, CarrinhoItemVh vh, bool increment)
        {
            if (item.fracionada == 0)
            {
                // Unit items step by 1, and reaching 0 counts as removal. Decrementing a quantity
                // of 1 clicks the remove button instead of saving 0, and that click reports the
                // position through OnBtnRemoverClick.
                double novaQtde = increment ? (item.qtde + 1) : (item.qtde - 1);

                if (novaQtde > 0)
                {
                    // The labels change first, then the same item object held in mItems is changed
                    // and saved. That keeps the list and the store in agreement without a rebind.
                    vh.lblQtde.Text = "Qtd: " + novaQtde.ToString("N0");
                    vh.lblPreco.Text = (item.preco_venda * novaQtde).ToString("C2");
                    item.qtde = novaQtde;
                    mCarrinhoRep.UpdateItem(item);
                    (mContext as CarrinhoActivity).UpdateTotal();
                }
                else
                {
                    //remove item
                    vh.btnRemover.PerformClick();
                }
            }
            else
            {
                // Weighed items step by 0.1, and any result of 0.1 or less counts as removal. A
                // weight of 0.5 goes down to 0.4, but 0.15 decremented to 0.05 is removed rather
                // than saved.
                double novaQtde = increment ? (item.qtde + 0.1) : (item.qtde - 0.1);

                if (novaQtde > 0.1)
                {
                    vh.lblQtde.Text = "Peso: " + novaQtde.ToString("N3");
                    vh.lblPreco.Text = (item.preco_venda * novaQtde).ToString("C2");
                    item.qtde = novaQtde;
                    mCarrinhoRep.UpdateItem(item);
                    (mContext as CarrinhoActivity).UpdateTotal();
                }
                else
                {
                    //remove item
                    vh.btnRemover.PerformClick();
                }
            }
        }

        /// <summary>
        /// Each of the three button handlers passes LayoutPosition, which includes the header, so
        /// the adapter subtracts one before indexing mItems.
        /// </summary>
        public class CarrinhoItemVh : RecyclerView.ViewHolder
        {
            public ImageView imgProduto { get; private set; }
            public TextView lblDProduto { get; private set; }
            public TextView lblDescricao { get; private set; }
            public TextView lblObs { get; private set; }
            public TextView lblPreco { get; private set; }
            public TextView lblQtde { get; private set; }
            public ImageView btnMais { get; private set; }
            public ImageView btnMenos { get; private set; }
            public TextView btnRemover { get; private set; }

            public ImageView imgClubeMais { get; private set; }
            public ImageView imgPeriodoEspecial { get; private set; }

            public CarrinhoItemVh(View itemView, Action<int, CarrinhoItemVh, bool> updateQtdeListener, Action<int> btnRemoverListener) : base(itemView)
            {
                imgProduto = itemView.FindViewById<ImageView>(Resource.Id.img_prod);
                lblDProduto = itemView.FindViewById<TextView>(Resource.Id.tv_carrinho_item_nome);
                lblDescricao = itemView.FindViewById<TextView>(Resource.Id.tv_carrinho_item_descricao);
                lblObs = itemView.FindViewById<TextView>(Resource.Id.tv_carrinho_item_obs);
                lblPreco = itemView.FindViewById<TextView>(Resource.Id.tv_carrinho_item_preco);
                lblQtde = itemView.FindViewById<TextView>(Resource.Id.tv_carrinho_item_qtde);
                btnMais = itemView.FindViewById<ImageView>(Resource.Id.iv_carrinho_item_mais);
                btnMenos = itemView.FindViewById<ImageView>(Resource.Id.iv_carrinho_item_menos);
                btnRemover = itemView.FindViewById<TextView>(Resource.Id.tv_carrinho_item_remover);

                imgClubeMais = itemView.FindViewById<ImageView>(Resource.Id.img_clube_mais);
                imgPeriodoEspecial = itemView.FindViewById<ImageView>(Resource.Id.img_current_time);

                btnMais.Click += (sender, e) =>
                {
                    updateQtdeListener(LayoutPosition, this, true);
                };
                btnMenos.Click += (sender, e) =>
                {
                    updateQtdeListener(LayoutPosition, this, false);
                };
                btnRemover.Click += (sender, e) =>
                {
                    btnRemoverListener(LayoutPosition);
                };
            }
        }
    }
}
