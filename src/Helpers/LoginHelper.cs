using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Preferences;
using RaltaTor.Models;
using Newtonsoft.Json;

namespace RaltaTor.Helpers
{
    /// <summary>
    /// The logged-in user. There is one user for the whole app process: every LoginHelper sees the same
    /// instance, so a change made to it by one screen is seen by all. The screens save it under the
    /// preference "UsuarioJson" themselves; SplashActivity restores it from there.
    /// </summary>
    public class LoginHelper
    {
        static Usuario usuario;
        // The app process (its Application context) the user was set in; a new process starts logged out.
        static Context processo;

        private Context context;

        public LoginHelper(Context context)
        {
            this.context = context;
        }

        public Usuario GetUsuario()
        {
            return processo == Android.App.Application.Context ? usuario : null;
        }

        public void SetUsuario(Usuario novoUsuario)
        {
            usuario = novoUsuario;
            processo = Android.App.Application.Context;
        }

        /// <summary>
        /// Logs out: forgets the user and removes the saved "UsuarioJson".
        /// </summary>
        public void ClearUsuario(Android.App.Application application)
        {
            usuario = null;
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(application);
            preferences.Edit().Remove("UsuarioJson").Commit();
        }

        /// <summary>
        /// Called by the Api classes when the backend answers 401: asks for new tokens with the user's
        /// refresh token. On success the same Usuario instance gets them (the caller repeats its request with
        /// that object) and "UsuarioJson" is saved again; false when there is no user or the backend refuses.
        /// Blocks the calling thread; the request itself runs on the thread pool.
        /// </summary>
        public bool TryRefreshToken()
        {
            Usuario atual = GetUsuario();
            if (atual == null || atual.refreshToken == null)
                return false;

            try
            {
                string response = Task.Run(async () =>
                {
                    using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                    {
                        string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes("<API_USER>:<API_PASSWORD>"));
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                        string json = JsonConvert.SerializeObject(new { email_usuario = atual.email, refresh_token = atual.refreshToken });
                        HttpResponseMessage resp = await client.PostAsync(ApiHelper.apiHost + "/v2/refreshToken", new StringContent(json));
                        return await resp.Content.ReadAsStringAsync();
                    }
                }).Result;

                var result = JsonConvert.DeserializeAnonymousType(response, new { retorno = "", access_token = "", refresh_token = "" });
                if (result.retorno != "ok")
                    return false;

                atual.accessToken = result.access_token;
                atual.refreshToken = result.refresh_token;

                ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(context);
                preferences.Edit().PutString("UsuarioJson", JsonConvert.SerializeObject(atual)).Commit();
                return true;
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Helpers.LoginHelper: TryRefreshToken", e);
                return false;
            }
        }
    }
}
