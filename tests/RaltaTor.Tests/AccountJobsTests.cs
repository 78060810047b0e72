/*
 * Drives the app's account screens on an emulated phone against the in-memory backend, one Fact
 * per journey: fields are typed, buttons and list items tapped, and each assertion reads the text
 * dump returned by Screen(). Tests start from Backend.Home(), Backend.LoggedIn() or SignUp, which
 * registers a new random e-mail and CPF so tests sharing the "app" collection never compete for
 * one account. A failure is produced by wrapping one tap in backend.Offline, and the test then
 * answers the retry dialog and sees the server's real reply. Usuario reads and edits the backend's
 * seed users in place, both to check outcomes and to set up cases the screens cannot reach.
 */
using System.Text.RegularExpressions;
using AndroidHost;
using Newtonsoft.Json.Linq;

namespace RaltaTor.Tests;

/// <summary>The account's jobs through the screens: city, login, password, sign-ups, profile, deletion, menu, about.</summary>
[Collection("app")]
public class AccountJobsTests(Backend backend)
{
    [Fact]
    public void ChangingCityWithItemsInTheCartAsksFirstAndContinuingEmptiesTheCart()
    {
        // The first promotion goes into the cart so that changing city has something to lose.
        var phone = Backend.Home();
        phone.Item("listaPromocoes", 1);
        phone.Click("btnAddCarrinho");
        phone.Start();
        phone.Click("myButton2");
        Assert.Contains("Ao trocar de cidade, você perderá os itens do seu carrinho.", phone.Screen());
        // Cancelling keeps the cart: the banana must still be listed after reopening it.
        phone.Dialog("Cancelar");
        phone.Click("myButton1");
        phone.Click("btnCarrinho");
        Assert.Contains("tv_carrinho_item_nome \"Banana Prata Kg\"", phone.Screen());

        phone.Start();
        phone.Click("myButton2");
        // Continuing empties the cart, so no item name may remain on the cart screen.
        phone.Dialog("Continuar");
        Assert.Contains("capa_padaria", phone.Screen());
        phone.Click("btnCarrinho");
        Assert.DoesNotContain("tv_carrinho_item_nome", phone.Screen());
    }

    [Fact]
    public void LoginByEmailChecksTheFieldsRefusesAWrongPasswordAndLastsToTheNextStart()
    {
        var phone = Backend.Home();
        phone.Tab(4);
        phone.Item("listaMenu", 0);
        phone.Click("btnEntrarEmail");
        // No domain suffix, so the address is refused on the phone before any request.
        phone.Type("edtEmail", "maria@exemplo");
        Aviso(phone, "btnLogin", "Informe um email válido.");
        phone.Type("edtEmail", "maria@exemplo.com.br");
        phone.Type("edtSenha", "abc");
        Aviso(phone, "btnLogin", "Informe uma senha válida.");
        // A well-formed but wrong password for the seeded maria account: only the server can
        // refuse it.
        phone.Type("edtSenha", "senha12");
        // Without a connection the failure shows without the progress dialog; a retry asks again.
        backend.Offline(() => phone.Click("btnLogin"));
        Assert.DoesNotContain("(wait)", phone.Screen());
        // The retry reaches the server; its answer is closed with OK, and tapping Login again must
        // show the bad-credentials warning.
        phone.Dialog("Tentar novamente");
        phone.Dialog("OK");
        Aviso(phone, "btnLogin", "Email e/ou senha inválidos.");
        phone.Type("edtSenha", "senha123");
        // The keyboard's Done action on the password field logs in as the button does.
        phone.Done("edtSenha");
        Assert.Contains("\"Sair\"", phone.Screen());

        // A second Phone over the same data folder acts as a restart: the saved login must still
        // show the Sair entry.
        var again = new Phone(typeof(Resource).Assembly, Phone.DataFolder);
        again.Start();
        Assert.StartsWith("== MainActivity", again.Screen());
        again.Tab(4);
        Assert.Contains("\"Sair\"", again.Screen());
    }

