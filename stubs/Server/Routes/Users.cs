// The app's users: sign-in and its tokens, the account's data and its deletion. Passwords are kept
// as the app sends them; mails (a new password, a deletion code) are written to the log instead of sent.
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static Server.ServerApp;

namespace Server
{
    static partial class Users
    {
        static readonly TimeSpan AccessValidity = TimeSpan.FromHours(1), RefreshValidity = TimeSpan.FromDays(30);

        public static void Map(WebApplication app, Data data)
        {
            Anonymous(app, data, "/v2/tryLoginEmail", body =>
            {
                JObject usuario = PorEmail(data, (string)body["email"]);
                if (usuario == null || (string)usuario["senha"] != (string)body["senha"]) return Retorno("unauthorized");
                return Entrada(data, usuario);
            });

            // Facebook's token is taken as given (no Facebook here to check it with): the account of that email,
            // new when there is none, with the Facebook name while it has no name of its own.
            Anonymous(app, data, "/v2/tryLoginFacebook", body =>
            {
                if (string.IsNullOrEmpty((string)body["access_token_facebook"]) || string.IsNullOrEmpty((string)body["email"])) return Retorno("unauthorized");
                JObject usuario = PorEmail(data, (string)body["email"]) ?? NovoUsuario(data, (string)body["email"], null);
                if (usuario["nome"].Type == JTokenType.Null) usuario["nome"] = body["nome"];
                return Entrada(data, usuario);
            });

            Anonymous(app, data, "/v2/tryCadastrarUsuario", body =>
            {
                if (CpfCnpjEmUso(data, body, null)) return Retorno("cpf-cnpj-exists");
                if (PorEmail(data, (string)body["email"]) != null) return Retorno("email-exists");
                JObject usuario = NovoUsuario(data, (string)body["email"], (string)body["senha"]);
                SetTipoPessoa(usuario, body);
                return Completar(data, usuario, body);
            });

            User(app, data, "/v2/tryCompletarCadastro", (usuario, body) => Completar(data, usuario, body));

            User(app, data, "/v2/getStatusPedido", (usuario, body) =>
            {
                JObject pedido = DoUsuario(data, "pedidos", usuario).FirstOrDefault(p => (int)p["id_pedido"] == (int)body["id_pedido"]);
                if (pedido == null) return Retorno("pedido-inexistente");
                Avancar(pedido);
                return Ok(new { status_pedido = pedido["status_pedido"], modo_entrega = pedido["modo_entrega"] });
            });

            Anonymous(app, data, "/v2/refreshToken", body =>
            {
                string refresh = (string)body["refresh_token"] ?? "";
                JObject usuario = data.RefreshTokens.TryGetValue(refresh, out Token token) && token.Expira > DateTime.UtcNow ? PorId(data, token.IdUsuario) : null;
                if (usuario == null) return Retorno("unauthorized");
                data.RefreshTokens.Remove(refresh);
                var (access_token, refresh_token) = NovosTokens(data, usuario);
                return Ok(new { access_token, refresh_token });
            });

            Anonymous(app, data, "/v2/tryRecuperarSenha", body =>
            {
                JObject usuario = PorEmail(data, (string)body["email"]);
                if (usuario == null) return Retorno("invalid-email");
                string senha = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
                usuario["senha"] = senha;
                Mail(usuario, "Sua senha foi redefinida. Nova senha: " + senha);
                return Ok();
            });

            Anonymous(app, data, "/v2/verificarCadastroEmail", body =>
                CpfCnpjEmUso(data, body, null) ? Retorno("cpf-cnpj-exists")
                : PorEmail(data, (string)body["email"]) != null ? Retorno("email-exists")
                : Ok());

            User(app, data, "/v2/tryAtuTipoPessoaEVNODOR", (usuario, body) =>
            {
                if (CpfCnpjEmUso(data, body, usuario)) return Retorno("cpf-cnpj-exists");
                SetTipoPessoa(usuario, body);
                return Ok();
            });

            User(app, data, "/v2/getTipoPessoaEVNODOR", (usuario, body) =>
                Ok(new { tipo_pessoa = usuario["tipo_pessoa"], cpf_cnpj = usuario["cpf_cnpj"], nome_responsavel = usuario["nome"] }));

            User(app, data, "/v2/tryAlterarCadastro", (usuario, body) =>
            {
                string email = (string)body["email"], novaSenha = (string)body["nova_senha"];
                JObject dono = PorEmail(data, email);
                if (CpfCnpjEmUso(data, body, usuario)) return Retorno("cpf-cnpj-exists");
                if (dono != null && dono != usuario) return Retorno("email-exists");
                // An account without a password (Facebook sign-in) that changes its e-mail needs one.
                if ((string)usuario["senha"] == null && string.IsNullOrEmpty(novaSenha) && dono == null) return Retorno("ask-new-password");
                foreach (string campo in new[] { "email", "nome", "ddd", "celular" })
                    usuario[campo] = body[campo];
                SetTipoPessoa(usuario, body);
                if (!string.IsNullOrEmpty(novaSenha)) usuario["senha"] = novaSenha;
                var (access_token, refresh_token) = NovosTokens(data, usuario);
                return Ok(new { access_token, refresh_token });
            });

            User(app, data, "/v2/solicitarRemocaoCadastro", (usuario, body) =>
            {
                usuario["codigo_remocao"] = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
                Mail(usuario, "Código para excluir seu cadastro: " + usuario["codigo_remocao"]);
                return Ok();
            });

            User(app, data, "/v2/validarCodigoRemoverCadastro", (usuario, body) =>
            {
                if ((string)usuario["codigo_remocao"] == null || (string)usuario["codigo_remocao"] != (string)body["codigo"]) return Retorno("codigo-invalido");
                int id = (int)usuario["id_usuario"];
                foreach (string lista in new[] { "enderecos", "cartoes", "cupons", "listas", "pedidos" })
                    foreach (var item in DoUsuario(data, lista, usuario).ToList()) item.Remove();
                usuario.Remove();
                foreach (var tokens in new[] { data.AccessTokens, data.RefreshTokens })
                    foreach (var t in tokens.Where(t => t.Value.IdUsuario == id).ToList()) tokens.Remove(t.Key);
                return Ok();
            });

            MapDadosDoUsuario(app, data);
        }

