/*
 * Calls the card gateway set in ApiHelper. CriarTokenPagamento posts card details and returns the
 * reply text. asyncRegistraDadosDispositivo builds a time-based session id, fetches the gateway's
 * device script with it, and returns that id. The merchant fields are sent as headers only on the
 * token request. The token method returns a short error string instead of throwing, while the
 * device call only logs.
 */
using Android.Content;
using RaltaTor.Helpers;
using ModernHttpClient;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace RaltaTor.Api
{    
    class Cielo
    {
        string cielo_merchant_id = "YOUR_MERCHANT_ID";
        string cielo_merchant_key = "YOUR_MERCHANT_KEY";

        public Cielo()
        {
        }

        public async Task<string> CriarTokenPagamento(string number, string holder, string month, string year, string brand)
        {
            try
            {
                using (var WC = new HttpClient(new NativeMessageHandler()))
                {
                    WC.DefaultRequestHeaders.Add("MerchantId", cielo_merchant_id);
                    WC.DefaultRequestHeaders.Add("MerchantKey", cielo_merchant_key);
                    // Holder is used as both customer name and request id, expiration becomes
                    // month/year, and the brand MasterCard is renamed Master while other brands
                    // pass through unchanged.
                    string postVars = JsonConvert.SerializeObject(new { customerName = holder, cardNumber = number, requestId = holder, expirationDate = month + "/" + year, cardBrand = brand == "MasterCard" ? "Master" : brand });
                    var url = ApiHelper.cardGateway + "/1/card/";
                    using (var req = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        req.Content = new StringContent(postVars, Encoding.UTF8, "application/json");
                        var response = await WC.SendAsync(req);
                        // A 401 maps to a fixed string with retorno unauthorized, distinct from
                        // the error string below; every other status returns the body as is.
                        if(response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            return "{retorno: \"unauthorized\"}";
                        }
                        return response.Content.ReadAsStringAsync().Result;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Cielo: CriarTokenPagamento", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> asyncRegistraDadosDispositivo()
        {
            TimeSpan t = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));
            double s = t.TotalMilliseconds / 1000.0;
            int seconds = (int)Math.Floor(s);
            // Fraction of a second in microseconds, 0 to 999999, which always fits in five hex
            // digits.
            int tenth_microseconds = (int)((s - Math.Floor(s)) * 1000000);
            // Example: 1.25 seconds after the epoch gives seconds 1 as 00000001 and 250000 as
            // 3d090, so the id is 000000013d090.
            string uniqid = seconds.ToString("x8") + tenth_microseconds.ToString("x5");
            // A failed fetch is only logged, so the id is returned either way.
            await asyncEnviaDadosDispositivo(uniqid);
            return uniqid;
        }

        public async Task asyncEnviaDadosDispositivo(string uniqid)
        {
            try
            {
                using (var WC = new HttpClient(new NativeMessageHandler()))
                {                                 
                    // The body is discarded; only the request carrying the session id matters
                    // here.
                    var s = await WC.GetStringAsync(ApiHelper.cardGateway + "/fp/tags.js?org_id=YOUR_ORG_ID&session_id=cielo_webservice" + uniqid);                    
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.Cielo: RegistraDadosDispositivo", e);
            }
        }

    }
}
