/*
 * SQLite-net row in deliv_pedido_itens_partes storing one product part of an order line: the
 * line's id_pedido_item and the part's id_produto, name and price. The constructor sets all four
 * fields.
 */
using SQLite;

namespace RaltaTor.Models
{
    [Table("deliv_pedido_itens_partes")]
    public class TblPedidoItensPartes
    {
        public int id_pedido_item { get; set; }
        public int id_produto { get; set; }
        [MaxLength(60)]
        public string dprodweb { get; set; }
        public double preco_venda { get; set; }

        public TblPedidoItensPartes() { }
        public TblPedidoItensPartes(int id_pedido_item, int id_produto, string dprodweb, double preco_venda)
        {
            this.id_pedido_item = id_pedido_item;
            this.id_produto = id_produto;
            this.dprodweb = dprodweb;
            this.preco_venda = preco_venda;
        }
    }
}
