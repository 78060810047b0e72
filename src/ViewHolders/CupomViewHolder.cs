/*
 * RecyclerView holder that looks up its two TextViews once, when it is created, so a recycled row
 * reuses them without new FindViewById calls.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace RaltaTor.ViewHolders
{
    public class CupomViewHolder : RecyclerView.ViewHolder
    {
        public TextView lblId { get; private set; }

        public TextView lblValue { get; private set; }

        public CupomViewHolder(View itemView) : base(itemView)
        {
            lblId = itemView.FindViewById<TextView>(Resource.Id.lblIdVoucher);
            lblValue = itemView.FindViewById<TextView>(Resource.Id.lblValue);
        }
    }
}
