using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RaltaTor.Api
{
    /// <summary>
    /// The user's calls to the backend: sign-in and account, addresses, orders, coupons, cards and
    /// shopping lists. User calls carry the Bearer token and "email_usuario"; on HTTP 401 the tokens are
    /// refreshed and the call repeated, or "unauthorized" is answered. A null usuario answers
    /// "unauthorized" without a request.
    /// </summary>
    internal class UsuariosApp
    {
        private string credentials;
        LoginHelper LoginHelper;

        public UsuariosApp(LoginHelper LoginHelper)
        {
            var userValue = "<API_USER>";
            var passValue = "<API_PASSWORD>";
            credentials = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(userValue + ":" + passValue));

            // Ativa pinagem do certificado
            System.Net.ServicePointManager.ServerCertificateValidationCallback += CertificatePinning.PinPublicKey;

            this.LoginHelper = LoginHelper;
        }

        public async Task<string> TryLoginEmail(string email, string senha, string versao, string origem)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    var json = JsonConvert.SerializeObject(new { email, senha, versao, origem });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/tryLoginEmail", new StringContent(json));
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: TryLoginEmail", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> TryLoginFacebook(string accessToken, string nome, string email, string versao, string origem)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    var json = JsonConvert.SerializeObject(new { access_token_facebook = accessToken, nome, email, versao, origem });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/tryLoginFacebook", new StringContent(json));
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: TryLoginFacebook", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> TryCadastrarUsuario(string email, string senha, string tipoPessoa, string cpfCnpj, string razaoSocial, string nome, string ddd, string celular, string versao, string origem)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    var json = JsonConvert.SerializeObject(new { email, senha, tipo_pessoa = tipoPessoa, cpf_cnpj = cpfCnpj, razao_social = razaoSocial, nome, ddd, celular, versao, origem });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/tryCadastrarUsuario", new StringContent(json));
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: TryCadastrarUsuario", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> TryCompletarCadastro(Usuario usuario, string nome, string ddd, string celular)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { nome, ddd, celular, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/tryCompletarCadastro", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await TryCompletarCadastro(usuario, nome, ddd, celular);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: TryCompletarCadastro", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> TryCadastrarEndereco(Usuario usuario, Endereco endereco, string subdominio)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { endereco, subdominio, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/tryCadastrarEndereco", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await TryCadastrarEndereco(usuario, endereco, subdominio);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: TryCadastrarEndereco", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> TryAlterarEndereco(Usuario usuario, Endereco endereco, string subdominio)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { endereco, subdominio, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/tryAlterarEndereco", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await TryAlterarEndereco(usuario, endereco, subdominio);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: TryAlterarEndereco", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> GetStatusPedido(Usuario usuario, int id_pedido)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { id_pedido, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/getStatusPedido", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await GetStatusPedido(usuario, id_pedido);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: GetStatusPedido", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> TryRecuperarSenha(string email)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    var json = JsonConvert.SerializeObject(new { email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/tryRecuperarSenha", new StringContent(json));
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: TryRecuperarSenha", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> VerificarCadastroEmail(string email, string senha, string tipoPessoa, string cpfCnpj, string razaoSocial)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    var json = JsonConvert.SerializeObject(new { email, senha, tipo_pessoa = tipoPessoa, cpf_cnpj = cpfCnpj, razao_social = razaoSocial });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/verificarCadastroEmail", new StringContent(json));
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: VerificarCadastroEmail", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> TryAtuTipoPessoaEVNODOR(Usuario usuario, string tipoPessoa, string cpfCnpj, string razaoSocial)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { tipo_pessoa = tipoPessoa, cpf_cnpj = cpfCnpj, razao_social = razaoSocial, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/tryAtuTipoPessoaEVNODOR", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await TryAtuTipoPessoaEVNODOR(usuario, tipoPessoa, cpfCnpj, razaoSocial);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: TryAtuTipoPessoaEVNODOR", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> GetTipoPessoaEVNODOR(Usuario usuario)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/getTipoPessoaEVNODOR", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await GetTipoPessoaEVNODOR(usuario);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: GetTipoPessoaEVNODOR", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> TryAlterarCadastro(Usuario usuario, string email, string nome, string ddd, string celular, string novaSenha, string tipoPessoa, string cpfCnpj, string razaoSocial)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { email, nome, ddd, celular, nova_senha = novaSenha, tipo_pessoa = tipoPessoa, cpf_cnpj = cpfCnpj, razao_social = razaoSocial, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/tryAlterarCadastro", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await TryAlterarCadastro(usuario, email, nome, ddd, celular, novaSenha, tipoPessoa, cpfCnpj, razaoSocial);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: TryAlterarCadastro", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> SolicitarRemocaoCadastro(Usuario usuario)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/solicitarRemocaoCadastro", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await SolicitarRemocaoCadastro(usuario);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: SolicitarRemocaoCadastro", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> ValidarCodigoRemoverCadastro(Usuario usuario, string codigo)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { codigo, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/validarCodigoRemoverCadastro", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await ValidarCodigoRemoverCadastro(usuario, codigo);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: ValidarCodigoRemoverCadastro", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> GetEnderecos(Usuario usuario, string subdominio)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { subdominio, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/getEnderecos", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await GetEnderecos(usuario, subdominio);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: GetEnderecos", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> RemoverEndereco(Usuario usuario, int id_endereco)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { id_endereco, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/removerEndereco", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await RemoverEndereco(usuario, id_endereco);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: RemoverEndereco", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> GetPedidos(Usuario usuario)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/getPedidos", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await GetPedidos(usuario);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: GetPedidos", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> GetDadosPedido(Usuario usuario, int id_pedido, string subdominio)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { id_pedido, subdominio, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/getDadosPedido", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await GetDadosPedido(usuario, id_pedido, subdominio);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: GetDadosPedido", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> AvaliarPedido(Usuario usuario, int id_pedido, string subdominio, float nota, string comentario)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { id_pedido, subdominio, nota, comentario, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/avaliarPedido", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await AvaliarPedido(usuario, id_pedido, subdominio, nota, comentario);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: AvaliarPedido", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> GetUsuarioCupons(Usuario usuario, string subdominio, bool somenteDisponiveis)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { subdominio, somente_disponiveis = somenteDisponiveis, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/getUsuarioCupons", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await GetUsuarioCupons(usuario, subdominio, somenteDisponiveis);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: GetUsuarioCupons", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> VerificarCodigoPromocional(Usuario usuario, string codigo, int id_cidade, string subdominio)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { codigo, id_cidade, subdominio, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/verificarCodigoPromocional", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await VerificarCodigoPromocional(usuario, codigo, id_cidade, subdominio);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: VerificarCodigoPromocional", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> GetCartoes(Usuario usuario)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/getCartoes", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await GetCartoes(usuario);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: GetCartoes", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> ArmazenarCartao(Usuario usuario, string cardToken, string cvv, string last4, string bandeira, string cpf_cnpj)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { cielo_creditcard_id = cardToken, cielo_cvv = cvv, last4, dbandeira = bandeira, cpf_cnpj, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/armazenarCartao", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await ArmazenarCartao(usuario, cardToken, cvv, last4, bandeira, cpf_cnpj);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: ArmazenarCartao", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> RemoverCartao(Usuario usuario, int id_cartao)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { id_usuario_app_cartao = id_cartao, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/removerCartao", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await RemoverCartao(usuario, id_cartao);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: RemoverCartao", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> GetListasCompraEVNODOR(Usuario usuario, string subdominio)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { subdominio, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/getListasCompraEVNODOR", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await GetListasCompraEVNODOR(usuario, subdominio);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: GetListasCompraEVNODOR", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> TryCadastrarListaCompraEVNODOR(Usuario usuario, string subdominio, string nome, List<TblPedidoItens> itens, List<TblPedidoItensOpcoesEVNODOR> opcoes)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { subdominio, dlista = nome, itens, opcoes, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/tryCadastrarListaCompraEVNODOR", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await TryCadastrarListaCompraEVNODOR(usuario, subdominio, nome, itens, opcoes);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: TryCadastrarListaCompraEVNODOR", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> InsertItemListaComprasEVNODOR(Usuario usuario, string subdominio, int id_lista, TblPedidoItens item, TblPedidoItensOpcoesEVNODOR opcao)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { subdominio, id_lista, item, opcao, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/insertItemListaComprasEVNODOR", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await InsertItemListaComprasEVNODOR(usuario, subdominio, id_lista, item, opcao);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: InsertItemListaComprasEVNODOR", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<bool> EnviarContato(string email, string assunto, string mensagem, string subdominio)
        {
            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                    var json = JsonConvert.SerializeObject(new { email, assunto, mensagem, subdominio });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/enviarContato", new StringContent(json));
                    var obj = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync(), new { retorno = "" });
                    return obj.retorno == "ok";
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: EnviarContato", e);
                return false;
            }
        }

        public async Task<string> GetItensListaComprasEVNODOR(Usuario usuario, int id_lista)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { id_lista, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/getItensListaComprasEVNODOR", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await GetItensListaComprasEVNODOR(usuario, id_lista);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: GetItensListaComprasEVNODOR", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> UpdateItemListaComprasEVNODOR(Usuario usuario, int id_lista, TblPedidoItens item)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { id_lista, item, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/updateItemListaComprasEVNODOR", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await UpdateItemListaComprasEVNODOR(usuario, id_lista, item);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: UpdateItemListaComprasEVNODOR", e);
                return "{retorno: \"error\"}";
            }
        }

        public async Task<string> RemoverItemListaComprasEVNODOR(Usuario usuario, int id_lista, int id_pedido_item)
        {
            if (usuario == null)
                return "{retorno: \"unauthorized\"}";

            try
            {
                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler(false, true, null)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usuario.accessToken);

                    var json = JsonConvert.SerializeObject(new { id_lista, id_pedido_item, email_usuario = usuario.email });

                    HttpResponseMessage response = await client.PostAsync(ApiHelper.apiHost + "/v2/removerItemListaComprasEVNODOR", new StringContent(json));
                    if ((int)response.StatusCode == 401) // unauthorized
                    {
                        if (LoginHelper != null && LoginHelper.TryRefreshToken())
                            return await RemoverItemListaComprasEVNODOR(usuario, id_lista, id_pedido_item);
                        return "{retorno: \"unauthorized\"}";
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Api.UsuariosApp: RemoverItemListaComprasEVNODOR", e);
                return "{retorno: \"error\"}";
            }
        }
    }
}
