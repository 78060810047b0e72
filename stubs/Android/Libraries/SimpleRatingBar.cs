// Stand-in for SimpleRatingBar (a star rating view): a user's rating is typed as a number of stars (0 to 5).
using System;
using System.Globalization;
using Android.Content;
using Android.Views;
using AndroidHost;

namespace Com.Iarcuschin.Simpleratingbar
{
    public class SimpleRatingBar : View
    {
        const int NumberOfStars = 5;

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(float rating) { Rating = rating; }
            public float Rating { get; }
        }

        public SimpleRatingBar(Context context) : base(context) { }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public float Rating { get; private set; }

        /// <summary>A user's tap on a star: "4" (or "3.5") sets the rating.</summary>
        internal override void TypeText(string text)
        {
            if (!Enabled) throw new HostException(AppResources.Name(Id) + " is disabled");
            if (!float.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float rating) || rating < 0 || rating > NumberOfStars)
                throw new HostException("a rating is a number from 0 to " + NumberOfStars);
            Rating = rating;
            RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(rating));
        }

        internal override string Describe() => Rating.ToString("0.#", CultureInfo.InvariantCulture) + "/" + NumberOfStars + " stars";
    }
}
