/*
 * Plain product card record: image, name, current and original prices, stock as a double, an int
 * periodo_especial and a Sommelier reference.
 */
namespace RaltaTor.Models
{
    public class EVNODORProdutos
    {
        public string image { get; set; }
        public string product { get; set; }
        public double price { get; set; }
        public double originalPrice { get; set; }
        public double estoque_atual { get; set; }
        public int periodo_especial { get; set; }
        public Sommelier sommelier { get; set; }
    }
}
