/*
 * Asks for an email in a bottom sheet to recover a password. The cancel icon dismisses the sheet.
 * Confirm passes the raw field text to OnConfirmed, not validated or trimmed, and leaves the sheet
 * open. The host must assign OnConfirmed and decide when to close the sheet.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using System;

namespace RaltaTor.Fragments
{
    class RecuperarSenhaFragment : BottomSheetDialogFragment
    {
        public Action<string> OnConfirmed = null;

        public RecuperarSenhaFragment()
        {

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.recuperar_senha_layout, container, false);
            ImageView btnCancel = view.FindViewById<ImageView>(Resource.Id.btn_cancelar);
            EditText edtEmail = view.FindViewById<EditText>(Resource.Id.edt_email);
            Button btnConfirmar = view.FindViewById<Button>(Resource.Id.btn_confirmar);

            //Botão Cancelar
            btnCancel.Click += (s, e) =>
            {
                Dismiss();
            };

            //Botão Confirmar
            btnConfirmar.Click += (sender, e) =>
            {
                // The text is passed exactly as typed, including surrounding spaces or an empty
                // string.
                OnConfirmed(edtEmail.Text);
            };

            return view;
        }

    }
}
