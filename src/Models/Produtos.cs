/*
 * SQLite-net maps this class to table deliv_estabelecimento_produtos with one column per public
 * property, and GruposProdutos also carries it in lists.
 */
using System.Collections.Generic;
using SQLite;

namespace RaltaTor.Models
{
    [Table("deliv_estabelecimento_produtos")]
    public class Produtos
    {
        public int id_produto { get; set; }
        /// <summary>
        /// SQLite-net writes MaxLength as the varchar size in CREATE TABLE; SQLite does not enforce
        /// that size, so longer text is stored as is.
        /// </summary>
        [MaxLength(20)]
        public string cproduto { get; set; }
        [MaxLength(60)]
        public string dprodweb { get; set; }
        public double preco_venda { get; set; }
        public double preco_original { get; set; }
        public int id_grupo { get; set; }
        [MaxLength(60)]
        public string dgrupo { get; set; }
        [MaxLength(1000)]
        public string descricao { get; set; }
        [MaxLength(1)]
        public string permite_adicionais { get; set; }
        [MaxLength(1)]
        public string permite_particoes { get; set; }
        public string nome_foto { get; set; }
        public int fracionada { get; set; }
        public double estoque_atual { get; set; }
        public int? limite_por_pedido { get; set; }
        public string dt_final_promocao { get; set; }
        public string dfid { get; set; }
        public int periodo_especial { get; set; }

        /// <summary>
        /// Ignore keeps the nested Sommelier object out of the table, because SQLite-net cannot
        /// store it as a column.
        /// </summary>
        [Ignore]
        public Sommelier sommelier { get; set; }
        /// <summary>
        /// This is a public field, not a property, so SQLite-net does not map it and the options
        /// are not stored with the product row.
        /// </summary>
        public List<ProdutosOpcoesEVNODOR> opcoes = new List<ProdutosOpcoesEVNODOR>();
    }
}
