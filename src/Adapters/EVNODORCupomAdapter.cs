/*
 * Lists coupons: each EVNODORCuponsModel row shows its voucher id and its value after "R$ ". Rows
 * are inflated into a CupomViewHolder. Binding reads the two text views from holder.ItemView
 * instead of from holder fields.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Bumptech.Glide;
using RaltaTor.Models;
using RaltaTor.ViewHolders;
using Java.Lang;

namespace RaltaTor.Adapters
{
    public class EVNODORCupomAdapter : RecyclerView.Adapter
    {
        protected LayoutInflater mInflater;
        /// <summary>
        /// Keeps only the most recently inflated row; each OnCreateViewHolder call replaces it.
        /// </summary>
        public View itemView;
        public Activity mContext;
        public List<EVNODORCuponsModel> mListaCupons;
        public event EventHandler<int> ItemClick;

        public EVNODORCupomAdapter(Activity context, List<EVNODORCuponsModel> listaCupons)
        {
            mContext = context;
            mListaCupons = listaCupons;
            mInflater = LayoutInflater.FromContext(context);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            itemView = mInflater.Inflate(Resource.Layout.row_cupom, parent, false);

            return new CupomViewHolder(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Both views are looked up again on every bind, so any holder whose ItemView uses the
            // row_cupom layout works here.
            var txtVoucher = holder.ItemView.FindViewById<TextView>(Resource.Id.txtVoucher);
            var txtValor = holder.ItemView.FindViewById<TextView>(Resource.Id.txtValor);

            txtVoucher.Text = mListaCupons[position].id_voucher;
            // The value is joined by string concatenation, not a currency format. Its text is
            // whatever valor converts to.
            txtValor.Text = "R$ " + mListaCupons[position].valor;
        }

        public override int ItemCount
        {
            get
            {
                return mListaCupons.Count;
            }
        }

        public void OnClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }
    }
}
