/*
 * An EditText that keeps the cursor at the end of its text by replacing any other selection with
 * an empty selection at the text length.
 */
using Android.Content;
using Android.Widget;


namespace RaltaTor.Helpers
{
    public class NonSelectableEditText : EditText
    {
        public NonSelectableEditText(Context context) : base(context)
        {
        }

        protected override void OnSelectionChanged(int selStart, int selEnd)
        {
            // SetSelection triggers this override again with end positions, which then reach the
            // base call.
            if (Text != null)
                if (selStart != Text.Length || selEnd != Text.Length)
                {
                    SetSelection(Text.Length, Text.Length);
                    return;
                }

            base.OnSelectionChanged(selStart, selEnd);
        }
    }
}
