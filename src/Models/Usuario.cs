/*
 * Plain record of a user: access and refresh tokens, name, email, picture, a phone split into ddd
 * and celular, a voucher count, an Endereco and the isFacebook flag.
 */
namespace RaltaTor.Models
{
    public class Usuario
    {
        public string accessToken { get; set; }
        public string refreshToken { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string picture { get; set; }
        public string ddd { get; set; }
        public string celular { get; set; }
        public int qtde_vouchers { get; set; }
        public Endereco endereco { get; set; }
        public bool isFacebook { get; set; }
    }
}
