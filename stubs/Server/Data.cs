// The backend's data: the seed (stores, cities, banners ...) read from seed.json, and what the app
// stores while the server runs (kept in memory).
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Server
{
    public class Data
    {
        public Data(string seedFile)
        {
            // Seed dates are counted from today: "{hoje-2}" is two days ago as yyyy-MM-dd, "{hoje-2:dd/MM/yyyy}" in that format.
            Seed = JObject.Parse(Regex.Replace(File.ReadAllText(seedFile), @"\{hoje([+-]\d+)(?::([^}]+))?\}", m =>
                DateTime.Today.AddDays(int.Parse(m.Groups[1].Value)).ToString(m.Groups[2].Success ? m.Groups[2].Value : "yyyy-MM-dd", CultureInfo.InvariantCulture)));
        }

        public JObject Seed { get; }

        /// <summary>A lock for the data the app changes.</summary>
        public object Gate { get; } = new object();

        /// <summary>The access and refresh tokens given out, each with its user and expiry.</summary>
        public Dictionary<string, Token> AccessTokens { get; } = new Dictionary<string, Token>();
        public Dictionary<string, Token> RefreshTokens { get; } = new Dictionary<string, Token>();

        public JObject Store(string subdominio) =>
            Seed["estabelecimentos"].Children<JObject>().FirstOrDefault(e => string.Equals((string)e["subdominio"], subdominio, StringComparison.OrdinalIgnoreCase));
    }

    public class Token
    {
        public int IdUsuario { get; set; }
        public DateTime Expira { get; set; }
    }
}
