// What the users keep with the shop: addresses (with each store's fee for their bairro), orders and
// their rating, vouchers, promo codes, saved cards and shopping lists; and the contact form.
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static Server.ServerApp;

namespace Server
{
    static partial class Users
    {
        static void MapDadosDoUsuario(WebApplication app, Data data)
        {
            User(app, data, "/v2/getEnderecos", (usuario, body) =>
                Ok(new { enderecos = DoUsuario(data, "enderecos", usuario).Select(e => Endereco(data, e, (string)body["subdominio"])) }));

            User(app, data, "/v2/removerEndereco", (usuario, body) =>
            {
                DoUsuario(data, "enderecos", usuario).FirstOrDefault(e => (int)e["id_endereco"] == (int)body["id_endereco"])?.Remove();
                return Ok(new { enderecos = DoUsuario(data, "enderecos", usuario).Select(e => Endereco(data, e, null)) });
            });

            User(app, data, "/v2/tryCadastrarEndereco", (usuario, body) =>
            {
                var endereco = new JObject { ["id_endereco"] = NovoId(data, "enderecos", "id_endereco"), ["id_usuario"] = usuario["id_usuario"] };
                IResult resposta = SalvarEndereco(data, endereco, body);
                Lista(data, "enderecos").Add(endereco);
                return resposta;
            });

            User(app, data, "/v2/tryAlterarEndereco", (usuario, body) =>
                SalvarEndereco(data, DoUsuario(data, "enderecos", usuario).First(e => (int)e["id_endereco"] == (int)body["endereco"]["id_endereco"]), body));

            User(app, data, "/v2/getPedidos", (usuario, body) => Ok(new
            {
                pedidos = DoUsuario(data, "pedidos", usuario).OrderByDescending(p => (string)p["dt_pedido"]).Select(p => new
                {
                    id_pedido = (int)p["id_pedido"],
                    dt_pedido = (string)p["dt_pedido"],
                    destabelecimento = (string)data.Store((string)p["subdominio"])?["empresa"],
                    subdominio = (string)p["subdominio"],
                    valor = Math.Round(p["itens"].Sum(i => (double)i["preco_venda"] * (double)i["qtde"]) + (double)p["taxa_entrega"] - (double)p["vr_desconto"], 2),
                    ddia_semana_entrega = DiaSemana(p),
                    horario_ini_entrega = (string)p["horario_ini_entrega"],
                    horario_fim_entrega = (string)p["horario_fim_entrega"],
                }),
            }));

            User(app, data, "/v2/getDadosPedido", (usuario, body) =>
            {
                JObject pedido = PedidoDoUsuario(data, usuario, body);
                if (pedido == null) return Retorno("pedido-inexistente");
                Avancar(pedido);
                var copia = (JObject)pedido.DeepClone();
                copia["ddia_semana_entrega"] = DiaSemana(pedido);
                return Ok(new { pedido = copia, periodo_especial = pedido["periodo_especial"] });
            });

            // The order's rating, 1 to 5 stars, and its comment.
            User(app, data, "/v2/avaliarPedido", (usuario, body) =>
            {
                JObject pedido = PedidoDoUsuario(data, usuario, body);
                if (pedido == null) return Retorno("pedido-inexistente");
                pedido["avaliacao_pontuacao"] = (int)Math.Round((double)body["nota"]);
                pedido["avaliacao_comentario"] = body["comentario"];
                return Ok();
            });

            // somente_disponiveis: only the vouchers usable now in that store; otherwise all, used ones too.
            User(app, data, "/v2/getUsuarioCupons", (usuario, body) => Ok(new
            {
                cupons = DoUsuario(data, "cupons", usuario)
                    .Where(c => !(bool)body["somente_disponiveis"] || (Disponivel(c) && (c["subdominio"].Type == JTokenType.Null || Igual(c["subdominio"], (string)body["subdominio"]))))
                    .Select(c =>
                    {
                        JObject pedido = Lista(data, "pedidos").Children<JObject>().FirstOrDefault(p => (int)p["id_pedido"] == ((int?)c["id_pedido"] ?? 0));
                        return new
                        {
                            id_voucher = (int)c["id_voucher"],
                            tipo_desconto = (int)c["tipo_desconto"],
                            valor = (double)c["valor"],
                            id_pedido = (int?)c["id_pedido"],
                            dt_pedido = (string)pedido?["dt_pedido"],
                            empresa_usar_em = (string)data.Store((string)c["subdominio"])?["empresa"],
                            empresa_usado_em = (string)data.Store((string)pedido?["subdominio"])?["empresa"],
                        };
                    }),
            }));

            User(app, data, "/v2/verificarCodigoPromocional", (usuario, body) =>
            {
                string erro = CodigoPromocional(data, usuario, (string)body["codigo"], (int)body["id_cidade"], (string)body["subdominio"], out JObject c);
                if (erro != null) return Retorno(erro);
                return Ok(new
                {
                    tipo_desconto = c["tipo_desconto"],
                    vr_minimo_pedido = c["vr_minimo_pedido"],
                    valor_desconto = c["valor_desconto"],
                    vr_max_desconto = c["vr_max_desconto"],
                    limite_por_usuario = c["limite_por_usuario"],
                    dt_final = c["dt_final"],
                    apenas_primeiro_pedido = c["apenas_primeiro_pedido"],
                });
            });

            User(app, data, "/v2/getCartoes", (usuario, body) => Ok(new { cartoes = Cartoes(data, usuario), cpf_cnpj = usuario["cpf_cnpj"] }));

            // The card's holder document becomes the user's when the user has none yet.
            User(app, data, "/v2/armazenarCartao", (usuario, body) =>
            {
                int id = NovoId(data, "cartoes", "id_usuario_app_cartao");
                var cartao = new JObject { ["id_usuario_app_cartao"] = id, ["id_usuario"] = usuario["id_usuario"] };
                foreach (string campo in new[] { "cielo_creditcard_id", "cielo_cvv", "dbandeira", "last4" })
                    cartao[campo] = body[campo];
                Lista(data, "cartoes").Add(cartao);
                if ((string)usuario["cpf_cnpj"] == null) usuario["cpf_cnpj"] = Digitos((string)body["cpf_cnpj"]);
                return Ok(new { response = id });
            });

            User(app, data, "/v2/removerCartao", (usuario, body) =>
            {
                DoUsuario(data, "cartoes", usuario).FirstOrDefault(c => (int)c["id_usuario_app_cartao"] == (int)body["id_usuario_app_cartao"])?.Remove();
                return Ok(new { cartoes = Cartoes(data, usuario) });
            });

            User(app, data, "/v2/getListasCompraEVNODOR", (usuario, body) => Ok(new
            {
                listas = DoUsuario(data, "listas", usuario).Where(l => Igual(l["subdominio"], (string)body["subdominio"])).Select(l => new
                {
                    id_lista = (int)l["id_lista"],
                    dlista = (string)l["dlista"],
                    qtde_itens = l["itens"].Count(),
                    vr_itens = Math.Round(l["itens"].Sum(i => (double)i["preco_venda"] * (double)i["qtde"]), 2),
                }),
            }));

            // A new list, with the cart's items (and their options) when given.
            User(app, data, "/v2/tryCadastrarListaCompraEVNODOR", (usuario, body) =>
            {
                var itens = (body["itens"] as JArray ?? new JArray()).Select((i, n) => ItemDaLista((JObject)i, body["opcoes"], n + 1));
                Lista(data, "listas").Add(new JObject
                {
                    ["id_lista"] = NovoId(data, "listas", "id_lista"),
                    ["id_usuario"] = usuario["id_usuario"],
                    ["subdominio"] = body["subdominio"],
                    ["dlista"] = body["dlista"],
                    ["itens"] = new JArray(itens),
                });
                return Ok();
            });

            User(app, data, "/v2/insertItemListaComprasEVNODOR", (usuario, body) =>
            {
                JArray itens = ItensDaLista(data, usuario, body);
                if (itens == null) return Retorno("lista-inexistente");
                itens.Add(ItemDaLista((JObject)body["item"], new JArray(body["opcao"]), itens.Select(i => (int)i["id_pedido_item"]).DefaultIfEmpty(0).Max() + 1));
                return Ok();
            });

            // A list's items, as the cart keeps them: the items, and their options apart (id_pedido_item, dopcao).
            User(app, data, "/v2/getItensListaComprasEVNODOR", (usuario, body) => ItensOk(ItensDaLista(data, usuario, body)));

            User(app, data, "/v2/updateItemListaComprasEVNODOR", (usuario, body) =>
            {
                JArray itens = ItensDaLista(data, usuario, body);
                itens.First(i => (int)i["id_pedido_item"] == (int)body["item"]["id_pedido_item"])["qtde"] = body["item"]["qtde"];
                return ItensOk(itens);
            });

            User(app, data, "/v2/removerItemListaComprasEVNODOR", (usuario, body) =>
            {
                JArray itens = ItensDaLista(data, usuario, body);
                itens?.FirstOrDefault(i => (int)i["id_pedido_item"] == (int)body["id_pedido_item"])?.Remove();
                return ItensOk(itens);
            });

            // Kept with the others and written to the log.
            Anonymous(app, data, "/v2/enviarContato", body =>
            {
                Lista(data, "contatos").Add(new JObject { ["email"] = body["email"], ["assunto"] = body["assunto"], ["mensagem"] = body["mensagem"], ["subdominio"] = body["subdominio"] });
                Console.WriteLine("[contato de " + body["email"] + " para " + (data.Store((string)body["subdominio"])?["empresa"] ?? "RaltaTor") + "] " + body["assunto"] + ": " + body["mensagem"]);
                return Ok();
            });
        }

