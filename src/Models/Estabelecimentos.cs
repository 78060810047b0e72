/*
 * Plain record of one establishment: identity and subdominio, status_entrega, opening time, the
 * delivery window in tempo_entrega_inicio and tempo_entrega_fim, rating, minimum order, delivery
 * and pickup flags, address text, tx_promocional and a list of CapasPromocionais.
 */
using System.Collections.Generic;

namespace RaltaTor.Models
{
    public class Estabelecimentos
    {
        public int id_cliente { get; set; }
        public string empresa { get; set; }
        public string ramo_atuacao { get; set; }
        public string subdominio { get; set; }
        public int status_entrega { get; set; }
        public string logo_cliente { get; set; }
        public string horario_inicial_dia { get; set; }
        public int tempo_entrega_inicio { get; set; }
        public int tempo_entrega_fim { get; set; }
        /// <summary>
        /// Nullable, so a missing score stays null instead of reading as 0.
        /// </summary>
        public float? pontuacao_media { get; set; }
        public int qtde_avaliacoes { get; set; }
        public float vr_minimo_pedido { get; set; }
        public bool permite_delivery { get; set; }
        public bool permite_retirada { get; set; }
        public string endereco_completo { get; set; }
        public double? tx_promocional { get; set; }
        public List<CapasPromocionais> capas { get; set; }
    }
}
