/*
 * Wraps a remote HTTP API for establishments, menus, delivery, loyalty and checkout. Each method
 * builds its own HttpClient, sets either Basic auth from the shared credentials or Bearer auth
 * from the user's access token, and calls a path under ApiHelper.apiHost. It then either
 * deserializes a {retorno, payload} envelope or hands back the raw response body. Exceptions
 * raised inside a method's try block are logged through ExceptionTracking and turned into null or
 * a small literal error string. The bearer-token POST methods react to a 401 by asking the
 * LoginHelper given to the constructor for a token refresh and then calling themselves again.
 */
using Android.Util;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RaltaTor.Api
{
    /// <summary>
    /// Holds no per-request state. Each call creates and disposes its own HttpClient, so an
    /// instance is only the Basic credentials plus the LoginHelper used for 401 retries.
    /// </summary>
    internal class Estabelecimentos
    {
        /// <summary>
        /// Base64 of "user:password" in ASCII, the standard HTTP Basic token. It is built once in
        /// the constructor and reused by every method that does not send a bearer token.
        /// </summary>
        private string credentials;
        /// <summary>
        /// Used only by the methods that handle a 401 response. Its TryRefreshToken result decides
        /// between retrying the call and returning the unauthorized literal.
        /// </summary>
        LoginHelper LoginHelper;

        /// <summary>
        /// Must run before any request, because every Basic-auth call reads credentials, which is
        /// set only here. It also hooks the process-wide ServicePointManager certificate validation
        /// callback to CertificatePinning.PinPublicKey.
        /// </summary>
        public Estabelecimentos(LoginHelper LoginHelper) {
            var userValue = "<API_USER>";
            var passValue = "<API_PASSWORD>";
            // User and password are joined with a colon before encoding, as HTTP Basic requires.
            // ASCII encoding means any non-ASCII character would not survive the conversion.
            credentials = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(userValue + ":" + passValue));

            // Ativa pinagem do certificado
            System.Net.ServicePointManager.ServerCertificateValidationCallback += CertificatePinning.PinPublicKey;

            // Stored for the retry paths. A null helper would only surface as an exception, which
            // is caught and logged, the first time a 401 is received.
            this.LoginHelper = LoginHelper;
        }

        /// <summary>
        /// Fetches one establishment by subdomain. somenteTxPromocional is sent verbatim as the
        /// last path segment, for example "abc" and 1 give /v2/getEstabelecimento/abc/1. The method
        /// returns null on any failure, so callers must null-check.
        /// </summary>
        public async Task<Models.Estabelecimentos> GetEstabelecimento(string subdominio, int somenteTxPromocional = 0)
        {
            try
            {
                // A new client and handler are created per call and disposed by the using block.
                // Nothing is shared between concurrent requests except the credentials string.
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    // GetStringAsync throws on non-success HTTP status codes. Such responses
                    // therefore go to the catch block and yield null, rather than being parsed.
                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getEstabelecimento/" + subdominio + "/" + somenteTxPromocional);

                    // This anonymous instance only serves as a type template for
                    // DeserializeAnonymousType. Its field names must match the JSON keys "retorno"
                    // and "estabelecimento" exactly, or the values stay at their defaults.
                    var estab_cat = new { retorno = "", estabelecimento = new Models.Estabelecimentos() };
                    var obj = JsonConvert.DeserializeAnonymousType(response, estab_cat);

                    // Only the exact string "ok" is accepted. Any other value, including a missing
                    // field (which leaves retorno as ""), raises an exception that the catch turns
                    // into null.
                    if (obj.retorno == "ok")
                        return obj.estabelecimento;
                    else
                        throw new Exception("Retorno inválido da API.");
                }
            }
            catch (Exception e)
            {
                // Logging happens before the null return. That way, a null result from this method
                // always has a matching log entry under this tag.
                ExceptionTracking.logException("Api.Estabelecimentos: GetEstabelecimento", e);
                return null;
            }
        }

        /// <summary>
        /// Same envelope pattern as GetEstabelecimento, but it reads the "estabelecimentos" array
        /// for a city id. A successful response with an empty array returns an empty list, not
        /// null, so the two cases stay distinguishable.
        /// </summary>
        public async Task<List<Models.Estabelecimentos>> GetEstabelecimentosByCidade(int id_cidade, int somenteTxPromocional = 0)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    // Both integers are concatenated into the path. City 7 with the flag 0 gives
                    // /v2/getEstabelecimentosByCidade/7/0.
                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getEstabelecimentosByCidade/" + id_cidade + "/" + somenteTxPromocional);

                    var estabs = new { retorno = "", estabelecimentos = new List<Models.Estabelecimentos>() };
                    var obj = JsonConvert.DeserializeAnonymousType(response, estabs);

                    // The list returned is whatever the JSON held. If the key was absent it stays
                    // the empty list from the template, though a JSON null value could still make
                    // it null.
                    if (obj.retorno == "ok")
                        return obj.estabelecimentos;
                    else
                        throw new Exception("Retorno inválido da API.");
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetEstabelecimentosByCidade", e);
                return null;
            }
        }

        /// <summary>
        /// Returns the raw JSON body unparsed, leaving interpretation to the caller. On failure the
        /// caller instead receives a literal whose retorno is "error", so it must handle both
        /// shapes.
        /// </summary>
        public async Task<string> GetCountPromocoesByCidade(int id_cidade)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    // No envelope check happens here, so a successful body with retorno other than
                    // "ok" is passed through unchanged.
                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/GetCountPromocoesByCidade/" + id_cidade);

                    return response;
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetCountPromocoesByCidade", e);
                // This fallback is not produced by JsonConvert. Any parser the caller uses has to
                // accept this exact literal text.
                return "{retorno: \"error\"}";
            }
        }

        /// <summary>
        /// Raw-body counterpart of GetCountPromocoesByCidade, keyed by subdomain. It uses the same
        /// error literal on failure.
        /// </summary>
        public async Task<string> GetCountPromocoesEstab(string subdominio)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getCountPromocoesEstab/" + subdominio);

                    return response;
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetCountPromocoesEstab", e);
                return "{retorno: \"error\"}";
            }
        }

        /// <summary>
        /// Lists loyalty-program establishments in a city. It works with or without a logged-in
        /// user: a non-null usuario switches both the auth scheme and the request body.
        /// </summary>
        public async Task<string> GetEstabelecimentosProgramaFidelidade(int id_cidade, Usuario usuario)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    string json;
                    // With a user, the body carries the user's email and the request uses that
                    // user's bearer token. Without one, only the city id is sent, under the shared
                    // Basic credentials.
                    if (usuario != null)
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);
                        json = JsonConvert.SerializeObject(new
                        {
                            id_cidade,
                            email_usuario = usuario.email
                        });
                    }
                    else
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                        // Anonymous-object serialization uses the variable name as the key. This
                        // produces {"id_cidade":N}, which is the field name the endpoint receives.
                        json = JsonConvert.SerializeObject(new { id_cidade });
                    }

                    var url = ApiHelper.apiHost + "/v2/getEstabelecimentosProgramaFidelidade";

                    // Unlike the GET helpers, SendAsync does not throw on error status codes.
                    // Every non-401 status, including server errors, falls through to returning
                    // the body as-is.
                    using (var req = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        req.Content = new StringContent(json);

                        HttpResponseMessage response = await client.SendAsync(req);
                        // A 401 triggers a single refresh attempt, then a full recursive call with
                        // the same arguments. The retry re-reads usuario.accessToken, so it sends
                        // a new token only if the refresh updated that same object.
                        if ((int)response.StatusCode == 401) // unauthorized
                        {
                            // When usuario is null the request used Basic auth. A 401 here still
                            // asks the LoginHelper to refresh a user token before retrying.
                            bool tentaNovamente = LoginHelper.TryRefreshToken();
                            if (tentaNovamente)
                                return await GetEstabelecimentosProgramaFidelidade(id_cidade, usuario);
                            else
                                return "{retorno: \"unauthorized\"}";
                        }
                        else
                        {
                            // Reads the body of any status other than 401. The caller receives
                            // error bodies from the server exactly as they came.
                            return response.Content.ReadAsStringAsync().Result;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetEstabelecimentosProgramaFidelidade", e);
                // Covers network failures and exceptions from the recursive retry. Those surface
                // here as the generic error literal rather than "unauthorized".
                return "{retorno: \"error\"}";
            }
        }

        /// <summary>
        /// Loyalty-program details for one establishment and the current user. usuario is required:
        /// a null value throws on accessToken, and the catch turns that into the error literal.
        /// </summary>
        public async Task<string> GetProgramaFidelidadeEstab(string subdominio, Usuario usuario)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    // Always uses the bearer scheme, so this endpoint depends on a valid user
                    // token. There is no Basic-auth fallback as in
                    // GetEstabelecimentosProgramaFidelidade.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { subdominio, email_usuario = usuario.email });

                    var url = ApiHelper.apiHost + "/v2/getProgramaFidelidadeEstab";

                    using (var req = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        req.Content = new StringContent(json);

                        HttpResponseMessage response = await client.SendAsync(req);
                        if ((int)response.StatusCode == 401) // unauthorized
                        {
                            bool tentaNovamente = LoginHelper.TryRefreshToken();
                            // Same refresh-then-recurse handling as the other bearer POSTs. Each
                            // further 401 after a successful refresh starts another refresh and
                            // call.
                            if (tentaNovamente)
                                return await GetProgramaFidelidadeEstab(subdominio, usuario);
                            else
                                return "{retorno: \"unauthorized\"}";
                        }
                        else
                        {
                            return response.Content.ReadAsStringAsync().Result;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetEstabelecimentosProgramaFidelidade", e);
                return "{retorno: \"error\"}";
            }
        }

        /// <summary>
        /// Asks the server for the delivery fee that applies to this user at this establishment. It
        /// sends the user's email and the usuario.endereco object as it currently stands.
        /// </summary>
        public async Task<string> GetUsuarioFrete(string subdominio, Usuario usuario)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    // endereco is serialized in full by Newtonsoft. Whatever public members the
                    // address model exposes become the JSON fields sent to the server.
                    var json = JsonConvert.SerializeObject(new { subdominio, email_usuario = usuario.email, endereco = usuario.endereco });

                    var url = ApiHelper.apiHost + "/v2/getUsuarioFrete";

                    using (var req = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        req.Content = new StringContent(json);

                        HttpResponseMessage response = await client.SendAsync(req);
                        if ((int)response.StatusCode == 401) // unauthorized
                        {
                            bool tentaNovamente = LoginHelper.TryRefreshToken();
                            if (tentaNovamente)
                                return await GetUsuarioFrete(subdominio, usuario);
                            else
                                return "{retorno: \"unauthorized\"}";
                        }
                        else
                        {
                            return response.Content.ReadAsStringAsync().Result;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetUsuarioFrete", e);
                return "{retorno: \"error\"}";
            }
        }

        /// <summary>
        /// Opening hours by subdomain, using the {retorno, horarios_funcionamento} envelope. It
        /// returns null on any failure or on a retorno other than "ok".
        /// </summary>
        public async Task<List<HorariosFuncionamento>> GetHorariosFuncionamento(string subdominio)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getHorariosFuncionamentoBySubdominio/" + subdominio);

                    var results = new { retorno = "", horarios_funcionamento = new List<HorariosFuncionamento>() };
                    var obj = JsonConvert.DeserializeAnonymousType(response, results);

                    if (obj.retorno == "ok")
                        return obj.horarios_funcionamento;
                    else
                        throw new Exception("Retorno inválido da API.");
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetFormasPagto", e);
                return null;
            }
        }

        /// <summary>
        /// Payment method types by subdomain. Returns null when the call fails or the envelope is
        /// not "ok".
        /// </summary>
        public async Task<List<TiposFormasPagto>> GetFormasPagto(string subdominio)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    // The three trailing segments are fixed at 0/0/1 for every call. Only the
                    // subdomain varies, for example /v2/getFormasPagtoBySubdominio/abc/0/0/1.
                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getFormasPagtoBySubdominio/" + subdominio + "/0/0/1");

                    var results = new { retorno = "", tipos_pagto = new List<TiposFormasPagto>() };
                    var obj = JsonConvert.DeserializeAnonymousType(response, results);

                    if (obj.retorno == "ok")
                        return obj.tipos_pagto;
                    else
                        throw new Exception("Retorno inválido da API.");
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetFormasPagto", e);
                return null;
            }
        }

        /// <summary>
        /// Fetches collections through the v3 path, unlike most methods here, which use v2. The
        /// result is unpacked from the "colecoes" key.
        /// </summary>
        public async Task<List<EVNODORColecoes>> GetColecoes(string subdominio)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v3/getColecoesBySubdominio/" + subdominio);

                    var results = new { retorno = "", colecoes = new List<EVNODORColecoes>() };
                    var obj = JsonConvert.DeserializeAnonymousType(response, results);

                    if (obj.retorno == "ok")
                        return obj.colecoes;
                    else
                        throw new Exception("Retorno inválido da API.");
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Colecoes: GetColecoes", e);
                return null;
            }
        }

        /// <summary>
        /// Delivery fees by subdomain, optionally filtered by city. Returns null on failure.
        /// </summary>
        public async Task<List<TaxasEntrega>> GetTaxasEntrega(string subdominio, int? id_cidade = null)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    // A null id_cidade concatenates as an empty string. "abc" with no city
                    // therefore gives /v2/getTaxasEntregaBySubdominio/abc/ with a trailing slash,
                    // while city 5 gives .../abc/5.
                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getTaxasEntregaBySubdominio/" + subdominio + "/" + id_cidade);

                    var results = new { retorno = "", taxas_entrega = new List<TaxasEntrega>() };
                    var obj = JsonConvert.DeserializeAnonymousType(response, results);

                    if (obj.retorno == "ok")
                        return obj.taxas_entrega;
                    else
                        throw new Exception("Retorno inválido da API.");
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetTaxasEntrega", e);
                return null;
            }
        }

        /// <summary>
        /// Submits the whole order in one POST: cart items, parts, add-ons, options, payment data,
        /// delivery choice and notification ids. The method returns the server's raw reply, or the
        /// unauthorized/error literal.
        /// </summary>
        public async Task<string> TryFinalizarPedido(string subdominio, Usuario usuario, IList<TblPedidoItens> itens, IList<TblPedidoItensPartes> partes, IList<TblPedidoItensAdicionais> adicionais, List<TblPedidoItensOpcoesEVNODOR>  opcoesEVNODOR, int tipo_pagto, int id_bandeira_cartao, Double vr_a_pagar, string cielo_creditcard_id, string cielo_cvv, string uniqid, string dbandeira_cartao, string push_notification_token, int id_voucher, string versao_app, int modo_entrega, string codigo_promocional, int id_cidade, HorariosEntrega horario_entrega, string onesignal_app_id, string onesignal_device_id, bool substituir_produtos, bool avisar_alteracoes, string uni_num_cartao, string uni_cpf_cartao, string uni_rg_cartao)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    // Requires a non-null usuario. Its token authorizes the order, and its email
                    // and endereco are copied into the body.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    // JSON keys come from the parameter names, except email_usuario and endereco,
                    // which are renamed explicitly. Renaming a parameter therefore changes the
                    // field the server receives.
                    var json = JsonConvert.SerializeObject(new { horario_entrega, substituir_produtos, avisar_alteracoes, opcoesEVNODOR, subdominio, email_usuario = usuario.email, endereco = usuario.endereco, itens, partes, adicionais, tipo_pagto, id_bandeira_cartao, vr_a_pagar, cielo_creditcard_id, cielo_cvv, uniqid, dbandeira_cartao, push_notification_token, id_voucher, versao_app, modo_entrega, codigo_promocional, id_cidade, onesignal_app_id, onesignal_device_id, uni_num_cartao, uni_rg_cartao, uni_cpf_cartao });

                    var url = ApiHelper.apiHost + "/v2/tryFinalizarPedido";

                    using (var req = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        req.Content = new StringContent(json);

                        HttpResponseMessage response = await client.SendAsync(req);
                        if ((int)response.StatusCode == 401) // unauthorized
                        {
                            bool tentaNovamente = LoginHelper.TryRefreshToken();
                            // The retry passes every argument back unchanged, including the card
                            // CVV and uniqid. Any parameter added to the signature must also be
                            // added here, or the retried order would differ from the first
                            // attempt.
                            if (tentaNovamente)
                                return await TryFinalizarPedido(subdominio, usuario, itens, partes, adicionais, opcoesEVNODOR, tipo_pagto, id_bandeira_cartao, vr_a_pagar, cielo_creditcard_id, cielo_cvv, uniqid, dbandeira_cartao, push_notification_token, id_voucher, versao_app, modo_entrega, codigo_promocional, id_cidade, horario_entrega, onesignal_app_id, onesignal_device_id, substituir_produtos, avisar_alteracoes, uni_num_cartao, uni_cpf_cartao, uni_rg_cartao);
                            else
                                return "{retorno: \"unauthorized\"}";
                        }
                        else
                        {
                            return response.Content.ReadAsStringAsync().Result;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: TryFinalizarPedido", e);
                return "{retorno: \"error\"}";
            }
        }

        /// <summary>
        /// Delivery time slots for a subdomain, computed server-side from delivery mode,
        /// neighbourhood id, item count and subtotal. The raw body is returned.
        /// </summary>
        public async Task<string> GetHorariosEntregaBySubdominio(string subdominio, int modo_entrega, int id_bairro, int qtde_volumes, double vr_subtotal)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    // double.ToString() follows the current culture, so a pt-BR subtotal of 12.5
                    // renders as "12,5". Replacing the comma gives "12.5", keeping the path
                    // segment in dot-decimal form whatever the device locale.
                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/" + 
                        "getHorariosEntregaBySubdominio/" + subdominio + 
                        "/" + modo_entrega + "/" + id_bairro + "/" + qtde_volumes + "/" +
                        vr_subtotal.ToString().Replace(",","."));

                    // As with the other raw-string methods, a successful body is not inspected.
                    // Callers must check its retorno field themselves.
                    return response;
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetHorariosEntregaBySubdominio", e);
                return "{retorno:\"error\"}";
            }
        }

        /// <summary>
        /// Menu categories for a subdomain, returned as the raw JSON body. On failure it returns an
        /// error literal that has no space after the colon, unlike some of the other methods.
        /// </summary>
        public async Task<string> GetCategoriasBySubdominio(string subdominio)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/GetCategoriasBySubdominio/" + subdominio);

                    return response;
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetCategoriasBySubdominio", e);
                return "{retorno:\"error\"}";
            }
        }

        /// <summary>
        /// Subcategories of one category group. id_grupo becomes the final path segment, for
        /// example /v2/getSubcategoriasBySubdominio/abc/3.
        /// </summary>
        public async Task<string> GetSubcategoriasBySubdominio(string subdominio, int id_grupo)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getSubcategoriasBySubdominio/" + subdominio + "/" + id_grupo);

                    return response;
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: GetSubcategoriasBySubdominio", e);
                return "{retorno:\"error\"}";
            }
        }

        /// <summary>
        /// Promotional cover data for a subdomain, returned unparsed.
        /// </summary>
        public async Task<string> GetCapasPromocionaisEVNODOR(string subdominio)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getCapasPromocionaisEVNODOR/" + subdominio);

                    return response;
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: getCapasPromocionaisEVNODOR", e);
                return "{retorno:\"error\"}";
            }
        }

        /// <summary>
        /// Sends the current cart items to the v3 endpoint and returns the server's reply. It uses
        /// Basic credentials rather than a user token.
        /// </summary>
        public async Task<string> AtualizarCarrinho(string subdominio, List<TblPedidoItens> itens)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    var json = JsonConvert.SerializeObject(new { subdominio, itens });

                    var url = ApiHelper.apiHost + "/v3/atualizarCarrinho";

                    using (var req = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        req.Content = new StringContent(json);

                        HttpResponseMessage response = await client.SendAsync(req);
                        // No token refresh is attempted here: a 401 maps straight to the
                        // unauthorized literal. That fits this method sending only the shared
                        // Basic credentials.
                        if ((int)response.StatusCode == 401) // unauthorized
                        {
                            return "{retorno: \"unauthorized\"}";
                        }
                        else
                        {
                            return response.Content.ReadAsStringAsync().Result;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: AtualizarCarrinho", e);
                return "{retorno: \"error\"}";
            }
        }

        /// <summary>
        /// Takes no arguments and fetches the FAQ content from a fixed path. The body is returned
        /// as a raw string, or the error literal on failure.
        /// </summary>
        public async Task<string> GetPerguntasFrequentesEVNODOR()
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    string response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getPerguntasFrequentesEVNODOR");

                    return response;
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Estabelecimentos: getProdutosByColecao", e);
                return "{retorno: \"error\"}";
            }
        }
    }
}
