/*
 * Wraps the product endpoints of a remote HTTP API behind async methods that each return the raw
 * response body as a string. The constructor builds one Basic authorization value per instance and
 * registers a certificate-pinning callback. Every method then creates its own HttpClient with a
 * native message handler and attaches that header. It then issues either a GET with values placed
 * in the URL path or a POST with a JSON body. Any failure is logged with ExceptionTracking and
 * turned into a fixed error string, so callers get a string rather than an exception and must
 * inspect the body to tell success from failure.
 */
using RaltaTor.Helpers;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace RaltaTor.Api
{
    internal class Produtos
    {
        /// <summary>
        /// Base64 of the ASCII text "key:secret", the form the HTTP Basic scheme expects; set once
        /// in the constructor and reused by every request this instance makes.
        /// </summary>
        private string credentials;

        public Produtos()
        {
            var c = "YOUR_API_KEY";
            var e = "YOUR_API_SECRET";
            credentials = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(c + ":" + e));
            // ServicePointManager is static, so the callback joins the process-wide server
            // certificate validation chain rather than applying only to this instance.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += RaltaTor.Helpers.CertificatePinning.PinPublicKey;
        }

        public async Task<string> GetProdutosByColecao(string subdominio, int id, int ordem, int offset)
        {
            try
            {
                // A fresh client and handler for each call, both disposed when the using block
                // ends.
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    // Path segments follow the parameter order; for example, subdominio "loja", id
                    // 3, ordem 1 and offset 40 give apiHost +
                    // "/v3/getProdutosByColecao/loja/3/1/40". GetStringAsync throws on a
                    // non-success status, which lands in the catch below.
                    return await client.GetStringAsync(ApiHelper.apiHost + "/v3/getProdutosByColecao/" + subdominio + "/" + id + "/" + ordem + "/" + offset);
                }
            }
            catch (Exception e)
            {
                RaltaTor.Helpers.ExceptionTracking.logException("Api.Estabelecimentos: getProdutosByColecao", e);
                // Returned in place of a response body. This text has a space after the colon,
                // while GetProdutosByCategoria and the search methods omit it, which matters to
                // callers that compare the text exactly.
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> GetProdutosPromocionaisEVNODOR(string subdominio, int offset)
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    // Same pattern as GetProdutosByColecao with only two path segments; for
                    // example, "loja" and offset 0 give
                    // "/v3/getProdutosPromocionaisEVNODOR/loja/0".
                    return await client.GetStringAsync(ApiHelper.apiHost + "/v3/getProdutosPromocionaisEVNODOR/" + subdominio + "/" + offset);
                }
            }
            catch (Exception e)
            {
                RaltaTor.Helpers.ExceptionTracking.logException("Api.Estabelecimentos: GetProdutosPromocionaisEVNODOR", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> GetProdutosByCategoria(string subdominio, int id_grupo, int offset, string ordenacao = "alfabetica")
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    // A fixed "0" segment sits between offset and ordering. With subdominio
                    // "loja", id_grupo 5, offset 20 and the default ordering, the path is
                    // "/v3/getProdutosByCategoria/loja/5/20/0/alfabetica".
                    var result = await client.GetStringAsync(ApiHelper.apiHost + "/v3/getProdutosByCategoria/" + subdominio + "/" + id_grupo + "/" + offset + "/0/" + ordenacao);
                    return result;
                }
            }
            catch (Exception e)
            {
                RaltaTor.Helpers.ExceptionTracking.logException("Api.Produtos: GetProdutosByCategoria", e);
                return "{retorno:\"error\"}";
            }
        }

        public async Task<string> SearchProdutos(string termo, int id_colecao, int id_secao, int id_grupo, int somentePromocoes, int offset, string ordenacao, string subdominio, int somentePeriodoEspecial = 0)
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    // All filters travel in the POST body rather than the URL. Json.NET keeps the
                    // anonymous type's property names, so the server receives keys such as "termo"
                    // and "somentePeriodoEspecial", the latter being 0 unless the caller passes
                    // it.
                    var model = new
                    {
                        termo = termo,
                        id_colecao = id_colecao,
                        id_secao = id_secao,
                        id_grupo = id_grupo,
                        somentePromocoes = somentePromocoes,
                        offset = offset,
                        ordenacao = ordenacao,
                        subdominio = subdominio,
                        somentePeriodoEspecial = somentePeriodoEspecial
                    };

                    string json = JsonConvert.SerializeObject(model);

                    string apiUrl = ApiHelper.apiHost + "/v3/searchProdutos";
                    using (var req = new HttpRequestMessage(HttpMethod.Post, apiUrl))
                    {
                        // StringContent without a media type sends the JSON as text/plain with
                        // UTF-8 encoding.
                        req.Content = new StringContent(json);

                        HttpResponseMessage response = await client.SendAsync(req);
                        // An error status throws and ends in the catch below. By this point
                        // SendAsync has already read the body, so .Result returns without waiting.
                        response.EnsureSuccessStatusCode();
                        var result = response.Content.ReadAsStringAsync().Result;

                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                RaltaTor.Helpers.ExceptionTracking.logException("Api.Produtos: SearchProdutos", e);
                return "{retorno:\"error\"}";
            }
        }

        public async Task<string> SearchRegisterClick(string dfid, string termo)
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    // Posts just these two values to the v2 endpoint; the response body comes back
                    // as text like every other method here.
                    var model = new
                    {
                        dfid = dfid,
                        termo = termo
                    };
                    string json = JsonConvert.SerializeObject(model);

                    string apiUrl = ApiHelper.apiHost + "/v2/searchRegisterClick";
                    using (var req = new HttpRequestMessage(HttpMethod.Post, apiUrl))
                    {
                        req.Content = new StringContent(json);

                        HttpResponseMessage response = await client.SendAsync(req);
                        // A non-success status throws here, so the catch logs it and returns the
                        // error string, as in SearchProdutos.
                        response.EnsureSuccessStatusCode();
                        var result = response.Content.ReadAsStringAsync().Result;

                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                RaltaTor.Helpers.ExceptionTracking.logException("Api.Produtos: SearchRegisterClick", e);
                return "{retorno:\"error\"}";
            }
        }

        public async Task<string> SearchCodBarras(string subdominio, string cod_barras)
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    // The barcode is appended as the last path segment; for example, subdominio
                    // "loja" and cod_barras "789" give "/v2/searchCodBarrasEVNODOR/loja/789".
                    return await client.GetStringAsync(ApiHelper.apiHost + "/v2/searchCodBarrasEVNODOR/" + subdominio + "/" + cod_barras);
                }
            }
            catch (Exception e)
            {
                RaltaTor.Helpers.ExceptionTracking.logException("Api.Estabelecimentos: SearchCodBarras", e);
                return "{retorno: \"error\"}";
            }
        }
    }
}
