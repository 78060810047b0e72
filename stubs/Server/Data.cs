// The backend's data: the seed (stores, cities, banners ...) read from seed.json, and what the app
// stores while the server runs (kept in memory).
using Newtonsoft.Json.Linq;

namespace Server
{
    public class Data
    {
        public Data(string seedFile)
        {
            Seed = JObject.Parse(File.ReadAllText(seedFile));
        }

        public JObject Seed { get; }

        /// <summary>A lock for the data the app changes.</summary>
        public object Gate { get; } = new object();

        public JObject Store(string subdominio) =>
            Seed["estabelecimentos"].Children<JObject>().FirstOrDefault(e => string.Equals((string)e["subdominio"], subdominio, StringComparison.OrdinalIgnoreCase));
    }
}