        /// <summary>Why a promo code can't be used by the user there (a retorno code), or null with its rules.</summary>
        internal static string CodigoPromocional(Data data, JObject usuario, string codigo, int id_cidade, string subdominio, out JObject c)
        {
            c = Lista(data, "codigos_promocionais").Children<JObject>().FirstOrDefault(x => Igual(x["codigo"], codigo));
            if (c == null) return "codigo-inexistente";
            var usos = Lista(data, "pedidos").Children<JObject>().Where(p => Igual(p["codigo_promocional"], codigo)).ToList();
            if (DataHora(c["dt_final"]) < DateTime.Now || ((int)c["limite_total"] > 0 && usos.Count >= (int)c["limite_total"])) return "codigo-invalido";
            if (c["id_cidade"].Type != JTokenType.Null && (int)c["id_cidade"] != id_cidade) return "cidade-invalida";
            if (c["subdominio"].Type != JTokenType.Null && !Igual(c["subdominio"], subdominio)) return "estabelecimento-invalido";
            if ((int)c["limite_por_usuario"] > 0 && usos.Count(p => (int)p["id_usuario"] == (int)usuario["id_usuario"]) >= (int)c["limite_por_usuario"]) return "codigo-ja-utilizado";
            if ((int)c["apenas_primeiro_pedido"] == 1 && DoUsuario(data, "pedidos", usuario).Any()) return "apenas-primeiro-pedido";
            return null;
        }

