/*
 * SQLite-net row in deliv_estabelecimento_adicionais for one add-on: id, a name sized 60 in the
 * schema, price, id_grupo, the limits qtde_maxima_individual, qtde_maxima and qtde_minima, and its
 * agrupamento id and name.
 */
using SQLite;

namespace RaltaTor.Models
{
    [Table("deliv_estabelecimento_adicionais")]
    public class TblEstabelecimentoAdicionais
    {
        public int id_adicional { get; set; }
        [MaxLength(60)]
        public string dadicional { get; set; }
        public double preco_venda { get; set; }
        public int id_grupo { get; set; }
        public int qtde_maxima_individual { get; set; }
        public int id_agrupamento_adicional { get; set; }
        public string dagrupamento_adicional { get; set; }
        public int qtde_maxima { get; set; }
        public int qtde_minima { get; set; }
    }
}