        static void Anonymous(WebApplication app, Data data, string path, Func<JObject, IResult> answer) =>
            app.MapPost(path, async (HttpRequest request) =>
            {
                JObject body = await Body(request);
                lock (data.Gate) return answer(body);
            });

        /// <summary>A user's call: a Bearer access token that is known and not expired; otherwise HTTP 401.</summary>
        static void User(WebApplication app, Data data, string path, Func<JObject, JObject, IResult> answer) =>
            app.MapPost(path, async (HttpRequest request) =>
            {
                JObject body = await Body(request);
                lock (data.Gate)
                {
                    JObject usuario = PorToken(data, request);
                    return usuario == null ? Results.Unauthorized() : answer(usuario, body);
                }
            });

        /// <summary>The user of a known, unexpired Bearer access token, else null.</summary>
        internal static JObject PorToken(Data data, HttpRequest request)
        {
            string auth = request.Headers.Authorization;
            return auth != null && auth.StartsWith("Bearer ") && data.AccessTokens.TryGetValue(auth.Substring(7), out Token token)
                && token.Expira > DateTime.UtcNow ? PorId(data, token.IdUsuario) : null;
        }

        /// <summary>The sign-in reply: new tokens, whether name and mobile are known, the name shown (the company's
        /// for a company), the vouchers and the first address.</summary>
        static IResult Entrada(Data data, JObject usuario)
        {
            var (access_token, refresh_token) = NovosTokens(data, usuario);
            JObject endereco = DoUsuario(data, "enderecos", usuario).FirstOrDefault();
            return Ok(new
            {
                access_token,
                refresh_token,
                cadastro_completo = new[] { "nome", "ddd", "celular" }.All(k => usuario[k].Type != JTokenType.Null) ? 1 : 0,
                nome = (string)usuario[(string)usuario["tipo_pessoa"] == "J" ? "razao_social" : "nome"],
                ddd = (string)usuario["ddd"],
                celular = (string)usuario["celular"],
                qtde_vouchers = DoUsuario(data, "cupons", usuario).Count(Disponivel),
                endereco = endereco == null ? null : Endereco(data, endereco, null),
            });
        }

        static IResult Completar(Data data, JObject usuario, JObject body)
        {
            foreach (string campo in new[] { "nome", "ddd", "celular" })
                usuario[campo] = body[campo];
            return Entrada(data, usuario);
        }

