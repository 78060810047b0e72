/*
 * Plain card record filled by Newtonsoft.Json; id_cartao is read from, and written under, the JSON
 * key id_usuario_app_cartao rather than its own name.
 */
using Newtonsoft.Json;

namespace RaltaTor.Models
{
    public class Cartoes
    {
        [JsonProperty("id_usuario_app_cartao")]
        public int id_cartao { get; set; }
        public string cielo_creditcard_id { get; set; }
        public string cielo_cvv { get; set; }
        public string dbandeira { get; set; }
        public string last4 { get; set; }
    }
}
