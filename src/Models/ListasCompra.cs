/*
 * Plain record of a list's id and name with its item count and total.
 */
namespace RaltaTor.Models
{
    public class ListasCompra
    {
        public int id_lista { get; set; }
        public string dlista { get; set; }
        public int qtde_itens { get; set; }
        public double vr_itens { get; set; }
    }
}
