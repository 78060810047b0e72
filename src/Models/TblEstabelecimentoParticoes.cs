/*
 * SQLite-net row in deliv_estabelecimento_particoes that links an id_particao to an id_produto,
 * with a name, a description, a price and qtde_partes_permitidas.
 */
using SQLite;

namespace RaltaTor.Models
{
    [Table("deliv_estabelecimento_particoes")]
    public class TblEstabelecimentoParticoes
    {
        public int id_particao { get; set; }
        public int id_produto { get; set; }
        [MaxLength(60)]
        public string dprodweb { get; set; }
        [MaxLength(2000)]
        public string descricao { get; set; }
        public double preco_venda { get; set; }
        public int qtde_partes_permitidas { get; set; }
    }
}