    [Fact]
    public void PasswordRecoveryRefusesABadOrUnknownEmailAndResetsAKnownOnesPassword()
    {
        string email = Email();
        var phone = SignUp(email);
        // In the logged-in menu item 7 is Sair and then item 0 is Entrar, so recovery starts from
        // the login screen.
        phone.Item("listaMenu", 7);
        phone.Item("listaMenu", 0);
        phone.Click("btnEntrarEmail");
        phone.Click("lblRecuperarSenha");
        phone.Type("edt_email", "carlos@");
        Aviso(phone, "btn_confirmar", "Informe um email válido.");
        // Well-formed but unknown to the server, which answers with the invalid-e-mail warning.
        phone.Type("edt_email", "ninguem@exemplo.com.br");
        Aviso(phone, "btn_confirmar", "Email inválido.");
        phone.Type("edt_email", email);
        phone.Click("btn_confirmar");
        Assert.Contains("Enviamos um email com instruções", phone.Screen());
        phone.Dialog("Ok");
        Assert.DoesNotContain("edt_email", phone.Screen());

        // After the reset the old password senha123 no longer logs in.
        phone.Type("edtEmail", email);
        phone.Type("edtSenha", "senha123");
        Aviso(phone, "btnLogin", "Email e/ou senha inválidos.");
    }

    [Fact]
    public void SignUpByEmailMasksTheDocumentChecksEachFieldAndLogsIn()
    {
        string email = Email(), cnpj = Documento(14);
        var phone = Backend.Home();
        phone.Tab(4);
        phone.Item("listaMenu", 0);
        phone.Click("btnCadastrarEmail");
        // Ten digits, one short of a CPF, so the CPF check refuses it.
        phone.Type("edtCPFCNPJ", "5299822472");
        Aviso(phone, "btnCadastrar", "Informe um CPF válido.");
        // The CPF mask goes when the company is chosen: the CNPJ comes out as typed.
        phone.Item("rgTipoPessoa", 1);
        phone.Type("edtCPFCNPJ", "11222333000181");
        Assert.Contains("edtCPFCNPJ \"11.222.333/0001-81\"", phone.Screen());
        Aviso(phone, "btnCadastrar", "Informe a Razão Social da Pessoa Jurídica.");
        phone.Type("edtRazaoSocial", "Mercadinho Lima");
        // This address belongs to an existing account; it is refused only once the CNPJ is
        // replaced.
        phone.Type("edtEmail", "padaria@exemplo.com.br");
        phone.Type("edtSenha", "abcd");
        Aviso(phone, "btnCadastrar", "Informe uma senha com pelo menos 5 caracteres.");
        phone.Type("edtSenha", "senha123");
        phone.Type("edtConfirmarSenha", "senha12");
        Aviso(phone, "btnCadastrar", "A confirmação de senha e a senha devem ser iguais.");
        phone.Type("edtConfirmarSenha", "senha123");
        // The first request fails offline; the retry reaches the server, which reports the fixed
        // CNPJ as already used.
        backend.Offline(() => phone.Click("btnCadastrar"));
        Assert.DoesNotContain("(wait)", phone.Screen());
        phone.Dialog("Tentar novamente");
        phone.Dialog("OK");
        Aviso(phone, "btnCadastrar", "O CNPJ informado já está sendo utilizado no momento.");
        // A new random CNPJ passes, which brings up the e-mail refusal next.
        phone.Type("edtCPFCNPJ", cnpj);
        Aviso(phone, "btnCadastrar", "O email informado já está sendo utilizado no momento.");
        phone.Type("edtEmail", email);
        // Done on the confirmation field submits the form; the next screen asks for the
        // responsible person's name.
        phone.Done("edtConfirmarSenha");
        Assert.Contains("edtNome hint \"Nome do Responsável\"", phone.Screen());
        phone.Type("edtNome", "Carlos");
        // "01" is refused as a DDD, unlike the "24" Completar types.
        phone.Type("edtDDD", "01");
        Aviso(phone, "btnConfirmar", "Informe um DDD válido.");
        Completar(phone);
        Assert.Contains("\"Sair\"", phone.Screen());

        // Logging out and in again proves the account was stored: the profile shows the company
        // name and the CNPJ in its mask.
        Reentrar(phone, email, "senha123");
        phone.Item("listaMenu", 4);
        Assert.Contains("edtRazaoSocial \"Mercadinho Lima\"", phone.Screen());
        Assert.Contains("edtCPFCNPJ \"" + Mascara(cnpj) + "\"", phone.Screen());
    }

