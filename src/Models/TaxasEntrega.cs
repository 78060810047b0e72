/*
 * Internal record of a dbairro, a nullable vr_taxa and a dcidade_uf.
 */
namespace RaltaTor.Models
{
    class TaxasEntrega
    {
        public string dbairro { get; set; }
        public double? vr_taxa { get; set; }
        public string dcidade_uf { get; set; }
    }
}
