// Stand-in for Material's bottom sheets (Google.Android.Material.BottomSheet): the sheet is a dialog
// fragment whose dialog the host shows on top of the screen.
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetDialog : global::Android.App.Dialog
    {
        public BottomSheetDialog(Context context) : base(context) { }
    }

    public class BottomSheetDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new BottomSheetDialog(Activity);
    }

    /// <summary>The sheet's sliding behaviour: kept per view, nothing slides on this host.</summary>
    public class BottomSheetBehavior : Java.Lang.Object
    {
        static readonly ConditionalWeakTable<View, BottomSheetBehavior> behaviors = new ConditionalWeakTable<View, BottomSheetBehavior>();

        public int PeekHeight { get; set; }

        public static BottomSheetBehavior From(View view) => behaviors.GetValue(view, v => new BottomSheetBehavior());
    }
}
