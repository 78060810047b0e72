/*
 * RecyclerView holder that finds the loadMoreProgressBar once at creation and exposes it as
 * mProgressBar.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace RaltaTor.ViewHolders
{
    public class LoaderViewHolder : RecyclerView.ViewHolder
    {
        public ProgressBar mProgressBar { get; private set; }

        public LoaderViewHolder(View itemView) : base(itemView)
        {
            mProgressBar = itemView.FindViewById<ProgressBar>(Resource.Id.loadMoreProgressBar);
        }
    }
}
