// Stand-in for android.view.inputmethod.InputMethodManager: the host keeps whether the on-screen keyboard is up, and the screen shows it.
namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Forced = 2,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Whether the on-screen keyboard is up.</summary>
        internal bool Shown { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags) => Shown = true;

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            bool wasShown = Shown;
            Shown = false;
            return wasShown;
        }

        public void ToggleSoftInputFromWindow(Android.OS.IBinder windowToken, ShowFlags showFlags, HideSoftInputFlags hideFlags) => Shown = !Shown;
    }
}