        /// <summary>The user's voucher usable now in that store, null when none.</summary>
        internal static JObject Voucher(Data data, JObject usuario, int id_voucher, string subdominio) =>
            DoUsuario(data, "cupons", usuario).FirstOrDefault(c => (int)c["id_voucher"] == id_voucher && Disponivel(c)
                && (c["subdominio"].Type == JTokenType.Null || Igual(c["subdominio"], subdominio)));

        internal static JObject Cartao(Data data, JObject usuario, string cielo_creditcard_id) =>
            DoUsuario(data, "cartoes", usuario).FirstOrDefault(c => Igual(c["cielo_creditcard_id"], cielo_creditcard_id));

        internal static int QtdeEnderecos(Data data, JObject usuario) => DoUsuario(data, "enderecos", usuario).Count();

        /// <summary>Keeps a new order with the user's orders, received now; its voucher is then used.</summary>
        internal static int SalvarPedido(Data data, JObject usuario, JObject pedido)
        {
            int id = NovoId(data, "pedidos", "id_pedido");
            pedido["id_pedido"] = id;
            pedido["id_usuario"] = usuario["id_usuario"];
            pedido["status"] = "Recebido";
            pedido["status_pedido"] = new JArray(new JObject { ["datareg"] = pedido["dt_pedido"], ["passo"] = 1 });
            Lista(data, "pedidos").Add(pedido);
            var voucher = DoUsuario(data, "cupons", usuario).FirstOrDefault(c => (int)c["id_voucher"] == ((int?)pedido["id_voucher"] ?? 0));
            if (voucher != null) voucher["id_pedido"] = id;
            return id;
        }

