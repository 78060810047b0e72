/*
 * Plain summary row for a list of orders: id, date, establishment name and subdominio, valor, and
 * the delivery weekday and time window.
 */
namespace RaltaTor.Models
{
    public class Pedidos
    {
        public int id_pedido { get; set; }
        public string dt_pedido { get; set; }
        public string destabelecimento { get; set; }
        public string subdominio { get; set; }
        public double valor { get; set; }
        public string ddia_semana_entrega { get; set; }
        public string horario_ini_entrega { get; set; }
        public string horario_fim_entrega { get; set; }
    }
}
