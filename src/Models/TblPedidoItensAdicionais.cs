/*
 * SQLite-net row in deliv_pedido_itens_adicionais recording one add-on chosen for an order line,
 * with its own auto-increment key.
 */
using SQLite;

namespace RaltaTor.Models
{
    [Table("deliv_pedido_itens_adicionais")]
    public class TblPedidoItensAdicionais
    {
        [PrimaryKey, AutoIncrement]
        public int id_pedido_item_adicional { get; set; }
        /// <summary>
        /// Holds the key of the parent TblPedidoItens row, so that row must already be inserted for
        /// its key to be known.
        /// </summary>
        public int id_pedido_item { get; set; }
        [MaxLength(60)]
        public string dadicional { get; set; }
        public int id_adicional { get; set; }
        public double preco_venda { get; set; }
        public int qtde { get; set; }

        public int id_agrupamento_adicional { get; set; }

        public TblPedidoItensAdicionais() { }
        /// <summary>
        /// Sets every field except the key, which SQLite-net assigns on insert.
        /// </summary>
        public TblPedidoItensAdicionais(int id_pedido_item, int id_adicional, string dadicional, double preco_venda, int qtde, int id_agrupamento_adicional)
        {
            this.id_pedido_item = id_pedido_item;
            this.id_adicional = id_adicional;
            this.dadicional = dadicional;
            this.preco_venda = preco_venda;
            this.qtde = qtde;
            this.id_agrupamento_adicional = id_agrupamento_adicional;
        }
    }
}
