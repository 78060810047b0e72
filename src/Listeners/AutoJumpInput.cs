using Android.Text;
using Android.Views;
using Android.Widget;

namespace RaltaTor.Listeners
{
    /// <summary>
    /// For a row of one-digit boxes: once a digit is typed in this box, the focus goes to the next one.
    /// </summary>
    public class AutoJumpInput : Java.Lang.Object, ITextWatcher
    {
        private EditText editText;

        public AutoJumpInput(EditText editText)
        {
            this.editText = editText;
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
            if (count > 0 && char.IsDigit(s.CharAt(start + count - 1)))
                editText.FocusSearch(FocusSearchDirection.Forward)?.RequestFocus();
        }

        public void AfterTextChanged(IEditable s)
        {
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }
    }
}
