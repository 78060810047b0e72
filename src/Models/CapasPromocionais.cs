/*
 * Plain record pairing an integer id_capa with a nome_foto string.
 */
namespace RaltaTor.Models
{
    public class CapasPromocionais
    {
        public int id_capa { get; set; }
        public string nome_foto { get; set; }
    }
}
