using Newtonsoft.Json;

namespace RaltaTor.Models
{
    /// <summary>
    /// Address fields default to "" so that PrintEnderecoCompleto does not meet null in them; cep
    /// has no default.
    /// </summary>
    public class Endereco
    {
        public int id_endereco { get; set; }
        public string cep { get; set; }
        public string logradouro { get; set; } = "";
        public string complemento { get; set; } = "";
        public string referencia { get; set; } = "";
        public string bairro { get; set; } = "";

        /// <summary>
        /// The JSON field localidade is mapped onto cidade.
        /// </summary>
        [JsonProperty("localidade")]
        public string cidade { get; set; } = "";
        public string uf { get; set; } = "";
        public string ibge { get; set; } = "";
        public string erro { get; set; } = "";
        public string numero_lograd = "";
        public int id_bairro;
        public double? vr_taxa_entrega;

        public bool novo_horario_valido { get; set; }

        /// <summary>
        /// Example: "Rua A, 10, ap 2 - Centro - Cidade/SP"; complemento and referencia are left out
        /// when empty.
        /// </summary>
        public string PrintEnderecoCompleto()
        {
            return logradouro + ", " + numero_lograd + ((complemento != "") ? ", " + complemento : "") + ((referencia != "") ? ", " + referencia : "") + " - " + bairro + " - " + cidade + "/" + uf;
        }

        public override bool Equals(object obj)
        {
            Endereco model = obj as Endereco;

            if(model == null)
            {
                return false;
            }

            // Compares the address fields but not ibge, erro, vr_taxa_entrega or id_endereco. A
            // field that is null (no cep, or null in the data) equals only null.
            return string.Equals(cep, model.cep) &&
                string.Equals(logradouro, model.logradouro) &&
                string.Equals(complemento, model.complemento) &&
                string.Equals(referencia, model.referencia) &&
                string.Equals(bairro, model.bairro) &&
                string.Equals(cidade, model.cidade) &&
                string.Equals(uf, model.uf) &&
                id_bairro.Equals(model.id_bairro) &&
                string.Equals(numero_lograd, model.numero_lograd);
        }

        public override int GetHashCode()
        {
            // The fields Equals compares, so equal addresses share a hash code.
            return (cep, logradouro, complemento, referencia, bairro, cidade, uf, id_bairro, numero_lograd).GetHashCode();
        }
    }
}
