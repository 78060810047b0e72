/*
 * Collects a card number, CPF and RG in a bottom sheet. Masks format the first two fields as the
 * user types. Confirm checks the three fields and passes the trimmed values to OnConfirmed; the
 * close icon and a dialog cancel both call OnCanceled. The host must set both callbacks and build
 * the sheet with its Activity, because SetUpBottomSheetHeight reads mContext on every resume to
 * size the sheet to the screen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using RaltaTor.Helpers;
using RaltaTor.Listeners;
using Google.Android.Material.BottomSheet;
using System;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Fragments
{
    class InformarDadosCylenoFragment : BottomSheetDialogFragment
    {
        /// <summary>
        /// Receives number, CPF and RG in that order. The sheet does not dismiss itself on confirm,
        /// so the host decides when to close it.
        /// </summary>
        public Action<string, string, string> OnConfirmed = null;
        /// <summary>
        /// Called by the close icon and by OnCancel, which fires when the user backs out or taps
        /// outside the sheet.
        /// </summary>
        public Action OnCanceled = null;
        /// <summary>
        /// Set only by the Activity constructor; the parameterless constructor leaves it null.
        /// </summary>
        public Activity mContext;
        /// <summary>
        /// Stretched to the full display height in SetUpBottomSheetHeight.
        /// </summary>
        LinearLayout RowRoot;

        public InformarDadosCylenoFragment()
        {

        }

        public InformarDadosCylenoFragment(Activity context)
        {
            mContext = context;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.bttnsheet_informar_dados_cyleno, container, false);
            ImageView btnCancelar = view.FindViewById<ImageView>(Resource.Id.btn_cancelar);
            EditText edtNumCartao = view.FindViewById<EditText>(Resource.Id.edtNumCartao);
            EditText edtCpfCartao = view.FindViewById<EditText>(Resource.Id.edtCpfCartao);
            EditText edtRgCartao = view.FindViewById<EditText>(Resource.Id.edtRgCartao);
            Button btnConfirmar = view.FindViewById<Button>(Resource.Id.btn_confirmar);

            RowRoot = view.FindViewById<LinearLayout>(Resource.Id.RowRoot);

            btnCancelar.Click += (s, e) =>
            {
                Dismiss();
                OnCanceled();
            };

            // With this mask, 16 digits display as 19 characters, for example "1234 5678 9012
            // 3456".
            edtNumCartao.AddTextChangedListener(new Mask(edtNumCartao, "#### #### #### ####"));
            edtCpfCartao.AddTextChangedListener(new Mask(edtCpfCartao, "###.###.###-##"));

            btnConfirmar.Click += (s, e) =>
            {
                // Removes spaces before counting so the mask's separators are not counted: "1234
                // 5678 9012 3456" gives 16 and passes, while "1234 5678" gives 8 and fails. Only
                // the length is checked here.
                if (edtNumCartao.Text.Trim().Replace(" ", "").Length < 16)
                {
                    var builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("Atenção");
                    builder.SetCancelable(false);
                    builder.SetMessage("Por favor, informe um número de cartão com 16 dígitos.");
                    builder.SetPositiveButton("OK", (sender, p) =>
                    {
                        edtNumCartao.RequestFocus();
                    });
                    builder.Show();
                    return;
                }
                else if (!RegexValidations.IsValidCPF(edtCpfCartao.Text))
                {
                    var builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("Atenção");
                    builder.SetCancelable(false);
                    builder.SetMessage("Por favor, informe um CPF válido.");
                    builder.SetPositiveButton("OK", (sender, p) =>
                    {
                        edtCpfCartao.RequestFocus();
                    });
                    builder.Show();
                    return;
                }
                else if (edtRgCartao.Text.Length < 5)
                {
                    var builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("Atenção");
                    builder.SetCancelable(false);
                    builder.SetMessage("Por favor, informe um RG com pelo menos 5 caracteres.");
                    builder.SetPositiveButton("OK", (sender, p) =>
                    {
                        edtRgCartao.RequestFocus();
                    });
                    builder.Show();
                    return;
                }

                // Reached only when all three checks pass; each failing branch returns after a
                // dialog that puts focus back on its field.
                OnConfirmed(edtNumCartao.Text.Trim(), edtCpfCartao.Text.Trim(), edtRgCartao.Text.Trim());

            };
            return view;
        }

        /// <summary>
        /// Runs on each resume, when the view is already attached, because the sizing needs
        /// this.View.Parent to be the bottom-sheet container.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            SetUpBottomSheetHeight();
        }

        /// <summary>
        /// Sets RowRoot to the full display height and the peek height to 90% of it; for a 2000 px
        /// tall display, the peek is (int)(2000 * 0.9) = 1800 px.
        /// </summary>
        public void SetUpBottomSheetHeight()
        {
            DisplayMetrics metrics = new DisplayMetrics();
            mContext.WindowManager.DefaultDisplay.GetMetrics(metrics);

            ViewGroup.LayoutParams layoutParams = RowRoot.LayoutParameters;
            layoutParams.Height = metrics.HeightPixels;
            RowRoot.LayoutParameters = layoutParams;

            BottomSheetBehavior bottomSheetBehavior = BottomSheetBehavior.From((View)this.View.Parent);
            bottomSheetBehavior.PeekHeight = (int)(metrics.HeightPixels * 0.9);
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            OnCanceled();
        }

    }
}
