/*
 * Plain record of one delivery slot: weekday number and name, start, end and date as strings, plus
 * rota_rapida, max_volumes and min_subtotal.
 */
namespace RaltaTor.Models
{
    public class HorariosEntrega
    {
		public int dia_semana_entrega { get; set; }
		public string ddia_semana_entrega { get; set; }
		public string horario_ini_entrega { get; set; }
		public string horario_fim_entrega { get; set; }
		public string dt_entrega { get; set; }

		public int rota_rapida { get; set; }
		public int max_volumes { get; set; }
		public float min_subtotal { get; set; }
	}
}
