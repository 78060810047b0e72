/*
 * Plain record keyed by id_voucher with discount type and value; id_pedido and dt_pedido are
 * nullable, so a voucher can carry no order.
 */
using System;

namespace RaltaTor.Models
{
    class CuponsDesconto
    {
        public int id_voucher { get; set;}

        public int tipo_desconto { get; set; }
        public double valor { get; set; }
        public int? id_pedido { get; set; }
        public DateTime? dt_pedido { get; set; }
        public string empresa_usar_em { get; set; }
        public string empresa_usado_em { get; set; }

    }
}
