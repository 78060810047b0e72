/*
 * Groups a list of Produtos under an id_grupo and a dgrupo name.
 */
using System.Collections.Generic;

namespace RaltaTor.Models
{
    public class GruposProdutos
    {
        public int id_grupo { get; set; }
        public string dgrupo { get; set; }
        /// <summary>
        /// Starts empty so the parameterless constructor never leaves it null; the three-argument
        /// constructor replaces it with the caller's list as given.
        /// </summary>
        public List<Produtos> produtos { get; set; } = new List<Produtos>();
        
        public GruposProdutos() { }
        public GruposProdutos(int id_grupo, string dgrupo, List<Produtos> produtos)
        {
            this.id_grupo = id_grupo;
            this.dgrupo = dgrupo;
            this.produtos = produtos;
        }
    }
}
