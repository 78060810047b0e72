/*
 * Fetches cities, neighbourhoods and postal-code addresses from the app's HTTP API with Basic
 * authentication. The constructor builds the Base64 credential once and registers
 * CertificatePinning.PinPublicKey on the static certificate validation callback. Each method then
 * opens its own HttpClient over a native message handler, sends the credential and reads the body
 * as a string. It deserializes that string against an anonymous shape. Every method catches all
 * exceptions, logs them through ExceptionTracking and returns null, so callers get null on any
 * failure.
 */
using Android.Content;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace RaltaTor.Api
{
    class Cidades
    {
        private string credentials;

        public Cidades()
        {
            var username = "API_USER_PLACEHOLDER";
            var password = "API_PASSWORD_PLACEHOLDER";

            // The Basic header value is the Base64 of "user:password" encoded as ASCII.
            credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));

            // ServicePointManager's callback is static, so this registration applies to the whole
            // process, not only to this instance.
            ServicePointManager.ServerCertificateValidationCallback += Helpers.CertificatePinning.PinPublicKey;
        }

        public async Task<List<Models.Cidades>> GetCidadesRaltaTor()
        {
            try
            {
                // A new client is created per call and disposed with its handler when the using
                // block ends.
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    // GetStringAsync throws on a non-success HTTP status; the catch below turns
                    // that into a logged null.
                    var response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getCidades");
                    // The anonymous object is only a type template for DeserializeAnonymousType;
                    // JSON fields that are missing keep the template's defaults.
                    var definition = new { retorno = "", cidades = new List<Models.Cidades>() };
                    var result = JsonConvert.DeserializeAnonymousType(response, definition);

                    // Only a retorno of "ok" is accepted. Any other value throws, and that
                    // exception is logged and turned into null below.
                    if (result.retorno == "ok")
                        return result.cidades;

                    throw new Exception("Retorno inválido da API.");
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Cidades: GetCidadesRaltaTor", e);
                return null;
            }
        }

        public async Task<List<Models.Bairros>> GetBairrosByCidadeIbge(string ibge)
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    var response = await client.GetStringAsync(ApiHelper.apiHost + "/api/getBairrosByCidadeIbge/API_KEY_PLACEHOLDER/" + ibge);
                    var definition = new { retorno = "", total_rows = 0, bairros = new List<Models.Bairros>() };
                    var result = JsonConvert.DeserializeAnonymousType(response, definition);

                    // The outcome depends on the response: "ok" with rows returns the list, and
                    // zero rows returns null without logging, whatever retorno says. Anything else
                    // throws and is logged. For example, retorno "erro" with total_rows 0 gives
                    // null with no log entry.
                    if (result.retorno == "ok" && result.total_rows > 0)
                        return result.bairros;
                    else if (result.total_rows == 0)
                        return null;
                    else
                        throw new Exception("Retorno inválido da API.");
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Cidades: GetBairrosByCidadeIBGE", e);
                return null;
            }
        }

        public async Task<Endereco> GetEnderecoByCEP(string cep)
        {
            try
            {
                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    var response = await client.GetStringAsync(ApiHelper.apiHost + "/v2/getEnderecoByCEP/" + cep + "/1/1");
                    var definition = new { retorno = "", endereco = new Models.Endereco() };
                    var result = JsonConvert.DeserializeAnonymousType(response, definition);

                    if (result.retorno == "ok")
                        return result.endereco;
                    else
                        throw new Exception("Retorno inválido da API.");
                }
            }
            catch (Exception e)
            {
                // The log tag includes the postal code so the failing lookup can be identified.
                ExceptionTracking.logException("Api.Cidades: GetEnderecoByCEP " + cep, e);
                return null;
            }
        }
    }
}
