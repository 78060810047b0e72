/*
 * Internal record pairing an id_produto with an integer qtde_minima.
 */
namespace RaltaTor.Models
{
    class ProdutoIsentoTaxa
    {
        public int id_produto { get; set; }
        public int qtde_minima { get; set; }
    }
}
