using System.Globalization;
using System.Linq;
using Android.Text;
using Android.Widget;

namespace RaltaTor.Listeners
{
    /// <summary>
    /// Digits typed fill an amount in from the right, in pt-BR without the currency symbol: "0,01",
    /// "12,34", "1.234,56" (what double.TryParse reads in pt-BR).
    /// </summary>
    public class MaskCurrencyReverse : Java.Lang.Object, ITextWatcher
    {
        private static readonly CultureInfo ptBR = new CultureInfo("pt-BR");
        private EditText editText;

        public MaskCurrencyReverse(EditText editText)
        {
            this.editText = editText;
        }

        public void AfterTextChanged(IEditable s)
        {
            // Up to 13 digits (cents included); more are not taken.
            string digitos = new string(s.ToString().Where(char.IsDigit).ToArray()).TrimStart('0');
            string valor = (decimal.Parse("0" + (digitos.Length > 13 ? digitos.Substring(0, 13) : digitos)) / 100).ToString("N2", ptBR);
            if (valor == s.ToString())
                return;

            editText.Text = valor;
            editText.SetSelection(valor.Length);
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
        }
    }
}
