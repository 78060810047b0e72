using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace RaltaTor.Activities
{
    /// <summary>
    /// Shown when the server answers that this account may not order (permite_entrega "B"); back or
    /// the button closes it.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BloqueioUsuarioActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            Title = "Pedidos bloqueados";
            SetContentView(Resource.Layout.bloqueio_usuario);

            FindViewById<Button>(Resource.Id.btnVoltar).Click += delegate
            {
                Finish();
            };
        }
    }
}