    [Fact]
    public void SignUpWithFacebookAsksForTheDocumentAndTheMobileAndEndsComplete()
    {
        var phone = Backend.Home();
        phone.Tab(4);
        phone.Item("listaMenu", 0);
        phone.Click("btnFacebook");
        phone.Type("facebook_nome", "Pedro Alves");
        phone.Type("facebook_email", Email());
        phone.Click("facebook_continuar");
        // Choosing the company type switches the mask to CNPJ; switching back lets a CPF be typed
        // that the server reports as taken.
        phone.Item("cadastro_tipopessoa_rg_tipopessoa", 1);
        phone.Type("cadastro_tipopessoa_edt_cpfcnpj", "11222333000181");
        Assert.Contains("\"11.222.333/0001-81\"", phone.Screen());
        phone.Item("cadastro_tipopessoa_rg_tipopessoa", 0);
        phone.Type("cadastro_tipopessoa_edt_cpfcnpj", "52998224725");
        backend.Offline(() => phone.Click("cadastro_tipopessoa_btn_cadastrar"));
        Assert.DoesNotContain("(wait)", phone.Screen());
        phone.Dialog("Tentar novamente");
        phone.Dialog("OK");
        Aviso(phone, "cadastro_tipopessoa_btn_cadastrar", "O CPF informado já está sendo utilizado no momento.");
        phone.Type("cadastro_tipopessoa_edt_cpfcnpj", Documento(11));
        phone.Click("cadastro_tipopessoa_btn_cadastrar");
        // The name typed on the Facebook screen is carried into the completion form.
        Assert.Contains("edtNome \"Pedro Alves\"", phone.Screen());
        Completar(phone);

        Assert.StartsWith("== MainActivity", phone.Screen());
        Assert.Contains("\"Sair\"", phone.Screen());
        // After a restart the person-type screen does not come back, so the account is complete.
        phone.Start();
        Assert.DoesNotContain("CadastroTipoPessoaActivity", phone.Screen());
    }

    [Fact]
    public void ProfileEditRefusesAnotherAccountsEmailOrDocumentAndSavesAChangeWithANewPassword()
    {
        string email = Email(), novo = Email(), cnpj = Documento(14);
        var phone = SignUp(email);
        phone.Item("listaMenu", 4);
        // SignUp always creates a person (CPF) account, so that option is the one marked.
        Assert.Contains("rbTipoPessoaFisica (x)", phone.Screen());
        phone.Type("edtNome", "Ana");
        // "Ana" has three letters, under the five the name check needs.
        Aviso(phone, "btnConfirmar", "Informe um nome com pelo menos 5 caracteres.");
        phone.Type("edtNome", "Carlos Lima");
        phone.Type("edtEmail", "maria@exemplo.com.br");
        Aviso(phone, "btnConfirmar", "O email informado já está sendo utilizado em outra conta.");
        phone.Item("rgTipoPessoa", 1);
        phone.Type("edtCPFCNPJ", "11222333000181");
        phone.Type("edtRazaoSocial", "Lima Comércio ME");
        phone.Type("edtEmail", novo);
        Aviso(phone, "btnConfirmar", "O CNPJ informado já está sendo utilizado em outra conta.");
        phone.Type("edtCPFCNPJ", cnpj);
        // As an account made by the Facebook sign-in: without a password, a new e-mail needs one.
        Usuario(email)["senha"] = null;
        // The first confirm asks for a new password before the e-mail change can be saved.
        phone.Click("btnConfirmar");
        phone.Type("edtNovaSenha", "nova1");
        phone.Type("edtConfirmarSenha", "nova2");
        Aviso(phone, "btnConfirmar", "A confirmação de senha e a senha devem ser iguais.");
        phone.Type("edtConfirmarSenha", "nova1");
        phone.Click("btnConfirmar");

        // A fresh phone on the same data folder must load every saved change from the stored login
        // and the server.
        var again = new Phone(typeof(Resource).Assembly, Phone.DataFolder);
        again.Start();
        again.Tab(4);
        again.Item("listaMenu", 4);
        string tela = again.Screen();
        foreach (string campo in new[] { "rbTipoPessoaJuridica (x)", "edtCPFCNPJ \"" + Mascara(cnpj), "edtRazaoSocial \"Lima Comércio ME\"", "edtNome \"Carlos Lima\"", "edtEmail \"" + novo })
            Assert.Contains(campo, tela);
        again.Back();
        Reentrar(again, novo, "nova1");
        Assert.Contains("\"Sair\"", again.Screen());

        // A one-letter company name is saved (after a failure shown without the progress dialog) and logs in.
        again.Item("listaMenu", 4);
        // One letter is accepted for the company name, though a person's name needs five.
        again.Type("edtRazaoSocial", "L");
        backend.Offline(() => again.Click("btnConfirmar"));
        Assert.DoesNotContain("(wait)", again.Screen());
        again.Dialog("Tentar novamente");
        Assert.StartsWith("== MainActivity", again.Screen());
        Reentrar(again, novo, "nova1");
        Assert.Contains("\"Sair\"", again.Screen());
    }

