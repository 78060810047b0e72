using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;

namespace RaltaTor.Helpers
{
    /// <summary>
    /// Opens and closes the on-screen keyboard for a field through the InputMethodManager.
    /// pedirFoco first gives the field the focus (callers that already did pass false).
    /// </summary>
    public class SoftInputKeyboard
    {
        private InputMethodManager inputMethodManager;

        public SoftInputKeyboard(Activity activity)
        {
            inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
        }

        public void ShowForced(View view, bool pedirFoco)
        {
            if (pedirFoco)
                view.RequestFocus();
            inputMethodManager.ShowSoftInput(view, ShowFlags.Forced);
        }

        public void HideForced(View view)
        {
            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }

        public void Toggle(View view, bool pedirFoco)
        {
            if (pedirFoco)
                view.RequestFocus();
            inputMethodManager.ToggleSoftInputFromWindow(view.WindowToken, ShowFlags.Forced, HideSoftInputFlags.None);
        }
    }
}
