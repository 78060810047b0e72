/*
 * Builds an Android Dialog with no title bar from one of two layouts, and picks the two-button
 * layout only when a second button label is given. Callers use the public views to attach click
 * handlers. They add message TextViews to the content LinearLayout, then show or dismiss the
 * wrapped dialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;


namespace RaltaTor.Helpers
{
    public class CustomDialog
    {
        public Dialog dialog;
        public LinearLayout divConteudo;
        public TextView edtTitulo;
        public Button btn1;
        public Button btn2;

        private Activity activity;

        /// <summary>
        /// An empty btn2text, which is the default, selects the single-button layout and leaves
        /// btn2 null, so callers must not use btn2 in that case.
        /// </summary>
        public CustomDialog(Activity activity, string titulo, string btn1text, string btn2text = "")
        {
            this.activity = activity;
            dialog = new Dialog(activity);
            // This must come before SetContentView, because Android rejects window feature
            // requests once content has been set.
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);

            
            if (btn2text != "")
            {
                dialog.SetContentView(Resource.Layout.custom_dialog2btn);
                btn1 = dialog.FindViewById<Button>(Resource.Id.btn1_custom_dialog);
                btn2 = dialog.FindViewById<Button>(Resource.Id.btn2_custom_dialog);
                btn1.Text = btn1text;
                btn2.Text = btn2text;
            }
            else
            {
                dialog.SetContentView(Resource.Layout.custom_dialog);
                btn1 = dialog.FindViewById<Button>(Resource.Id.btn1_custom_dialog);
                btn1.Text = btn1text;
            }
            
            // Both layouts must define these ids, since the lookups run after either branch.
            divConteudo = dialog.FindViewById<LinearLayout>(Resource.Id.texts_custom_dialog);
            edtTitulo = dialog.FindViewById<TextView>(Resource.Id.mensagem_custom_dialog);
            edtTitulo.Text = titulo;
        }

        public void SetCancelable(bool is_cancelable)
        {
            dialog.SetCancelable(is_cancelable);
        }

        public void AddSimpleMessage(string message)
        {
            // Each call adds a new TextView below the earlier ones, sized by the DipConverter's
            // "normal" text size.
            TextView txtView = new TextView(this.activity);
            DipConverter dp = new DipConverter(this.activity);
           

            txtView.TextSize = (float)dp.GetDefaultTextSize("normal");
            txtView.Text = message;
            divConteudo.AddView(txtView);
        }

        public void Show()
        {
            try
            {
                dialog.Show();
            }
            catch (Exception){}

        }

        public void Dismiss()
        {
            dialog.Dismiss();
        }

        public bool IsShowing()
        {
            return dialog.IsShowing;
        }
    }
}
