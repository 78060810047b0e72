using System.Linq;
using System.Text;
using Android.Text;
using Android.Widget;

namespace RaltaTor.Listeners
{
    /// <summary>
    /// Formats what is typed by a mask, '#' standing for a digit ("###.###.###-##"). The mask's other
    /// characters are put in as the digits reach them; digits past the mask are dropped. x is the text
    /// the field holds when the mask starts (or changes), so typing can be told from erasing.
    /// </summary>
    public class Mask : Java.Lang.Object, ITextWatcher
    {
        private EditText editText;
        private string mask;
        private string digitosAnteriores;

        public Mask(EditText editText, string mask) : this(editText, mask, "")
        {
        }

        public Mask(EditText editText, string mask, string x)
        {
            this.editText = editText;
            UpdateMask(mask, x);
        }

        public void UpdateMask(string mask, string x)
        {
            this.mask = mask;
            digitosAnteriores = Digitos(x);
        }

        public void AfterTextChanged(IEditable s)
        {
            string texto = s.ToString();
            string digitos = Digitos(texto);
            // While typing, the separator that follows the last digit is put in at once; while erasing it
            // may stay or go, so a separator can be erased.
            bool digitando = digitos.Length > digitosAnteriores.Length;
            digitosAnteriores = digitos;

            string formatado = Formatar(digitos, digitando);
            if (texto == formatado || (!digitando && texto == Formatar(digitos, true)))
                return;

            editText.Text = formatado;
            editText.SetSelection(formatado.Length);
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
        }

        string Digitos(string texto)
        {
            return new string((texto ?? "").Where(char.IsDigit).Take(mask.Count(c => c == '#')).ToArray());
        }

        string Formatar(string digitos, bool separadorFinal)
        {
            var formatado = new StringBuilder();
            int i = 0;
            foreach (char c in mask)
            {
                if (c == '#' && i < digitos.Length)
                    formatado.Append(digitos[i++]);
                else if (c != '#' && (i < digitos.Length || (separadorFinal && i > 0)))
                    formatado.Append(c);
                else
                    break;
            }
            return formatado.ToString();
        }
    }
}
