// Stand-in for Card.IO (a camera card scanner): a small screen of its own where the user types the card's
// number, expiry, CVV and holder and confirms, checked as card.io checks them; the result is a CreditCard.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Card.IO
{
    /// <summary>The library's view ids (merged with the app's, as a library's resources are).</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int cardio_number = 0x7e0a0000;
            public const int cardio_expiry_month = 0x7e0a0001;
            public const int cardio_expiry_year = 0x7e0a0002;
            public const int cardio_cvv = 0x7e0a0003;
            public const int cardio_cardholder_name = 0x7e0a0004;
            public const int cardio_done = 0x7e0a0005;
        }
    }

    public class CardIOActivity : Activity
    {
        public const string ExtraRequireExpiry = "io.card.payment.requireExpiry";
        public const string ExtraRequireCvv = "io.card.payment.requireCVV";
        public const string ExtraRequirePostalCode = "io.card.payment.requirePostalCode";
        public const string ExtraUseCardioLogo = "io.card.payment.useCardIOLogo";
        public const string ExtraRequireCardholderName = "io.card.payment.requireCardholderName";
        public const string ExtraScanResult = "io.card.payment.scanResult";

        /// <summary>
        /// Unlike card.io, which opens the camera to scan the card, this stub only shows fields to
        /// type. The postal code and logo extras are read nowhere, so no postal code is ever asked
        /// for and card.io's logo choice has no effect.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            bool expiry = Intent.GetBooleanExtra(ExtraRequireExpiry, false), cvv = Intent.GetBooleanExtra(ExtraRequireCvv, false);
            bool holder = Intent.GetBooleanExtra(ExtraRequireCardholderName, false);
            var form = new LinearLayout(this) { Orientation = Orientation.Vertical };
            EditText Field(int id, string hint, bool shown)
            {
                var field = new EditText(this) { Id = id, Hint = hint, Visibility = shown ? ViewStates.Visible : ViewStates.Gone };
                form.AddView(field);
                return field;
            }
            // The hints and button text are fixed in Portuguese here, whereas card.io localizes
            // its screen.
            var number = Field(Resource.Id.cardio_number, "Número do cartão", true);
            var month = Field(Resource.Id.cardio_expiry_month, "Mês de validade (MM)", expiry);
            var year = Field(Resource.Id.cardio_expiry_year, "Ano de validade (AAAA)", expiry);
            var code = Field(Resource.Id.cardio_cvv, "CVV", cvv);
            var name = Field(Resource.Id.cardio_cardholder_name, "Nome do titular", holder);
            var done = new Button(this) { Id = Resource.Id.cardio_done, Text = "Concluído", Enabled = false };
            form.AddView(done);
            SetContentView(form);

            CreditCard Card() => new CreditCard
            {
                CardNumber = new string(number.Text.Where(char.IsDigit).ToArray()),
                ExpiryMonth = int.TryParse(month.Text, out int m) ? m : 0,
                ExpiryYear = int.TryParse(year.Text, out int y) ? (y < 100 ? 2000 + y : y) : 0,
                Cvv = code.Text,
                CardholderName = name.Text.Trim(),
            };
            // As in card.io, "Concluído" is enabled only while every asked field is valid.
            foreach (var field in new[] { number, month, year, code, name })
                field.TextChanged += delegate
                {
                    var c = Card();
                    done.Enabled = c.NumberIsValid() && (!expiry || c.ExpiryIsValid()) && (!holder || c.CardholderName != "")
                        && (!cvv || (c.Cvv.All(char.IsDigit) && c.Cvv.Length == (c.CardType.Name == "AmEx" ? 4 : 3)));
                };
            done.Click += delegate
            {
                SetResult(Result.Ok, new Intent().PutExtra(ExtraScanResult, Card()));
                Finish();
            };
        }
    }

    /// <summary>
    /// Unlike card.io's CreditCard, this one carries no postal code, in keeping with the form never
    /// asking for one.
    /// </summary>
    public class CreditCard : Java.Lang.Object, IParcelable
    {
        public string CardNumber { get; set; }
        public string CardholderName { get; set; }
        public int ExpiryMonth { get; set; }
        public int ExpiryYear { get; set; }
        public string Cvv { get; set; }
        public string LastFourDigitsOfCardNumber => CardNumber.Length < 4 ? CardNumber : CardNumber.Substring(CardNumber.Length - 4);
        public CardType CardType => CardType.FromCardNumber(CardNumber);

        internal bool NumberIsValid() => CardNumber.Length >= 12 && CardNumber.Length <= 19
            && CardNumber.Reverse().Select((c, i) => (c - '0') * (i % 2 + 1)).Sum(d => d > 9 ? d - 9 : d) % 10 == 0;

        internal bool ExpiryIsValid() => ExpiryMonth >= 1 && ExpiryMonth <= 12 && ExpiryYear * 12 + ExpiryMonth >= DateTime.Today.Year * 12 + DateTime.Today.Month;
    }

    public sealed class CardType : Java.Lang.Object
    {
        // Number prefixes (a range or one) and their brand, as card.io reads them.
        const string Prefixes = "2221-2720 MasterCard,300-305 DinersClub,309 DinersClub,34 AmEx,3528-3589 JCB,36 DinersClub,37 AmEx,"
            + "38-39 DinersClub,4 Visa,50 Maestro,51-55 MasterCard,56-59 Maestro,6011 Discover,622126-622925 Discover,644-649 Discover,"
            + "65 Discover,6 Maestro";

        CardType(string name) { Name = name; }

        public string Name { get; }

        /// <summary>The brand of the longest prefix range the number falls in, "Unknown" when none.</summary>
        internal static CardType FromCardNumber(string number)
        {
            var match = Prefixes.Split(',').Select(p => p.Split(' ')).Select(p => (range: p[0].Split('-'), name: p[1]))
                .Where(p => number.Length >= p.range[0].Length
                    && long.Parse(number.Substring(0, p.range[0].Length)) >= long.Parse(p.range[0])
                    && long.Parse(number.Substring(0, p.range[0].Length)) <= long.Parse(p.range[p.range.Length - 1]))
                .OrderByDescending(p => p.range[0].Length).FirstOrDefault();
            return new CardType(match.name ?? "Unknown");
        }
    }
}
