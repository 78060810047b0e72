// The store side of the backend's data, read from the seed: each product's price, original price and stock
// per store ("lojas": {subdominio: [preco_venda, preco_original, estoque_atual]}), sections and subsections,
// CEPs, bairros with each store's fee, delivery slots, opening hours, payment types and special periods.
using System.Globalization;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Catalog
    {
        /// <summary>Weekdays as dia_semana numbers them (0 = Sunday, as DayOfWeek).</summary>
        static readonly string[] Dias = { "Domingo", "Segunda-feira", "Terça-feira", "Quarta-feira", "Quinta-feira", "Sexta-feira", "Sábado" };

        public static IEnumerable<JObject> Lista(this Data data, string key) => data.Seed[key].Children<JObject>();

        /// <summary>A seed entry kept per store (slots, fees, payment types ...), null for an unknown store.</summary>
        public static JToken DaLoja(this Data data, string key, string subdominio) => data.Seed[key][subdominio?.ToLowerInvariant() ?? ""];

        /// <summary>Lower case without accents, to compare and sort names ("Açúcar" -> "acucar").</summary>
        public static string Chave(string texto) =>
            new string(texto.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant();

        public static JObject Subgrupo(this Data data, int id_subgrupo) =>
            data.Lista("categorias").SelectMany(c => c["subgrupos"].Children<JObject>()).First(s => (int)s["id_subgrupo"] == id_subgrupo);

        /// <summary>The section (categoria) of a seed product.</summary>
        public static int Secao(this Data data, JObject produto) =>
            (int)data.Lista("categorias").First(c => c["subgrupos"].Any(s => (int)s["id_subgrupo"] == (int)produto["id_grupo"]))["id_grupo"];

        /// <summary>The products a store sells: the seed entry and the product as the app reads it (Models.Produtos).</summary>
        public static IEnumerable<(JObject Seed, JObject Produto)> Produtos(this Data data, string subdominio)
        {
            string loja = subdominio?.ToLowerInvariant() ?? "";
            JToken periodo = data.DaLoja("periodos_especiais", loja);
            foreach (JObject p in data.Lista("produtos"))
            {
                if (p["lojas"][loja] is not JArray precos) continue;
                int id = (int)p["id_produto"];
                yield return (p, new JObject
                {
                    ["id_produto"] = id, ["cproduto"] = id.ToString(), ["dprodweb"] = p["dprodweb"],
                    ["preco_venda"] = precos[0], ["preco_original"] = precos[1], ["estoque_atual"] = precos[2],
                    ["id_grupo"] = p["id_grupo"], ["dgrupo"] = data.Subgrupo((int)p["id_grupo"])["dsubgrupo"], ["descricao"] = "",
                    ["permite_adicionais"] = "N", ["permite_particoes"] = "N", ["nome_foto"] = id + ".jpg",
                    ["fracionada"] = (int?)p["fracionada"] ?? 0, ["limite_por_pedido"] = p["limite_por_pedido"], ["dt_final_promocao"] = null,
                    ["dfid"] = loja + "-" + id, ["periodo_especial"] = periodo != null && periodo["produtos"].Any(i => (int)i == id) ? 1 : 0, ["sommelier"] = p["sommelier"],
                    ["opcoes"] = new JArray((p["opcoes"] ?? new JArray()).Select(o => new JObject { ["id_produto"] = id, ["dopcao"] = o }))
                });
            }
        }

        /// <summary>The store's special period (Models.EVNODORPeriodoEspecial), null when it has none.</summary>
        public static JObject PeriodoEspecial(this Data data, string subdominio) =>
            data.DaLoja("periodos_especiais", subdominio) is JObject p
                ? new JObject { ["id_periodo"] = p["id_periodo"], ["dperiodo"] = p["dperiodo"], ["banner_url"] = p["banner_url"] } : null;

        public static JObject Produto(this Data data, string subdominio, int id_produto) =>
            data.Produtos(subdominio).FirstOrDefault(x => (int)x.Seed["id_produto"] == id_produto).Produto;

        public static bool EmPromocao(JObject produto) => (double)produto["preco_original"] > (double)produto["preco_venda"];

        /// <summary>The store's delivery fee for a bairro, null where it doesn't deliver.</summary>
        public static double? Taxa(this Data data, string subdominio, int id_bairro)
        {
            JObject store = data.Store(subdominio ?? "");
            if (store == null || !(bool)store["permite_delivery"]) return null;
            return (double?)data.Lista("bairros").FirstOrDefault(b => (int)b["id_bairro"] == id_bairro)?["taxas"][(string)store["subdominio"]];
        }

        /// <summary>The address of a CEP (Models.Endereco) with the fee of its city's store, null when unknown.</summary>
        public static JObject Endereco(this Data data, string cep)
        {
            string digitos = new string(cep.Where(char.IsDigit).ToArray());
            JObject c = data.Lista("ceps").FirstOrDefault(x => ((string)x["cep"]).Replace("-", "") == digitos);
            if (c == null) return null;
            JObject bairro = data.Lista("bairros").FirstOrDefault(b => (int)b["id_bairro"] == ((int?)c["id_bairro"] ?? 0));
            string ibge = (string)(bairro?["ibge"] ?? c["ibge"]);
            JObject cidade = data.Lista("cidades").First(x => (string)x["ibge"] == ibge);
            JObject loja = data.Lista("estabelecimentos").FirstOrDefault(e => (int)e["id_cidade"] == (int)cidade["id_cidade"]);
            int id_bairro = (int?)bairro?["id_bairro"] ?? 0;
            return new JObject
            {
                ["cep"] = c["cep"], ["logradouro"] = c["logradouro"], ["complemento"] = "", ["referencia"] = "",
                ["bairro"] = (string)bairro?["dbairro"] ?? "", ["localidade"] = cidade["dcidade"], ["uf"] = cidade["uf"], ["ibge"] = ibge,
                ["erro"] = "", ["numero_lograd"] = "", ["id_bairro"] = id_bairro,
                ["vr_taxa_entrega"] = loja == null ? null : data.Taxa((string)loja["subdominio"], id_bairro)
            };
        }

        /// <summary>The store's slots (Models.HorariosEntrega) of the next 7 days for a mode (0 delivery, 1 pickup),
        /// bairro, number of volumes and subtotal; none for a bairro without delivery.</summary>
        public static List<JObject> Horarios(this Data data, string subdominio, int modo_entrega, int id_bairro, int qtde_volumes, double vr_subtotal)
        {
            var horarios = new List<JObject>();
            JObject store = data.Store(subdominio ?? "");
            if (store == null || (modo_entrega == 0 ? data.Taxa(subdominio, id_bairro) == null : !(bool)store["permite_retirada"])) return horarios;
            DateTime agora = DateTime.Now;
            for (int d = 0; d < 7; d++)
            {
                DateTime dia = agora.Date.AddDays(d);
                foreach (JObject h in data.DaLoja("horarios_entrega", subdominio).Children<JObject>())
                {
                    int max_volumes = (int?)h["max_volumes"] ?? 0;
                    double min_subtotal = (double?)h["min_subtotal"] ?? 0;
                    if ((int)h["modo_entrega"] != modo_entrega || !h["dias"].Any(x => (int)x == (int)dia.DayOfWeek)
                        || (h["bairros"] != null && !h["bairros"].Any(x => (int)x == id_bairro))
                        || (d == 0 && TimeSpan.Parse((string)h["horario_ini"]) <= agora.TimeOfDay)
                        || (max_volumes > 0 && qtde_volumes > max_volumes) || vr_subtotal < min_subtotal) continue;
                    horarios.Add(new JObject
                    {
                        ["dia_semana_entrega"] = (int)dia.DayOfWeek, ["ddia_semana_entrega"] = Dias[(int)dia.DayOfWeek],
                        ["horario_ini_entrega"] = h["horario_ini"], ["horario_fim_entrega"] = h["horario_fim"],
                        ["dt_entrega"] = dia.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                        ["rota_rapida"] = (int?)h["rota_rapida"] ?? 0, ["max_volumes"] = max_volumes, ["min_subtotal"] = min_subtotal
                    });
                }
            }
            return horarios;
        }

        /// <summary>The store's opening hours (Models.HorariosFuncionamento), one a weekday it opens.</summary>
        public static IEnumerable<JObject> HorariosFuncionamento(this Data data, string subdominio) =>
            data.DaLoja("horarios_funcionamento", subdominio).Children<JObject>()
                .SelectMany(h => h["dias"].Select(d => new JObject
                {
                    ["dia_semana"] = d, ["abreviacao"] = Dias[(int)d][..3], ["horario_inicial"] = h["horario_inicial"], ["horario_final"] = h["horario_final"]
                }))
                .OrderBy(h => (int)h["dia_semana"]);

        /// <summary>The store's payment types with their brands (Models.TiposFormasPagto).</summary>
        public static IEnumerable<JObject> FormasPagto(this Data data, string subdominio)
        {
            var formas = (JObject)data.DaLoja("formas_pagto", subdominio) ?? new JObject();
            return data.Lista("tipos_pagto").Where(t => formas[(string)t["id_tipo_pagto"]] != null).Select(t => new JObject
            {
                ["id_tipo_pagto"] = t["id_tipo_pagto"], ["dtipo_pagto"] = t["dtipo_pagto"],
                ["formas_pagto"] = new JArray(formas[(string)t["id_tipo_pagto"]].Select(id =>
                {
                    var forma = (JObject)data.Lista("bandeiras").First(b => (string)b["id_bandeira_cartao"] == (string)id).DeepClone();
                    forma.AddFirst(new JProperty("tipo_pagto", t["id_tipo_pagto"]));
                    return forma;
                }))
            });
        }
    }
}
