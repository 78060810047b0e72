/*
 * SQLite-net row in deliv_pedido_itens for one order line: product snapshot fields, quantity, note
 * and promotion data. Rows in deliv_pedido_itens_adicionais, deliv_pedido_itens_opcoes and
 * deliv_pedido_itens_partes point back to a line through its id_pedido_item.
 */
using SQLite;

namespace RaltaTor.Models
{
    [Table("deliv_pedido_itens")]
    public class TblPedidoItens
    {
        /// <summary>
        /// Zero until SQLite-net inserts the row and assigns the key; child rows need that assigned
        /// value in their own id_pedido_item.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id_pedido_item { get; set; }
        public int id_produto { get; set; }
        [MaxLength(60)]
        public string dprodweb { get; set; }
        public double preco_venda { get; set; }
        [MaxLength(300)]
        public string descricao { get; set; }
        public double qtde { get; set; }
        [MaxLength(1000)]
        public string observacao { get; set; }
        public string nome_foto { get; set; }
        public int fracionada { get; set; }
        public int? limite_por_pedido { get; set; }

        /// <summary>
        /// Nullable, but set to 0 both here and by the constructor, so it is null only if set to
        /// null or loaded as null.
        /// </summary>
        public double? valor_promocional { get; set; } = 0;
        public double estoque_atual { get; set; } = 0;
        public int periodo_especial { get; set; } = 0;
        public TblPedidoItens() { }
        /// <summary>
        /// Copies every argument into its field; callers may omit the last three, which then
        /// default to 0. The key stays 0 until the row is inserted.
        /// </summary>
        public TblPedidoItens(  int id_produto, 
                                string dprodweb, 
                                double preco_venda, 
                                string descricao, 
                                double qtde, 
                                string observacao, 
                                string nome_foto, 
                                int fracionada, 
                                int? limite_por_pedido, 
                                double estoque_atual = 0,
                                int periodo_especial = 0,
                                double valor_promocional = 0)
        {
            this.id_produto = id_produto;
            this.dprodweb = dprodweb;
            this.preco_venda = preco_venda;
            this.descricao = descricao;
            this.qtde = qtde;
            this.observacao = observacao;
            this.nome_foto = nome_foto;
            this.fracionada = fracionada;
            this.limite_por_pedido = limite_por_pedido;
            this.estoque_atual = estoque_atual;
            this.periodo_especial = periodo_especial;
            this.valor_promocional = valor_promocional;
        }
    }
}
