namespace RaltaTor.Tests;

[Collection("app")]
public class StoreTests
{
    [Fact]
    public async Task SplashStoreLookupReturnsTheSeededStoreOrNull()
    {
        var api = new Api.Estabelecimentos(null);

        var store = await api.GetEstabelecimento("evnodor", 0);

        Assert.Equal(50.0f, store.vr_minimo_pedido);
        Assert.Equal("Rua Tiradentes, 120 - Centro, Barra do Piraí/RJ - CEP 27123-000", store.endereco_completo);
        Assert.Equal(new[] { "capa_hortifruti.jpg", "capa_acougue.jpg", "capa_adega.jpg" }, store.capas.Select(c => c.nome_foto));
        Assert.Null(await api.GetEstabelecimento("loja-que-nao-existe", 0));
    }
}