    [Fact]
    public void DeletingTheAccountTakesTheMailedCodeOneDigitABoxAndLogsOut()
    {
        string email = Email();
        var phone = SignUp(email);
        phone.Item("listaMenu", 4);
        phone.Click("lblExcluirDados");
        phone.Dialog("Continuar");
        // The code the server stored on the account is read from the seed so the test can type it.
        string codigo = (string)Usuario(email)["codigo_remocao"];
        phone.Type("edtN1", codigo[..1]);
        // Typing one digit moves the focus to the next box.
        Assert.Equal(Resource.Id.edtN2, phone.Top.CurrentFocus.Id);
        Aviso(phone, "btnConfirmar", "Informe os 6 dígitos do código de verificação.");
        // A six-digit code sure to differ from the real one: 654321 is used only when the real one
        // is 123456.
        Digitar(phone, codigo == "123456" ? "654321" : "123456");
        Aviso(phone, "btnConfirmar", "Código inválido");
        Digitar(phone, codigo);
        // Done on the last box submits the code.
        phone.Done("edtN6");

        Assert.StartsWith("== LoginActivity", phone.Screen());
        Assert.Null(Usuario(email));
        phone.Start();
        // The account is gone and logged out, so starting again opens city selection.
        Assert.StartsWith("== SelecionarCidadeActivity", phone.Screen());
    }

    [Fact]
    public void DeletionAsksForTheCodeAgainAfterAFailureAndGoesOnAfterLoggingInAgain()
    {
        string email = Email();
        var phone = SignUp(email);
        phone.Item("listaMenu", 4);
        phone.Click("lblExcluirDados");
        // The request fails offline and the retry makes the server store a code, with no dialog
        // left open.
        backend.Offline(() => phone.Dialog("Continuar"));
        phone.Dialog("Tentar novamente");
        string codigo = (string)Usuario(email)["codigo_remocao"];
        Assert.NotNull(codigo);
        Assert.DoesNotContain("== dialog", phone.Screen());

        int id = (int)Usuario(email)["id_usuario"];
        // Expiring every access and refresh token of the user stops the confirm from refreshing,
        // so the app sends the user to log in.
        foreach (var token in backend.Data.AccessTokens.Values.Concat(backend.Data.RefreshTokens.Values).Where(t => t.IdUsuario == id))
            token.Expira = DateTime.UtcNow.AddSeconds(-1);
        Digitar(phone, codigo);
        phone.Click("btnConfirmar");
        phone.Click("btnEntrarEmail");
        phone.Type("edtEmail", email);
        phone.Type("edtSenha", "senha123");
        phone.Click("btnLogin");
        // After logging in the deletion screen is back, and confirming without retyping the digits
        // deletes the account.
        Assert.StartsWith("== VerificarExcluirCadastroActivity", phone.Screen());
        Assert.DoesNotContain("== dialog", phone.Screen());
        phone.Click("btnConfirmar");
        Assert.StartsWith("== LoginActivity", phone.Screen());
        Assert.Null(Usuario(email));
    }

    [Fact]
    public void TheAccountMenuFollowsTheLoginOpensEachScreenAndLogsOut()
    {
        var phone = Backend.Home();
        phone.Tab(4);
        // Logged out, the menu has only these three entries.
        Assert.Equal(new[] { "Entrar", "Sobre", "Termos de Uso" }, Menu(phone));

        phone = Backend.LoggedIn();
        Assert.Equal(new[] { "Meus Pedidos", "Meus Endereços", "Meus Cartões", "Cupons de Desconto", "Alterar Dados", "Sobre", "Termos de Uso", "Sair" }, Menu(phone));
        // Each screen pairs by index with the first seven menu entries; item 7, Sair, is tapped
        // after the loop.
        string[] telas = { "MeusPedidos", "SelecionarEndereco", "MeusCartoes", "CuponsDesconto", "AlterarDadosCad", "Sobre", "Termos" };
        for (int i = 0; i < telas.Length; i++)
        {
            phone.Item("listaMenu", i);
            Assert.StartsWith("== " + telas[i] + "Activity", phone.Screen());
            phone.Back();
        }
        phone.Item("listaMenu", 7);
        Assert.Equal(new[] { "Entrar", "Sobre", "Termos de Uso" }, Menu(phone));
        phone.Start();
        Assert.StartsWith("== SelecionarCidadeActivity", phone.Screen());
    }

