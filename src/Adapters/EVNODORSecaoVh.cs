/*
 * Row holder for home sections. It caches the icon and two text views once. It sends each row
 * click, with the row's position at click time, to the listener supplied by
 * EVNODORSecoesHomeAdapter.
 */
using System;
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
    /// <summary>
    /// Section row holder: the section name and the offer count, in the views with ids product and
    /// price.
    /// </summary>
    public class EVNODORSecaoVh : RecyclerView.ViewHolder
    {
        public ImageView imageView { get; set; }
        public TextView sectionName { get; set; }
        public TextView offerCount { get; set; }

        public EVNODORSecaoVh(View itemView, Action<int> listener) : base(itemView)
        {
            imageView = itemView.FindViewById<ImageView>(Resource.Id.imageView);
            sectionName = itemView.FindViewById<TextView>(Resource.Id.product);
            offerCount = itemView.FindViewById<TextView>(Resource.Id.price);

            // LayoutPosition is read when the click happens, so a recycled holder reports its
            // current row.
            itemView.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }
}