        static JObject NovoUsuario(Data data, string email, string senha)
        {
            var usuario = new JObject { ["id_usuario"] = NovoId(data, "usuarios", "id_usuario"), ["email"] = email, ["senha"] = senha };
            foreach (string campo in new[] { "nome", "ddd", "celular", "tipo_pessoa", "cpf_cnpj", "razao_social" })
                usuario[campo] = null;
            Lista(data, "usuarios").Add(usuario);
            return usuario;
        }

        /// <summary>Moves an order through its steps by the clock: 2 (separação) 20 minutes after it was placed,
        /// 3 (saiu para entrega, or ready for pickup) when its slot starts, 4 (entregue) in the middle of its slot.</summary>
        static void Avancar(JObject pedido)
        {
            var passos = (JArray)pedido["status_pedido"];
            DateTime Slot(string campo) => DateTime.ParseExact(pedido["dt_entrega"] + " " + pedido[campo], "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            DateTime inicio = Slot("horario_ini_entrega");
            DateTime[] horas = { DataHora(pedido["dt_pedido"]), DataHora(pedido["dt_pedido"]).AddMinutes(20), inicio, inicio + (Slot("horario_fim_entrega") - inicio) / 2 };
            for (int passo = passos.Count + 1; passo <= 4; passo++)
            {
                DateTime hora = new[] { horas[passo - 1], DataHora(passos.Last["datareg"]) }.Max();
                if (hora > DateTime.Now) break;
                passos.Add(new JObject { ["datareg"] = hora.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), ["passo"] = passo });
                pedido["status"] = new[] { "Em separação", (int?)pedido["modo_entrega"] == 1 ? "Pronto para retirada" : "Saiu para entrega", "Entregue" }[passo - 2];
                if (passo == 4) pedido["datareg_finalizado"] = passos.Last["datareg"];
            }
        }

        static (string, string) NovosTokens(Data data, JObject usuario)
        {
            string access = NovoToken(), refresh = NovoToken();
            data.AccessTokens[access] = new Token { IdUsuario = (int)usuario["id_usuario"], Expira = DateTime.UtcNow + AccessValidity };
            data.RefreshTokens[refresh] = new Token { IdUsuario = (int)usuario["id_usuario"], Expira = DateTime.UtcNow + RefreshValidity };
            return (access, refresh);
        }

        static string NovoToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();

        static void Mail(JObject usuario, string texto) => Console.WriteLine("[e-mail para " + usuario["email"] + "] " + texto);

        static void SetTipoPessoa(JObject usuario, JObject body)
        {
            usuario["tipo_pessoa"] = body["tipo_pessoa"];
            usuario["cpf_cnpj"] = Digitos((string)body["cpf_cnpj"]);
            usuario["razao_social"] = (string)body["tipo_pessoa"] == "J" ? body["razao_social"] : null;
        }

        /// <summary>Whether another user than that one has the body's cpf_cnpj (masked or not).</summary>
        static bool CpfCnpjEmUso(Data data, JObject body, JObject usuario) =>
            Lista(data, "usuarios").Children<JObject>().Any(u => u != usuario && (string)u["cpf_cnpj"] != null && (string)u["cpf_cnpj"] == Digitos((string)body["cpf_cnpj"]));

        static string Digitos(string texto) => new string((texto ?? "").Where(char.IsDigit).ToArray());

        static JArray Lista(Data data, string nome) => (JArray)data.Seed[nome];

        static JObject PorEmail(Data data, string email) => Lista(data, "usuarios").Children<JObject>().FirstOrDefault(u => Igual(u["email"], email));

        static JObject PorId(Data data, int id) => Lista(data, "usuarios").Children<JObject>().FirstOrDefault(u => (int)u["id_usuario"] == id);

        /// <summary>The entries of that list (addresses, cards ...) that belong to the user.</summary>
        static IEnumerable<JObject> DoUsuario(Data data, string nome, JObject usuario) =>
            Lista(data, nome).Children<JObject>().Where(o => (int)o["id_usuario"] == (int)usuario["id_usuario"]);

        static int NovoId(Data data, string nome, string campo) => Lista(data, nome).Select(o => (int)o[campo]).DefaultIfEmpty(0).Max() + 1;

        static bool Igual(JToken valor, string texto) => valor != null && valor.Type != JTokenType.Null && string.Equals((string)valor, texto, StringComparison.OrdinalIgnoreCase);

        static DateTime DataHora(JToken valor) => DateTime.ParseExact((string)valor, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