    [Fact]
    public void AboutShowsTheVersionAndThisYearAndTheTermsLoadTheirPage()
    {
        var phone = Backend.Home();
        phone.Tab(4);
        phone.Item("listaMenu", 1);
        Assert.Contains("lblVersao \"Versão: 1.0\"", phone.Screen());
        Assert.Contains("© " + DateTime.Today.Year + " ", phone.Screen());
        phone.Click("Home");
        phone.Item("listaMenu", 2);
        Assert.Contains("webViewTermos page https://mercadomodelo.example/termos-de-uso/", phone.Screen());
        // With no lblLoader left the terms page has finished loading.
        Assert.DoesNotContain("lblLoader", phone.Screen());
    }

    /// <summary>A fresh phone where a new person signed up by email (password senha123): logged in, at the Conta tab.</summary>
    static Phone SignUp(string email)
    {
        var phone = Backend.Home();
        phone.Tab(4);
        phone.Item("listaMenu", 0);
        phone.Click("btnCadastrarEmail");
        // A random valid CPF, so every sign-up is a new account.
        phone.Type("edtCPFCNPJ", Documento(11));
        phone.Type("edtEmail", email);
        phone.Type("edtSenha", "senha123");
        phone.Type("edtConfirmarSenha", "senha123");
        phone.Click("btnCadastrar");
        phone.Type("edtNome", "Carlos Lima");
        Completar(phone);
        return phone;
    }

    /// <summary>Logs out from the Conta tab and logs in again by email.</summary>
    static void Reentrar(Phone phone, string email, string senha)
    {
        // Item 7 is Sair while logged in; item 0 is Entrar once logged out.
        phone.Item("listaMenu", 7);
        phone.Item("listaMenu", 0);
        phone.Click("btnEntrarEmail");
        phone.Type("edtEmail", email);
        phone.Type("edtSenha", senha);
        phone.Click("btnLogin");
    }

    // CompletarCadastroActivity's DDD and mobile, confirmed.
    static void Completar(Phone phone)
    {
        phone.Type("edtDDD", "24");
        phone.Type("edtCelular", "98765-4321");
        phone.Click("btnConfirmar");
    }

    // Taps the button, finds that warning on the screen and closes it.
    static void Aviso(Phone phone, string botao, string mensagem)
    {
        phone.Click(botao);
        Assert.Contains(mensagem, phone.Screen());
        phone.Dialog("OK");
    }

    static void Digitar(Phone phone, string codigo)
    {
        // One digit per box, edtN1 to edtN6, so the code must have at least six characters.
        for (int i = 0; i < 6; i++)
            phone.Type("edtN" + (i + 1), codigo[i].ToString());
    }

    static string[] Menu(Phone phone) =>
        Regex.Matches(phone.Screen(), "textViewPerfilMenu \"(.*)\"").Select(m => m.Groups[1].Value).ToArray();

    /// <summary>
    /// Twelve hex characters of a new GUID make each address new.
    /// </summary>
    static string Email() => "t" + Guid.NewGuid().ToString("N")[..12] + "@exemplo.com.br";

    /// <summary>A new CPF (11 digits) or CNPJ (14): random digits and their two mod-11 check digits.</summary>
    static string Documento(int tamanho)
    {
        // The first length-2 digits are random; each loop pass appends one check digit weighted
        // from the right 2, 3, ... cycling after 9 for a CNPJ (after 11 for a CPF).
        var d = Enumerable.Range(0, tamanho - 2).Select(_ => Random.Shared.Next(10)).ToList();
        while (d.Count < tamanho)
            d.Add(d.Select((x, i) => x * (2 + (d.Count - 1 - i) % (tamanho == 11 ? 10 : 8))).Sum() * 10 % 11 % 10);
        return string.Concat(d);
    }

    /// <summary>
    /// The custom format keeps leading zeros: 11222333000181 becomes 11.222.333/0001-81.
    /// </summary>
    static string Mascara(string cnpj) => ulong.Parse(cnpj).ToString(@"00\.000\.000\/0000\-00");

    /// <summary>
    /// Null when no seed user has that e-mail, which the deletion tests assert.
    /// </summary>
    JObject Usuario(string email) =>
        ((JArray)backend.Data.Seed["usuarios"]).Children<JObject>().FirstOrDefault(u => (string)u["email"] == email);
}
