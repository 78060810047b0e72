/*
 * Plain internal record pairing a dpergunta string with a resposta string.
 */
namespace RaltaTor.Models
{
    class EVNODORPerguntaFrequente
    {
        public string dpergunta { get; set; }
        public string resposta { get; set; }
    }
}
