/*
 * Plain record pairing a datareg string with an integer passo.
 */
namespace RaltaTor.Models
{
    public class StatusPedido
    {
        public string datareg { get; set; }
        public int passo { get; set; }
    }
}
