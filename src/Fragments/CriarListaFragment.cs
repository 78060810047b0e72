/*
 * A bottom sheet that asks for a list name and passes the trimmed name to the caller through
 * OnConfirmed. Pressing Done on the keyboard acts like tapping the confirm button. The sheet does
 * not close itself on confirm, so the caller dismisses it.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using System;

namespace RaltaTor.Fragments
{
    class CriarListaFragment : BottomSheetDialogFragment
    {
        /// <summary>
        /// Invoked directly, without a null check, so the host must assign it before the user can
        /// confirm.
        /// </summary>
        public Action<String> OnConfirmed;

        public CriarListaFragment()
        {}

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.criar_lista, container, false);

            ImageView btnClose = view.FindViewById<ImageView>(Resource.Id.btnClose);
            EditText edtNomeLista = view.FindViewById<EditText>(Resource.Id.edtNomeLista);
            Button btnConfirmar = view.FindViewById<Button>(Resource.Id.btnConfirmar);

            //Action ao fechar
            btnClose.Click += delegate
            {
                Dismiss();
            };
            //override done
            edtNomeLista.EditorAction += (s, e) =>
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                    btnConfirmar.PerformClick();
            };
            btnConfirmar.Click += (s, e) =>
            {
                // Trimming comes first, so "  ab  " becomes "ab" with length 2 and is rejected
                // with the toast.
                if (edtNomeLista.Text.Trim().Length < 3)
                {
                    Toast.MakeText(Activity, "Informe pelo menos 3 caracteres.", ToastLength.Short).Show();
                    return;
                }
                OnConfirmed(edtNomeLista.Text.Trim());
            };

            return view;
        }
    }
}