        /// <summary>An address as the app reads it, with the store's delivery fee for its bairro (null where
        /// the store does not deliver).</summary>
        static JObject Endereco(Data data, JObject endereco, string subdominio)
        {
            var copia = (JObject)endereco.DeepClone();
            copia.Remove("id_usuario");
            copia["vr_taxa_entrega"] = data.Taxa(subdominio, (int)endereco["id_bairro"]);
            return copia;
        }

        /// <summary>Keeps the body's address in that address, its street, bairro and city as its CEP has them;
        /// answers it with the store's fee.</summary>
        static IResult SalvarEndereco(Data data, JObject endereco, JObject body)
        {
            JObject cep = data.Endereco((string)body["endereco"]["cep"]);
            foreach (string campo in new[] { "cep", "logradouro", "bairro", "id_bairro", "localidade", "uf", "ibge" })
                endereco[campo] = cep[campo];
            foreach (string campo in new[] { "numero_lograd", "complemento", "referencia" })
                endereco[campo] = body["endereco"][campo];
            return Ok(new { endereco = Endereco(data, endereco, (string)body["subdominio"]) });
        }

        static JArray Cartoes(Data data, JObject usuario) =>
            new JArray(DoUsuario(data, "cartoes", usuario).Select(c =>
            {
                var copia = (JObject)c.DeepClone();
                copia.Remove("id_usuario");
                return copia;
            }));

        static JObject PedidoDoUsuario(Data data, JObject usuario, JObject body) =>
            DoUsuario(data, "pedidos", usuario).FirstOrDefault(p => (int)p["id_pedido"] == (int)body["id_pedido"] && Igual(p["subdominio"], (string)body["subdominio"]));

        /// <summary>The weekday of the delivery date in Portuguese ("Sexta-feira").</summary>
        static string DiaSemana(JObject pedido)
        {
            string dia = DateTime.ParseExact((string)pedido["dt_entrega"], "dd/MM/yyyy", CultureInfo.InvariantCulture).ToString("dddd", new CultureInfo("pt-BR"));
            return char.ToUpper(dia[0]) + dia.Substring(1);
        }

        /// <summary>An unused voucher whose validity has not ended.</summary>
        static bool Disponivel(JObject cupom) => cupom["id_pedido"].Type == JTokenType.Null && DataHora(cupom["dt_validade"]) >= DateTime.Now;

        /// <summary>A cart item kept in a list under its id there, with the text of the option the cart linked to it (or null).</summary>
        static JObject ItemDaLista(JObject item, JToken opcoes, int id)
        {
            var copia = (JObject)item.DeepClone();
            copia["dopcao"] = opcoes?.Children<JObject>().FirstOrDefault(o => (int)o["id_pedido_item"] == (int)item["id_pedido_item"])?["dopcao"];
            copia["id_pedido_item"] = id;
            return copia;
        }

        /// <summary>The items of the body's id_lista when it is the user's, else null.</summary>
        static JArray ItensDaLista(Data data, JObject usuario, JObject body) =>
            (JArray)DoUsuario(data, "listas", usuario).FirstOrDefault(l => (int)l["id_lista"] == (int)body["id_lista"])?["itens"];

        static IResult ItensOk(JArray itens) => itens == null ? Retorno("lista-inexistente") : Ok(new
        {
            itens,
            opcoes = itens.Where(i => (string)i["dopcao"] != null).Select(i => new { id_pedido_item = (int)i["id_pedido_item"], dopcao = (string)i["dopcao"] }),
        });
    }
}
