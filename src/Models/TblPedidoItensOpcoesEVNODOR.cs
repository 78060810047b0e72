/*
 * SQLite-net row in deliv_pedido_itens_opcoes that stores one dopcao text for the order line named
 * by id_pedido_item.
 */
using SQLite;

namespace RaltaTor.Models
{
    [Table("deliv_pedido_itens_opcoes")]
    public class TblPedidoItensOpcoesEVNODOR
    {
        [PrimaryKey, AutoIncrement]
        public int id_pedido_item_opcao { get; set; }
        public int id_pedido_item { get; set; }

        /// <summary>
        /// The schema size is 20 characters, but SQLite does not cut longer text.
        /// </summary>
        [MaxLength(20)]
        public string dopcao { get; set; }

        public TblPedidoItensOpcoesEVNODOR() { }

        public TblPedidoItensOpcoesEVNODOR(int id_pedido_item, string dopcao)
        {
            this.id_pedido_item = id_pedido_item;
            this.dopcao = dopcao;
        }
    }
}
