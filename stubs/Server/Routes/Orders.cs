// The cart and the order: the cart's items at the store's prices, the user's delivery fee, and placing an order
// (checked against the store's fees, slots and payment types, then kept with the user's orders).
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static Server.ServerApp;

namespace Server
{
    static class Orders
    {
        public static void Map(WebApplication app, Data data)
        {
            // Items the store no longer sells or has no stock of are left out; the others take its price.
            app.MapPost("/v3/atualizarCarrinho", async (HttpRequest request) =>
            {
                JObject b = await Body(request);
                var itens = new JArray();
                foreach (JObject item in b["itens"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    JObject p = data.Produto((string)b["subdominio"], (int)item["id_produto"]);
                    if (p == null || (double)p["estoque_atual"] <= 0) continue;
                    item["preco_venda"] = p["preco_venda"];
                    item["periodo_especial"] = p["periodo_especial"];
                    item["valor_promocional"] = Catalog.EmPromocao(p) ? p["preco_venda"] : 0;
                    itens.Add(item);
                }
                return Ok(new { itens, periodo_especial = (object)null });
            });

            // permite_entrega: "B" the user is blocked, "N" no delivery to the address's bairro, "S" the fee.
            app.MapPost("/v2/getUsuarioFrete", async (HttpRequest request) =>
            {
                JObject b = await Body(request);
                lock (data.Gate)
                {
                    JObject usuario = Users.PorToken(data, request);
                    if (usuario == null) return Results.Unauthorized();
                    string subdominio = (string)b["subdominio"];
                    double? taxa = data.Taxa(subdominio, (int?)(b["endereco"] as JObject)?["id_bairro"] ?? 0);
                    return Ok(new
                    {
                        permite_entrega = Bloqueado(usuario) ? "B" : taxa == null ? "N" : "S",
                        taxa_entrega = taxa ?? 0,
                        qtde_enderecos_usuario = Users.QtdeEnderecos(data, usuario),
                        valor_promocional = (double?)data.Store(subdominio ?? "")?["tx_promocional"] ?? -1,
                        isencoes = data.DaLoja("isencoes", subdominio) ?? new JArray()
                    });
                }
            });

            app.MapPost("/v2/tryFinalizarPedido", async (HttpRequest request) =>
            {
                JObject b = await Body(request);
                lock (data.Gate)
                {
                    JObject usuario = Users.PorToken(data, request);
                    if (usuario == null) return Results.Unauthorized();
                    string subdominio = (string)b["subdominio"];
                    JObject loja = data.Store(subdominio ?? "");
                    int modo = (int?)b["modo_entrega"] ?? 0;
                    var endereco = b["endereco"] as JObject;

                    // The items at the store's prices, with their options.
                    var itens = new JArray();
                    double subtotal = 0;
                    int volumes = 0;
                    foreach (JObject item in b["itens"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                    {
                        JObject p = data.Produto(subdominio, (int)item["id_produto"]);
                        if (p == null) continue;
                        item["preco_venda"] = p["preco_venda"];
                        subtotal += (double)item["qtde"] * (double)p["preco_venda"];
                        volumes += (int)p["fracionada"] == 0 ? (int)(double)item["qtde"] : 1;
                        itens.Add(item);
                    }
                    var opcoes = new JArray((b["opcoesEVNODOR"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                        .Where(o => itens.Any(i => (int)i["id_pedido_item"] == (int)o["id_pedido_item"])));

                    double? taxa = modo == 0 ? data.Taxa(subdominio, (int?)endereco?["id_bairro"] ?? 0) : 0;
                    if (loja == null || taxa == null || itens.Count == 0 || (modo != 0 && !(bool)loja["permite_retirada"])) return Retorno("sem-entrega");

                    // The chosen slot must still be one the store offers.
                    JObject horario = b["horario_entrega"] as JObject;
                    if (horario == null || !data.Horarios(subdominio, modo, (int?)endereco?["id_bairro"] ?? 0, volumes, subtotal).Any(h =>
                        new[] { "dt_entrega", "horario_ini_entrega", "horario_fim_entrega" }.All(k => (string)h[k] == (string)horario[k])))
                        return Retorno("fora-de-horario");

                    // An exemption's quantity reached: no fee.
                    if ((data.DaLoja("isencoes", subdominio) ?? new JArray()).Any(e => itens.Any(i => (int)i["id_produto"] == (int)e["id_produto"] && (double)i["qtde"] >= (double)e["qtde_minima"])))
                        taxa = 0;

                    // The payment: a type the store takes, a brand of that type (by id or name), the card.
                    int tipo = (int?)b["tipo_pagto"] ?? 0;
                    string dbandeira = (string)b["dbandeira_cartao"] ?? "";
                    JObject forma = data.FormasPagto(subdominio).FirstOrDefault(t => (int)t["id_tipo_pagto"] == tipo);
                    if (forma == null) return Retorno("forma-pagto-invalida");
                    if (forma["formas_pagto"].HasValues && !forma["formas_pagto"].Any(f => (string)f["id_bandeira_cartao"] == (string)b["id_bandeira_cartao"]
                        || string.Equals((string)f["dbandeira"], dbandeira, StringComparison.OrdinalIgnoreCase)))
                        return Retorno("bandeira-cartao-invalida");
                    if (tipo == 3 && (Users.Cartao(data, usuario, (string)b["cielo_creditcard_id"]) == null || !Regex.IsMatch((string)b["cielo_cvv"] ?? "", @"^\d{3,4}$")))
                        return Retorno("falha-cartao");
                    if (tipo == 5 && Regex.Replace((string)b["uni_num_cartao"] ?? "", @"\D", "").Length != 16) return Retorno("falha-cartao");

                    // The discount: a voucher (percent or value of the total), or a promo code (value or percent of the
                    // total up to its cap, or percent of the fee) whose minimum the subtotal reaches.
                    double total = subtotal + (double)taxa, desconto = 0;
                    int id_voucher = (int?)b["id_voucher"] ?? 0;
                    string codigo = (string)b["codigo_promocional"];
                    if (id_voucher > 0)
                    {
                        JObject voucher = Users.Voucher(data, usuario, id_voucher, subdominio);
                        if (voucher == null) return Retorno("voucher-invalido");
                        desconto = (int)voucher["tipo_desconto"] == 1 ? total * (double)voucher["valor"] / 100 : (double)voucher["valor"];
                    }
                    else if (!string.IsNullOrEmpty(codigo))
                    {
                        JObject regras = CodigoPromocional(data, usuario, codigo, (int?)b["id_cidade"] ?? 0, subdominio);
                        if (regras == null || subtotal < ((double?)regras["vr_minimo_pedido"] ?? 0)) return Retorno("codigo-invalido");
                        int tipo_desconto = (int)regras["tipo_desconto"];
                        double valor = (double)regras["valor_desconto"];
                        desconto = tipo_desconto == 2 ? (double)taxa * valor / 100
                            : Math.Min(tipo_desconto == 1 ? total * valor / 100 : valor, (double?)regras["vr_max_desconto"] ?? double.MaxValue);
                    }
                    desconto = Math.Round(Math.Min(desconto, total), 2);

                    var pedido = new JObject
                    {
                        ["subdominio"] = loja["subdominio"], ["destabelecimento"] = loja["empresa"],
                        ["dt_pedido"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        ["modo_entrega"] = modo, ["endereco"] = modo == 0 ? endereco : null,
                        ["logradouro_entrega"] = modo == 0 ? endereco["logradouro"] : loja["endereco_completo"],
                        ["numero_lograd_entrega"] = modo == 0 ? endereco["numero_lograd"] : "", ["bairro_lograd_entrega"] = modo == 0 ? endereco["bairro"] : "",
                        ["itens"] = itens, ["opcoes"] = opcoes, ["partes"] = new JArray(), ["adicionais"] = new JArray(),
                        ["tipo_pagto"] = tipo, ["id_bandeira_cartao"] = b["id_bandeira_cartao"], ["dbandeira_cartao"] = dbandeira,
                        ["forma_pagto"] = (string)forma["dtipo_pagto"] + (dbandeira == "" ? "" : " - " + dbandeira), ["vr_a_pagar"] = b["vr_a_pagar"],
                        ["vr_subtotal"] = Math.Round(subtotal, 2), ["taxa_entrega"] = taxa, ["vr_desconto"] = desconto, ["valor"] = Math.Round(total - desconto, 2),
                        ["id_voucher"] = id_voucher, ["codigo_promocional"] = codigo,
                        ["dia_semana_entrega"] = horario["dia_semana_entrega"], ["ddia_semana_entrega"] = horario["ddia_semana_entrega"],
                        ["horario_ini_entrega"] = horario["horario_ini_entrega"], ["horario_fim_entrega"] = horario["horario_fim_entrega"], ["dt_entrega"] = horario["dt_entrega"],
                        ["substituir_produtos"] = b["substituir_produtos"], ["avisar_alteracoes"] = b["avisar_alteracoes"],
                        ["push_notification_token"] = b["push_notification_token"], ["favorito"] = 0, ["avaliacao_pontuacao"] = null, ["datareg_finalizado"] = null
                    };
                    return Ok(new { id_pedido = Users.SalvarPedido(data, usuario, pedido) });
                }
            });
        }

        /// <summary>Whether ordering is blocked for the user (the store's decision, kept with the user).</summary>
        static bool Bloqueado(JObject usuario) => (bool?)usuario["bloqueado"] == true;

        static JObject CodigoPromocional(Data data, JObject usuario, string codigo, int id_cidade, string subdominio) =>
            Users.CodigoPromocional(data, usuario, codigo, id_cidade, subdominio, out JObject regras) == null ? regras : null;
    }
}
