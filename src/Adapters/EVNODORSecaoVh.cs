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
    /// Section row holder. The fields are named product and price, but they show the section name
    /// and the offer count.
    /// </summary>
    public class EVNODORSecaoVh : RecyclerView.ViewHolder
    {
        public ImageView imageView { get; set; }
        public TextView product { get; set; }
        public TextView price { get; set; }

        public EVNODORSecaoVh(View itemView, Action<int> listener) : base(itemView)
        {
            imageView = itemView.FindViewById<ImageView>(Resource.Id.imageView);
            product = itemView.FindViewById<TextView>(Resource.Id.product);
            price = itemView.FindViewById<TextView>(Resource.Id.price);

            // Reports the holder's current layout position when the row is clicked.
            itemView.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }
}
