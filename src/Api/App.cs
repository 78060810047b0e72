/*
 * Checks whether the installed app version is still accepted by the backend. If the backend says
 * it is not, a dialog that cannot be dismissed is shown, and its only button opens the store
 * listing for this package. The constructor builds a Basic authorization value once, and
 * checkVersaoAppCompat sends it with its request. Any failure while requesting or parsing is
 * logged, and the app carries on without a prompt.
 */
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.App;
using AndroidX.AppCompat.App;
using RaltaTor.Helpers;
using ModernHttpClient;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace RaltaTor.Api
{

    class App
    {
        /// <summary>
        /// Base64 of user:password, built in the constructor and sent as the Basic authorization
        /// value.
        /// </summary>
        private string credentials;

        public App()
        {
            string user = "YOUR_API_USER";
            string password = "YOUR_API_PASSWORD";
            credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
        }

        public async void checkVersaoAppCompat(Activity ParentActivity)
        {
            var appName = ParentActivity.PackageName;
            // Version name of the installed package; it and the package name become path segments
            // of the request URL.
            var appVersion = ParentActivity.PackageManager.GetPackageInfo(appName, 0).VersionName;
            var appPrefixTipo = "android";
            try
            {
                using (var WC = new HttpClient(new NativeMessageHandler()))
                {
                    WC.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    var teste = await WC.GetStringAsync(ApiHelper.apiHost + "/api/isVersaoAppCompat/YOUR_API_SECRET/" + appPrefixTipo + "/" + appVersion + "/" + appName);
                    // The anonymous template sets the expected shape; a field missing from the
                    // reply keeps its default (null or 0), so a reply without retorno never
                    // reaches the dialog.
                    var result = JsonConvert.DeserializeAnonymousType(teste, new { retorno = "", is_compat = 1 });
                    // Only an explicit ok together with is_compat 0 blocks the user; any other
                    // reply leaves the app usable.
                    if (result.retorno == "ok" && result.is_compat == 0)
                    {
                        AndroidX.AppCompat.App.AlertDialog.Builder alert_update_app = new AndroidX.AppCompat.App.AlertDialog.Builder(ParentActivity);
                        alert_update_app.SetTitle("Atenção!");
                        alert_update_app.SetCancelable(false);
                        alert_update_app.SetMessage("Essa versão do aplicativo está desatualizada e não é mais compatível para o uso. Por favor, atualize a versão para continuar.");
                        alert_update_app.SetPositiveButton("Atualizar", (senderAlert, e) =>
                        {
                            ParentActivity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appName)));
                        });
                        alert_update_app.Show();
                    }
                }
            }
            catch (System.Exception e)
            {
                // The check runs fire-and-forget, so errors stop here instead of reaching the
                // caller.
                ExceptionTracking.logException("Api.App: CheckVersaoAppCompat", e);
            }
        }

    }
}
