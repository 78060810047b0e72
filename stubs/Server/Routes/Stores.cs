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
            app.MapGet("/v2/getEstabelecimento/{subdominio}/{somenteTxPromocional}", (string subdominio) =>
            {
                JObject estabelecimento = data.Store(subdominio);
                if (estabelecimento == null) return Retorno("estabelecimento-inexistente");
                return Ok(new { estabelecimento });
            });

            app.MapGet("/v2/getCidades", () => Ok(new { cidades = data.Seed["cidades"] }));
        }
    }
}
