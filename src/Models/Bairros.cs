/*
 * Plain record pairing an integer id_bairro with a dbairro string.
 */
namespace RaltaTor.Models
{
    class Bairros
    {
        public int id_bairro { get; set; }
        public string dbairro { get; set; }
    }
}
