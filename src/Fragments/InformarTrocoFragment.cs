/*
 * A bottom sheet that asks how much cash the customer will pay, so change can be worked out
 * against an approximate order total. The label shows the total, and the amount field is built in
 * code with a reverse currency mask. Confirm reports the parsed amount, "no change needed" reports
 * null, and closing or cancelling raises OnCanceled. The sheet never dismisses itself on confirm,
 * so the caller must close it.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using RaltaTor.Helpers;
using RaltaTor.Listeners;
using Google.Android.Material.BottomSheet;

namespace RaltaTor.Fragments
{
    class InformarTrocoFragment : BottomSheetDialogFragment
    {
        public InformarTrocoFragment()
        {
        }

        public InformarTrocoFragment(double vrTotalAproximado)
        {
            _vrTotalAproximado = vrTotalAproximado;
        }

        /// <summary>
        /// Minimum amount accepted on confirm; it stays 0 when the parameterless constructor is
        /// used.
        /// </summary>
        private double _vrTotalAproximado;

        /// <summary>
        /// Receives the amount paid, or null when no change is needed.
        /// </summary>
        public Action<double?> OnConfirmed;
        public Action OnCanceled;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.informar_troco, container, false);

            ImageView btnClose = view.FindViewById<ImageView>(Resource.Id.btnClose);
            TextView lblInformeTroco = view.FindViewById<TextView>(Resource.Id.lblInformeTroco);
            LinearLayout lytEdt = view.FindViewById<LinearLayout>(Resource.Id.lytEdt);
            Button btnConfirmar = view.FindViewById<Button>(Resource.Id.btnConfirmar);
            Button btnNaoPrecisoTroco = view.FindViewById<Button>(Resource.Id.btnNaoPrecisoTroco);

            //Action ao fechar
            btnClose.Click += (s, e) =>
            {
                Dismiss();
                OnCanceled();
            };

            // Selection and long-press are turned off and input is digits only, so text changes go
            // through MaskCurrencyReverse, which starts from "0,00".
            NonSelectableEditText edtVrPagar = new NonSelectableEditText(Activity);
            edtVrPagar.SetTextSize(ComplexUnitType.Dip, 14);
            edtVrPagar.LongClickable = false;
            edtVrPagar.InputType = Android.Text.InputTypes.ClassNumber;
            edtVrPagar.Text = "0,00";
            edtVrPagar.AddTextChangedListener(new MaskCurrencyReverse(edtVrPagar));
            edtVrPagar.SetTextIsSelectable(false);
            edtVrPagar.SetBackgroundResource(Resource.Drawable.edit_text_background);

            //override done
            edtVrPagar.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            edtVrPagar.EditorAction += (s, e) =>
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                    btnConfirmar.PerformClick();
            };

            //Instanciando componentes de interface
            lytEdt.AddView(edtVrPagar);
            // Replaces the "{total}" placeholder in the layout's text with the total formatted as
            // currency.
            lblInformeTroco.Text = lblInformeTroco.Text.Replace("{total}", _vrTotalAproximado.ToString("C2"));

            btnConfirmar.Click += (s, e) =>
            {
                double vrPago;
                // Parsed with the current culture. With a total of 45.30, "50,00" passes and
                // "40,00" shows the toast; text that fails to parse is rejected the same way.
                if ((!double.TryParse(edtVrPagar.Text, out vrPago)) || (vrPago < _vrTotalAproximado))
                {
                    Toast.MakeText(Activity, "Valor inválido.", ToastLength.Short).Show();
                    return;
                }

                OnConfirmed(vrPago);
            };

            btnNaoPrecisoTroco.Click += (s, e) =>
            {
                // No check is made here: null tells the caller no change is needed.
                OnConfirmed(null);
            };

            return view;
        }

        /// <summary>
        /// Back press or tapping outside also counts as cancelling.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            OnCanceled();
        }
    }
}
