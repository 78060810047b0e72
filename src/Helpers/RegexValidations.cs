using System.Linq;
using System.Text.RegularExpressions;

namespace RaltaTor.Helpers
{
    /// <summary>
    /// Checks of what the user types. CPF and CNPJ may come masked ("###.###.###-##",
    /// "##.###.###/####-##") or as digits only, and must have valid check digits.
    /// </summary>
    public static class RegexValidations
    {
        public static bool IsValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static bool IsValidCPF(string cpf)
        {
            return cpf != null && Regex.IsMatch(cpf, @"^(\d{3}\.\d{3}\.\d{3}-\d{2}|\d{11})$") && DigitosVerificadores(cpf, 10);
        }

        public static bool IsValidCNPJ(string cnpj)
        {
            return cnpj != null && Regex.IsMatch(cnpj, @"^(\d{2}\.\d{3}\.\d{3}/\d{4}-\d{2}|\d{14})$") && DigitosVerificadores(cnpj, 8);
        }

        public static bool IsValidDDD(string ddd)
        {
            return ddd != null && Regex.IsMatch(ddd, @"^[1-9][1-9]$");
        }

        public static bool IsValidCelular(string celular)
        {
            return celular != null && Regex.IsMatch(celular, @"^9\d{4}-?\d{4}$");
        }

        public static bool IsValidCEP(string cep)
        {
            return cep != null && Regex.IsMatch(cep, @"^\d{5}-?\d{3}$");
        }

        /// <summary>
        /// The last two digits are each the mod-11 check of the digits before them, weighted 2, 3 ...
        /// from the right (the weights restart at 2 after 9 for a CNPJ: ciclo 8). All-equal digits are refused.
        /// </summary>
        static bool DigitosVerificadores(string texto, int ciclo)
        {
            string numeros = new string(texto.Where(char.IsDigit).ToArray());
            if (numeros.Distinct().Count() == 1)
                return false;

            for (int n = numeros.Length - 2; n < numeros.Length; n++)
            {
                int soma = 0;
                for (int i = 0; i < n; i++)
                    soma += (numeros[i] - '0') * (2 + (n - 1 - i) % ciclo);
                int resto = soma % 11;
                if (numeros[n] - '0' != (resto < 2 ? 0 : 11 - resto))
                    return false;
            }
            return true;
        }
    }
}
