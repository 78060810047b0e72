// The store's catalog: sections, subsections, collections, promotions, product lists and search, in pages of
// 10 from an offset (the number of products already shown), with the total and the chosen order.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static Server.Catalog;
using static Server.ServerApp;

namespace Server
{
    static class Products
    {
        const int TamanhoPagina = 10;

        /// <summary>The orders by their number in /v3/getProdutosByColecao.</summary>
        static readonly string[] Ordens = { "recomendados", "alfabetica", "promocoes", "menor_preco", "maior_preco" };

        public static void Map(WebApplication app, Data data)
        {
            // Clicks on search results by dfid: the most clicked come first among the "recomendados".
            var cliques = new ConcurrentDictionary<string, int>();

            IResult Pagina(string subdominio, IEnumerable<(JObject Seed, JObject Produto)> produtos, string ordenacao, int offset)
            {
                var lista = produtos.Select(x => x.Produto);
                lista = ordenacao switch
                {
                    "alfabetica" => lista.OrderBy(p => Chave((string)p["dprodweb"]), StringComparer.Ordinal),
                    "promocoes" => lista.OrderByDescending(p => 1 - (double)p["preco_venda"] / (double)p["preco_original"]),
                    "menor_preco" => lista.OrderBy(p => (double)p["preco_venda"]),
                    "maior_preco" => lista.OrderByDescending(p => (double)p["preco_venda"]),
                    _ => lista.OrderByDescending(p => cliques.GetValueOrDefault((string)p["dfid"]))
                };
                var todos = lista.ToList();
                return Ok(new { produtos = todos.Skip(Math.Max(offset, 0)).Take(TamanhoPagina), total = todos.Count, periodo_especial = data.PeriodoEspecial(subdominio) });
            }

            static bool Em(JToken ids, int id) => ids != null && ids.Any(i => (int)i == id);

            app.MapGet("/v3/getColecoesBySubdominio/{subdominio}", (string subdominio) =>
            {
                var produtos = data.Produtos(subdominio).ToList();
                var colecoes = data.Lista("colecoes").Where(c => produtos.Any(p => Em(p.Seed["colecoes"], (int)c["id_colecao"]))).OrderBy(c => (int)c["ordem"]);
                return Ok(new { colecoes });
            });

            app.MapGet("/v2/GetCategoriasBySubdominio/{subdominio}", (string subdominio) =>
            {
                var produtos = data.Produtos(subdominio).ToList();
                var categorias = data.Lista("categorias")
                    .Select(c => (c, qtde: produtos.Count(p => data.Secao(p.Seed) == (int)c["id_grupo"]))).Where(x => x.qtde > 0)
                    .Select(x => new JObject
                    {
                        ["id_grupo"] = x.c["id_grupo"], ["dgrupo"] = x.c["dgrupo"], ["nome_foto"] = x.c["nome_foto"],
                        ["nome_icone"] = x.c["nome_icone"], ["qtde_ofertas"] = x.qtde.ToString()
                    });
                return Ok(new { categorias });
            });

            app.MapGet("/v2/getSubcategoriasBySubdominio/{subdominio}/{id_grupo}", (string subdominio, int id_grupo) =>
            {
                var produtos = data.Produtos(subdominio).ToList();
                var secao = data.Lista("categorias").FirstOrDefault(c => (int)c["id_grupo"] == id_grupo);
                var subcategorias = (secao?["subgrupos"].Children<JObject>() ?? Enumerable.Empty<JObject>())
                    .Select(s => (s, qtde: produtos.Count(p => (int)p.Seed["id_grupo"] == (int)s["id_subgrupo"]))).Where(x => x.qtde > 0)
                    .Select(x => new JObject
                    {
                        ["id_subgrupo"] = x.s["id_subgrupo"], ["dsubgrupo"] = x.s["dsubgrupo"], ["nome_foto"] = null,
                        ["qtde_produtos"] = x.qtde, ["nome_icone"] = x.s["nome_icone"]
                    });
                return Ok(new { subcategorias });
            });

            app.MapGet("/v3/getProdutosPromocionaisEVNODOR/{subdominio}/{offset}", (string subdominio, int offset) =>
                Pagina(subdominio, data.Produtos(subdominio).Where(x => EmPromocao(x.Produto)), "promocoes", offset));

            // The products of a section or subsection (id_grupo).
            app.MapGet("/v3/getProdutosByCategoria/{subdominio}/{id_grupo}/{offset}/{id_subgrupo}/{ordenacao}", (string subdominio, int id_grupo, int offset, string ordenacao) =>
                Pagina(subdominio, data.Produtos(subdominio).Where(x => data.Secao(x.Seed) == id_grupo || (int)x.Seed["id_grupo"] == id_grupo), ordenacao, offset));

            app.MapGet("/v3/getProdutosByColecao/{subdominio}/{id_colecao}/{ordem}/{offset}", (string subdominio, int id_colecao, int ordem, int offset) =>
                Pagina(subdominio, data.Produtos(subdominio).Where(x => Em(x.Seed["colecoes"], id_colecao)), Ordens.ElementAtOrDefault(ordem), offset));

            // Each word of the term in the product's name or subsection, within the collection when id_colecao is not 0.
            app.MapPost("/v3/searchProdutos", async (HttpRequest request) =>
            {
                JObject b = await Body(request);
                string[] palavras = Chave((string)b["termo"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                int colecao = (int?)b["id_colecao"] ?? 0;
                var produtos = data.Produtos((string)b["subdominio"]).Where(x =>
                    palavras.All(Chave(x.Produto["dprodweb"] + " " + x.Produto["dgrupo"]).Contains)
                    && (colecao == 0 || Em(x.Seed["colecoes"], colecao)));
                return Pagina((string)b["subdominio"], produtos, (string)b["ordenacao"], (int?)b["offset"] ?? 0);
            });

            app.MapPost("/v2/searchRegisterClick", async (HttpRequest request) =>
            {
                string dfid = (string)(await Body(request))["dfid"];
                cliques.AddOrUpdate(dfid, 1, (_, n) => n + 1);
                return Ok();
            });
        }
    }
}
