/*
 * Calls UsuariosApp directly, off the UI thread, to check token renewal. After an e-mail login the
 * access token is expired in the backend's store, and GetCartoes must still answer ok by
 * refreshing and repeating the call, which replaces the refresh token and saves the new login in
 * the shared preferences. With both tokens expired the same call answers unauthorized.
 */
using Newtonsoft.Json.Linq;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;

namespace RaltaTor.Tests;

[Collection("app")]
public class AccountTests(Backend backend)
{
    [Fact]
    public void ACallWithAnExpiredTokenIsRepeatedAfterARefreshOrAnswersUnauthorized()
    {
        Backend.Phone();
        var loginHelper = new LoginHelper(Android.App.Application.Context);
        var api = new UsuariosApp(loginHelper);
        JObject login = Run(() => api.TryLoginEmail("maria@exemplo.com.br", "senha123", "1.0", "android"));
        var usuario = new Usuario { email = "maria@exemplo.com.br", accessToken = (string)login["access_token"], refreshToken = (string)login["refresh_token"] };
        loginHelper.SetUsuario(usuario);
        string refreshAntigo = usuario.refreshToken;
        // Expiring only the access token forces the refresh path while the refresh token is still
        // good.
        backend.Data.AccessTokens[usuario.accessToken].Expira = DateTime.UtcNow.AddSeconds(-1);

        JObject cartoes = Run(() => api.GetCartoes(usuario));

        Assert.Equal("ok", (string)cartoes["retorno"]);
        Assert.Equal("4242", (string)cartoes["cartoes"][0]["last4"]);
        Assert.NotEqual(refreshAntigo, usuario.refreshToken);
        Assert.False(backend.Data.RefreshTokens.ContainsKey(refreshAntigo));
        Assert.Contains(usuario.accessToken, Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetString("UsuarioJson", null));

        backend.Data.AccessTokens[usuario.accessToken].Expira = DateTime.UtcNow.AddSeconds(-1);
        backend.Data.RefreshTokens[usuario.refreshToken].Expira = DateTime.UtcNow.AddSeconds(-1);
        Assert.Equal("unauthorized", (string)Run(() => api.GetCartoes(usuario))["retorno"]);
    }

    // Off the UI thread and waited for, as the screens call it (Task.Run ... .Result).
    static JObject Run(Func<Task<string>> call) => JObject.Parse(Task.Run(call).Result);
}
