/*
 * Internal record of a weekday number, its abreviacao, and start and end times as strings.
 */
namespace RaltaTor.Models
{
    class HorariosFuncionamento
    {
        public int dia_semana { get; set; }
        public string abreviacao { get; set; }
        public string horario_inicial { get; set; }
        public string horario_final { get; set; }
    }
}
