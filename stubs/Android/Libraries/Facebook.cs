// Stand-in for the Facebook sign-in (Xamarin.Facebook's LoginManager with the profile's "me" request): a dialog of
// its own where the user types the Facebook account's name and email and confirms; the app gets a new access token with them.
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;

namespace Xamarin.Facebook.Login
{
    /// <summary>The library's view ids (merged with the app's, as a library's resources are).</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int facebook_nome = 0x7e0a0200;
            public const int facebook_email = 0x7e0a0201;
            public const int facebook_continuar = 0x7e0a0202;
        }
    }

    /// <summary>The signed-in Facebook user: the access token, the profile's name and email.</summary>
    public class LoginResult
    {
        public string AccessToken { get; internal set; }
        public string Name { get; internal set; }
        public string Email { get; internal set; }
    }

    public sealed class LoginManager
    {
        public static LoginManager Instance { get; } = new LoginManager();

        /// <summary>Asks the user to sign in to Facebook; null when the user cancels.</summary>
        public Task<LoginResult> LogInAsync(Activity activity)
        {
            var resultado = new TaskCompletionSource<LoginResult>();
            var dialog = new Dialog(activity);
            dialog.SetTitle("Facebook");
            var form = new LinearLayout(activity) { Orientation = Orientation.Vertical };
            var nome = new EditText(activity) { Id = Resource.Id.facebook_nome, Hint = "Nome" };
            var email = new EditText(activity) { Id = Resource.Id.facebook_email, Hint = "Email" };
            var continuar = new Button(activity) { Id = Resource.Id.facebook_continuar, Text = "Continuar", Enabled = false };
            form.AddView(nome);
            form.AddView(email);
            form.AddView(continuar);
            dialog.SetContentView(form);
            foreach (var campo in new[] { nome, email })
                campo.TextChanged += delegate { continuar.Enabled = nome.Text.Trim() != "" && email.Text.Trim().Contains('@'); };
            continuar.Click += delegate
            {
                dialog.Dismiss();
                resultado.TrySetResult(new LoginResult { AccessToken = "EAA" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24)), Name = nome.Text.Trim(), Email = email.Text.Trim() });
            };
            dialog.CancelEvent += delegate { resultado.TrySetResult(null); };
            dialog.Show();
            return resultado.Task;
        }
    }
}
