/*
 * Wraps the backend's POST endpoints under ApiHelper.apiHost. Each public method builds an
 * anonymous object whose property names become the JSON keys, renamed where the backend's names
 * differ. It passes that object to one of two senders. Anonima serves calls made before sign-in
 * and uses Basic credentials. DoUsuario serves a signed-in Usuario: it uses its Bearer token, adds
 * the user's email to the body and refreshes the token once on HTTP 401. Both return the response
 * body as a string, or a small retorno JSON of their own on failure, so callers parse one shape;
 * EnviarContato alone parses the reply itself.
 */
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RaltaTor.Api
{
    /// <summary>
    /// The user's calls to the backend: sign-in and account, addresses, orders, coupons, cards and
    /// shopping lists. Each answers the backend's JSON ("retorno" and the fields the screens read).
    /// </summary>
    internal class UsuariosApp
    {
        /// <summary>
        /// Base64 of the ASCII user:password pair, as the Basic scheme expects; for "a:b" it is
        /// "YTpi". Built once per instance and read only by Anonima.
        /// </summary>
        private string credentials;
        /// <summary>
        /// May be null. DoUsuario then skips the refresh and answers a 401 with unauthorized
        /// directly.
        /// </summary>
        LoginHelper LoginHelper;

        public UsuariosApp(LoginHelper LoginHelper)
        {
            var userValue = "<API_USER>";
            var passValue = "<API_PASSWORD>";
            credentials = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(userValue + ":" + passValue));

            // Ativa pinagem do certificado
            System.Net.ServicePointManager.ServerCertificateValidationCallback += CertificatePinning.PinPublicKey;

            this.LoginHelper = LoginHelper;
        }

        /// <summary>
        /// The last argument of each call is only the label that ExceptionTracking logs a failure
        /// under.
        /// </summary>
        public Task<string> TryLoginEmail(string email, string senha, string versao, string origem) =>
            Anonima("/v2/tryLoginEmail", new { email, senha, versao, origem }, "TryLoginEmail");

        public Task<string> TryLoginFacebook(string accessToken, string nome, string email, string versao, string origem) =>
            Anonima("/v2/tryLoginFacebook", new { access_token_facebook = accessToken, nome, email, versao, origem }, "TryLoginFacebook");

        /// <summary>
        /// The C# parameter names map to the backend's snake_case keys here; for example,
        /// tipoPessoa is sent as tipo_pessoa and cpfCnpj as cpf_cnpj.
        /// </summary>
        public Task<string> TryCadastrarUsuario(string email, string senha, string tipoPessoa, string cpfCnpj, string razaoSocial, string nome, string ddd, string celular, string versao, string origem) =>
            Anonima("/v2/tryCadastrarUsuario", new { email, senha, tipo_pessoa = tipoPessoa, cpf_cnpj = cpfCnpj, razao_social = razaoSocial, nome, ddd, celular, versao, origem }, "TryCadastrarUsuario");

        public Task<string> TryCompletarCadastro(Usuario usuario, string nome, string ddd, string celular) =>
            DoUsuario(usuario, "/v2/tryCompletarCadastro", new { nome, ddd, celular }, "TryCompletarCadastro");

        /// <summary>
        /// The body nests the whole Endereco under endereco, beside subdominio and the
        /// email_usuario that DoUsuario adds:
        /// {"endereco":{...},"subdominio":...,"email_usuario":...}.
        /// </summary>
        public Task<string> TryCadastrarEndereco(Usuario usuario, Endereco endereco, string subdominio) =>
            DoUsuario(usuario, "/v2/tryCadastrarEndereco", new { endereco, subdominio }, "TryCadastrarEndereco");

        public Task<string> TryAlterarEndereco(Usuario usuario, Endereco endereco, string subdominio) =>
            DoUsuario(usuario, "/v2/tryAlterarEndereco", new { endereco, subdominio }, "TryAlterarEndereco");

        public Task<string> GetStatusPedido(Usuario usuario, int id_pedido) =>
            DoUsuario(usuario, "/v2/getStatusPedido", new { id_pedido }, "GetStatusPedido");

        public Task<string> TryRecuperarSenha(string email) =>
            Anonima("/v2/tryRecuperarSenha", new { email }, "TryRecuperarSenha");

        public Task<string> VerificarCadastroEmail(string email, string senha, string tipoPessoa, string cpfCnpj, string razaoSocial) =>
            Anonima("/v2/verificarCadastroEmail", new { email, senha, tipo_pessoa = tipoPessoa, cpf_cnpj = cpfCnpj, razao_social = razaoSocial }, "VerificarCadastroEmail");

        public Task<string> TryAtuTipoPessoaEVNODOR(Usuario usuario, string tipoPessoa, string cpfCnpj, string razaoSocial) =>
            DoUsuario(usuario, "/v2/tryAtuTipoPessoaEVNODOR", new { tipo_pessoa = tipoPessoa, cpf_cnpj = cpfCnpj, razao_social = razaoSocial }, "TryAtuTipoPessoaEVNODOR");

        /// <summary>
        /// An empty object still gets email_usuario, so the body sent is {"email_usuario":...}.
        /// </summary>
        public Task<string> GetTipoPessoaEVNODOR(Usuario usuario) =>
            DoUsuario(usuario, "/v2/getTipoPessoaEVNODOR", new { }, "GetTipoPessoaEVNODOR");

        public Task<string> TryAlterarCadastro(Usuario usuario, string email, string nome, string ddd, string celular, string novaSenha, string tipoPessoa, string cpfCnpj, string razaoSocial) =>
            DoUsuario(usuario, "/v2/tryAlterarCadastro", new { email, nome, ddd, celular, nova_senha = novaSenha, tipo_pessoa = tipoPessoa, cpf_cnpj = cpfCnpj, razao_social = razaoSocial }, "TryAlterarCadastro");

        public Task<string> SolicitarRemocaoCadastro(Usuario usuario) =>
            DoUsuario(usuario, "/v2/solicitarRemocaoCadastro", new { }, "SolicitarRemocaoCadastro");

        public Task<string> ValidarCodigoRemoverCadastro(Usuario usuario, string codigo) =>
            DoUsuario(usuario, "/v2/validarCodigoRemoverCadastro", new { codigo }, "ValidarCodigoRemoverCadastro");

        public Task<string> GetEnderecos(Usuario usuario, string subdominio) =>
            DoUsuario(usuario, "/v2/getEnderecos", new { subdominio }, "GetEnderecos");

        public Task<string> RemoverEndereco(Usuario usuario, int id_endereco) =>
            DoUsuario(usuario, "/v2/removerEndereco", new { id_endereco }, "RemoverEndereco");

        public Task<string> GetPedidos(Usuario usuario) =>
            DoUsuario(usuario, "/v2/getPedidos", new { }, "GetPedidos");

        public Task<string> GetDadosPedido(Usuario usuario, int id_pedido, string subdominio) =>
            DoUsuario(usuario, "/v2/getDadosPedido", new { id_pedido, subdominio }, "GetDadosPedido");

        public Task<string> AvaliarPedido(Usuario usuario, int id_pedido, string subdominio, float nota, string comentario) =>
            DoUsuario(usuario, "/v2/avaliarPedido", new { id_pedido, subdominio, nota, comentario }, "AvaliarPedido");

        public Task<string> GetUsuarioCupons(Usuario usuario, string subdominio, bool somenteDisponiveis) =>
            DoUsuario(usuario, "/v2/getUsuarioCupons", new { subdominio, somente_disponiveis = somenteDisponiveis }, "GetUsuarioCupons");

        public Task<string> VerificarCodigoPromocional(Usuario usuario, string codigo, int id_cidade, string subdominio) =>
            DoUsuario(usuario, "/v2/verificarCodigoPromocional", new { codigo, id_cidade, subdominio }, "VerificarCodigoPromocional");

        public Task<string> GetCartoes(Usuario usuario) =>
            DoUsuario(usuario, "/v2/getCartoes", new { }, "GetCartoes");

        /// <summary>
        /// The parameter names differ from the keys sent: cardToken, cvv and bandeira go out under
        /// the backend's own key names, while last4 and cpf_cnpj keep theirs.
        /// </summary>
        public Task<string> ArmazenarCartao(Usuario usuario, string cardToken, string cvv, string last4, string bandeira, string cpf_cnpj) =>
            DoUsuario(usuario, "/v2/armazenarCartao", new { cielo_creditcard_id = cardToken, cielo_cvv = cvv, last4, dbandeira = bandeira, cpf_cnpj }, "ArmazenarCartao");

        public Task<string> RemoverCartao(Usuario usuario, int id_cartao) =>
            DoUsuario(usuario, "/v2/removerCartao", new { id_usuario_app_cartao = id_cartao }, "RemoverCartao");

        public Task<string> GetListasCompraEVNODOR(Usuario usuario, string subdominio) =>
            DoUsuario(usuario, "/v2/getListasCompraEVNODOR", new { subdominio }, "GetListasCompraEVNODOR");

        /// <summary>
        /// nome travels as dlista; itens and opcoes are serialized as JSON arrays of their models.
        /// </summary>
        public Task<string> TryCadastrarListaCompraEVNODOR(Usuario usuario, string subdominio, string nome, List<TblPedidoItens> itens, List<TblPedidoItensOpcoesEVNODOR> opcoes) =>
            DoUsuario(usuario, "/v2/tryCadastrarListaCompraEVNODOR", new { subdominio, dlista = nome, itens, opcoes }, "TryCadastrarListaCompraEVNODOR");

        public Task<string> InsertItemListaComprasEVNODOR(Usuario usuario, string subdominio, int id_lista, TblPedidoItens item, TblPedidoItensOpcoesEVNODOR opcao) =>
            DoUsuario(usuario, "/v2/insertItemListaComprasEVNODOR", new { subdominio, id_lista, item, opcao }, "InsertItemListaComprasEVNODOR");

        public Task<string> GetItensListaComprasEVNODOR(Usuario usuario, int id_lista) =>
            DoUsuario(usuario, "/v2/getItensListaComprasEVNODOR", new { id_lista }, "GetItensListaComprasEVNODOR");

        public Task<string> UpdateItemListaComprasEVNODOR(Usuario usuario, int id_lista, TblPedidoItens item) =>
            DoUsuario(usuario, "/v2/updateItemListaComprasEVNODOR", new { id_lista, item }, "UpdateItemListaComprasEVNODOR");

        public Task<string> RemoverItemListaComprasEVNODOR(Usuario usuario, int id_lista, int id_pedido_item) =>
            DoUsuario(usuario, "/v2/removerItemListaComprasEVNODOR", new { id_lista, id_pedido_item }, "RemoverItemListaComprasEVNODOR");

        public async Task<bool> EnviarContato(string email, string assunto, string mensagem, string subdominio)
        {
            // True only when the reply's retorno is ok. Anonima's error fallback parses to retorno
            // "error" and so gives false.
            var obj = JsonConvert.DeserializeAnonymousType(await Anonima("/v2/enviarContato", new { email, assunto, mensagem, subdominio }, "EnviarContato"), new { retorno = "" });
            return obj.retorno == "ok";
        }

        /// <summary>
        /// An anonymous call: Basic credentials and the fields as a JSON body. A failure is logged and
        /// answered as {retorno: "error"}.
        /// </summary>
        private async Task<string> Anonima(string caminho, object campos, string metodo)
        {
            try
            {
                // A new client and handler for each call, disposed when the using block ends.
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    // The fields go as StringContent, whose default media type is text/plain with
                    // UTF-8. The body is returned whatever the HTTP status.
                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + caminho, new StringContent(JsonConvert.SerializeObject(campos)));
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: " + metodo, e);
                // The key is unquoted, but Json.NET still reads it, so callers find retorno equal
                // to "error".
                return "{retorno: \"error\"}";
            }
        }

        /// <summary>
        /// A user's call: the Bearer access token, and "email_usuario" beside the fields in the body. A null
        /// usuario answers "unauthorized" without a request. On HTTP 401 the tokens are refreshed (on that same
        /// Usuario) and the call is repeated once; a refused refresh, or a second 401, answers "unauthorized".
        /// A failure is logged and answered as {retorno: "error"}.
        /// </summary>
        private async Task<string> DoUsuario(Usuario usuario, string caminho, object campos, string metodo, bool repetida = false)
        {
            // No request is made without a user. Callers get the same answer as for an expired
            // session.
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);
                    JObject json = JObject.FromObject(campos);
                    // Added after the caller's fields, so a field of the same name would be
                    // overwritten by the user's email.
                    json["email_usuario"] = usuario.email;

                    // Formatting.None sends the JSON on one line with no indentation.
                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + caminho, new StringContent(json.ToString(Formatting.None)));
                    // Only 401 gets special handling. Any other status returns its body as it is,
                    // for the caller to read retorno from.
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        // TryRefreshToken is called without await and its bool decides. The
                        // repeated call builds a new client and body and reads usuario.accessToken
                        // again, so it sends the token the refresh left there.
                        if (!repetida && LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await DoUsuario(usuario, caminho, campos, metodo, true);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                // Covers exceptions from the request and from reading the body. A repeated call
                // has its own handler and returns its own error string.
                ExceptionTracking.logException("Api.UsuariosApp: " + metodo, e);
                return "{retorno: \"error\"}";
            }
        }
    }
}
