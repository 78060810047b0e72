// The stores and cities.
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using static Server.ServerApp;

namespace Server
{
    static class Stores
    {
        public static void Map(WebApplication app, Data data)
        {
            app.MapGet("/v2/getEstabelecimento/{subdominio}/{somenteTxPromocional}", (string subdominio, int somenteTxPromocional) =>
            {
                JObject store = data.Store(subdominio);
                if (store == null) return Retorno("estabelecimento-inexistente");
                var estabelecimento = (JObject)store.DeepClone();
                // Only the promotional delivery fee is asked for: the store without its banners.
                if (somenteTxPromocional == 1) estabelecimento.Remove("capas");
                return Ok(new { estabelecimento });
            });

            app.MapGet("/v2/getCidades", () => Ok(new { cidades = data.Seed["cidades"] }));
        }
    }
}
