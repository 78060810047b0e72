// Stand-ins for two outside services the app calls: Amazon SNS's CreatePlatformEndpoint (query protocol, XML
// reply; the same token gets the same endpoint) and the card gateway (card tokens for valid cards, and the
// device-fingerprint script).
using System.Collections.Concurrent;
using System.Globalization;
using System.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Server.ServerApp;

namespace Server
{
    static class Gateways
    {
        const string SnsXmlns = "http://sns.amazonaws.com/doc/2010-03-31/";

        public static void Map(WebApplication app, Data data)
        {
            var endpoints = new ConcurrentDictionary<(string, string), string>();

            // Any POST here is answered as CreatePlatformEndpoint, unlike SNS: the Action
            // parameter and the request's signature are not checked, and an application ARN that
            // names no registered application still gets an endpoint instead of an error.
            app.MapPost("/sns", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                string token = form["Token"], application = form["PlatformApplicationArn"];
                string[] arn = application.Split(':', 6);
                string endpoint = endpoints.GetOrAdd((application, token), _ => string.Join(':', arn[..5]) + ":endpoint/" + arn[5].Substring(4) + "/" + Guid.NewGuid());
                return Results.Content("<CreatePlatformEndpointResponse xmlns=\"" + SnsXmlns + "\"><CreatePlatformEndpointResult><EndpointArn>"
                    + SecurityElement.Escape(endpoint) + "</EndpointArn></CreatePlatformEndpointResult><ResponseMetadata><RequestId>"
                    + Guid.NewGuid() + "</RequestId></ResponseMetadata></CreatePlatformEndpointResponse>", "text/xml");
            });

            // The card gateway: a token for a number that passes the Luhn check with an expiry ("MM/yyyy") not past.
            app.MapPost("/1/card/", async (HttpRequest request) =>
            {
                var card = await Body(request);
                string number = (string)card["cardNumber"] ?? "";
                if (number.Length < 12 || number.Length > 19 || !number.All(char.IsDigit)
                    || number.Reverse().Select((c, i) => (c - '0') * (i % 2 + 1)).Sum(d => d > 9 ? d - 9 : d) % 10 != 0)
                    return CardError(127, "Credit Card Number is invalid");
                if (!DateTime.TryParseExact((string)card["expirationDate"], "MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiry)
                    || expiry.AddMonths(1) <= DateTime.Today)
                    return CardError(126, "Credit Card Expiration Date is invalid");
                return Results.Content(new JObject { ["CardToken"] = Guid.NewGuid().ToString() }.ToString(Formatting.None), "application/json", null, 201);
            });

            // The script is empty, so no device fingerprint is gathered, unlike the gateway's own
            // script.
            app.MapGet("/fp/tags.js", () => Results.Content("", "application/javascript"));
        }

        static IResult CardError(int code, string message) =>
            Results.Content(new JArray(new JObject { ["Code"] = code, ["Message"] = message }).ToString(Formatting.None), "application/json", null, 400);
    }
}
