/*
 * UI tests for a logged-in user's orders, order ratings, saved cards and coupons. Expected dates
 * are built from yesterday in pt-BR, using the same formats the screens show. Expire reaches into
 * the backend's token stores to end a login partway through a test. The coupon test adds and
 * removes seed entries under the backend's Gate lock. The local LogIn, Rate and Scan helpers each
 * start from a screen that is already open.
 */
using System.Globalization;
using AndroidHost;
using Newtonsoft.Json.Linq;

namespace RaltaTor.Tests;

/// <summary>Orders, their rating, saved cards and coupons. Carla (seed) has a delivered order, a card and vouchers used
/// and unused; Bruno has nothing on file, not even a CPF; the tests that change data use them.</summary>
[Collection("app")]
public class MyOrdersTests(Backend backend)
{
    /// <summary>
    /// The two users are kept as constants because several tests log in as them and change their
    /// data.
    /// </summary>
    const string Carla = "carla@exemplo.com.br", Bruno = "bruno@exemplo.com.br";
    /// <summary>
    /// Dates on screen are in Brazilian Portuguese, so expected texts are formatted with this
    /// culture.
    /// </summary>
    static readonly CultureInfo PtBR = new("pt-BR");
    /// <summary>
    /// The order, its delivery and the used voucher show yesterday's date, so expected texts are
    /// computed from it rather than fixed.
    /// </summary>
    static readonly DateTime Ontem = DateTime.Today.AddDays(-1);

    [Fact]
    public void MyOrdersAsksForLoginWhenTheLoginIsLostThenListsEachOrderAndOpensIt()
    {
        var phone = Backend.LoggedIn(Carla);
        // Expire ends the login of user id 10, the one logged in here, so its next request opens
        // the login screen.
        Expire(10);
        phone.Item("listaMenu", 0);
        Assert.Contains("== LoginActivity", phone.Screen());

        // After logging in again the orders list shows without reopening the menu.
        LogIn(phone, Carla);
        string dia = Ontem.ToString("dddd", PtBR);
        // The weekday is capitalized by hand because the pt-BR "dddd" format gives it in lower
        // case.
        Assert.Contains($"""
            TextView listaMeusPedidosId "#001010"
                  TextView listaMeusPedidosData "{Ontem.ToString("dd MMMM yyyy", PtBR)}"
                  TextView listaMeusPedidosValor "R$ 107,62"
                  TextView "Entrega"
                  TextView listaMeusPedidosDataEntrega "{char.ToUpper(dia[0]) + dia[1..]}, 10:00 às 11:00"
            """, phone.Screen());
        phone.Item("listaPedidos", 0);
        Assert.Contains("lblInfo \"R$ 107,62 - 2 produtos\"", phone.Screen());

        phone = Backend.LoggedIn(Bruno);
        phone.Item("listaMenu", 0);
        // A user with no orders sees the empty message, and its button leads to the search screen.
        Assert.Contains("Você ainda não fez nenhum pedido.", phone.Screen());
        phone.Click("fazerPedidoBtn");
        Assert.Contains("== EVNODORBuscaActivity", phone.Screen());
    }

    [Fact]
    public void ALinkOpensTheOrdersDetailWhichFollowsItsStepsAndSavesItsItemsAsAList()
    {
        var phone = Backend.LoggedIn(Carla);
        // Starting with these extras, as a link does, opens the order's detail directly.
        phone.Start(new Dictionary<string, string> { ["detalharPedido"] = "true", ["id_pedido"] = "1010", ["subdominio"] = "evnodor" });
        string tela = phone.Screen();
        Assert.Contains("== DetalharPedidoActivity", tela);
        Assert.Contains($"lblTitulo \"{Ontem.ToString("dd MMMM yyyy", PtBR)}\"", tela);
        Assert.Contains("lblInfo \"R$ 107,62 - 2 produtos\"", tela);
        // A weighed item shows its weight and line total: 1,200 kg for R$ 83,88 is R$ 69,90 per
        // kg.
        Assert.Contains("card_pedido_detalhe_item_qtde \"Quantidade 1,200 - R$ 83,88\"", tela);
        // The option and the note are joined with a line break.
        Assert.Contains("card_pedido_detalhe_item_obs \"Em bifes\\nSem gordura\"", tela);

        phone.Click("btnAcompanhar");
        // The tracking screen shows the delivered order at its fourth step.
        Assert.Contains("lblPasso4 \"Entregue\"", phone.Screen());

        phone.Back();
        phone.Click("btnReutilizarLista");
        // Reusing the items switches to the lists tab before asking for the list's name.
        Assert.Contains("BottomBarTab tab_lista_compras \"Listas\" (selected)", phone.Screen());
        phone.Type("edtNomeLista", "Churrasco");
        phone.Click("btnConfirmar");
        Assert.Contains("lblDLista \"Churrasco\"\n        TextView lblTotalQtde \"R$ 112,62 - 2 produtos\"", phone.Screen());
    }

    [Fact]
    public void ADeliveredOrderIsRatedOnceEvenWithALoginInTheMiddleAndKeepsItsRating()
    {
        var phone = Backend.LoggedIn(Carla);
        phone.Item("listaMenu", 0);
        phone.Item("listaPedidos", 0);
        // A delivered order can be rated until five days after yesterday.
        Assert.Contains($"lblAvalDisponivel \"Avaliação disponível até {Ontem.AddDays(5):dd/MM/yy}\"", phone.Screen());
        // Typing 4 on the stars sets a rating of 4, and the comment then becomes optional.
        phone.Type("starsAvaliacao", "4");
        Assert.Contains("edtAvaliacao hint \"Comentário (Opcional)\"", phone.Screen());

        Expire(10);
        // With the tokens expired, sending leads to the login screen; after logging in, the screen
        // comes back with the 4 stars kept.
        phone.Click("btnEnviarAvaliacao");
        LogIn(phone, Carla);
        Assert.Contains("starsAvaliacao 4/5 stars", phone.Screen());
        phone.Click("btnEnviarAvaliacao");
        string tela = phone.Screen();
        // The single send succeeds with no failure, and the rating section disappears.
        Assert.Contains("Sucesso!", tela);
        Assert.DoesNotContain("Falha", tela);
        Assert.DoesNotContain("divAvaliarPedido", tela);

        phone.Dialog("OK");
        phone.Back();
        phone.Item("listaPedidos", 0);
        Assert.Contains("lblInfo \"R$ 107,62 - 2 produtos\"", phone.Screen());
        // Reopened, the order stays rated and the rating section isn't offered again.
        Assert.DoesNotContain("divAvaliarPedido", phone.Screen());
    }

    [Fact]
    public void ARatingNeedsAStarACommentUpTo3StarsAndNoCommentUnder3Characters()
    {
        var phone = Backend.LoggedIn();
        // Order 1002 of the default logged-in user is opened from a link.
        phone.Start(new Dictionary<string, string> { ["detalharPedido"] = "true", ["id_pedido"] = "1002", ["subdominio"] = "evnodor" });

        Rate(phone, "Selecione pelo menos 1 estrela para avaliar o pedido.");
        phone.Type("starsAvaliacao", "3");
        // At 3 stars or fewer, a comment is required.
        Rate(phone, "Por favor, forneça um comentário em avaliações de até 3 estrelas para que possamos melhorar nossos serviços.");
        phone.Type("starsAvaliacao", "5");
        phone.Type("edtAvaliacao", " ok ");
        // The comment is trimmed before the 3-character check, even at 5 stars.
        Rate(phone, "Informe pelo menos 3 caracteres no comentário de sua avaliação.");
        Assert.Contains("divAvaliarPedido", phone.Screen());
    }

    [Fact]
    public void ACardAddedThroughTheScanIsListedAndRemovedForGood()
    {
        var phone = Backend.LoggedIn(Carla);
        phone.Item("listaMenu", 2);
        // The card already on file shows its brand and last four digits.
        Assert.Contains("card_linha_cartao_bandeira_descr \"MasterCard\"\n      TextView card_linha_cartao_numero \"**** 5454\"", phone.Screen());

        Scan(phone, "4111 1111 1111 1111", "CARLA DIAS");
        Assert.Contains("card_linha_cartao_bandeira_descr \"Visa\"\n      TextView card_linha_cartao_numero \"**** 1111\"", phone.Screen());
        phone.Item("listaCartoes", 1);
        // The delete fails offline; Cancelar on the failure dialog closes it, and the card stays.
        backend.Offline(() => phone.Click("btn_excluir"));
        phone.Dialog("Cancelar");
        Assert.DoesNotContain("== dialog", phone.Screen());
        phone.Item("listaCartoes", 1);
        // Online, the same delete removes the card from the list.
        phone.Click("btn_excluir");
        Assert.DoesNotContain("**** 1111", phone.Screen());

        phone.Back();
        // Reopening the cards screen reloads from the server, and only the first card remains.
        phone.Item("listaMenu", 2);
        Assert.Contains("**** 5454", phone.Screen());
        Assert.DoesNotContain("**** 1111", phone.Screen());
    }

    [Fact]
    public void CardsAskForAValidCpfAndRefuseAHolderWithoutSurnameOrABrandNotAccepted()
    {
        var phone = Backend.LoggedIn(Bruno);
        phone.Item("listaMenu", 2);
        // A user with no CPF is asked for one before seeing the cards.
        Assert.Contains("Informe seu CPF", phone.Screen());
        phone.Type("edtCPF", "12345678900");
        phone.Click("btnConfirmCPF");
        // 12345678900 fails the check digits, while 12345678909 passes them.
        Assert.Contains("Informe um CPF válido.", phone.Screen());
        phone.Dialog("OK");
        // Typing empty text clears the field before the new number goes in.
        phone.Type("edtCPF", "");
        phone.Type("edtCPF", "12345678909");
        phone.Click("btnConfirmCPF");
        Assert.DoesNotContain("Informe seu CPF", phone.Screen());

        Scan(phone, "5555 5555 5555 4444", "BRUNO");
        // A holder name without a surname is refused, and retrying reopens the scan screen.
        Assert.Contains("Nome do Titular Inválido", phone.Screen());
        phone.Dialog("Tentar novamente");
        Assert.Contains("== CardIOActivity", phone.Screen());
        phone.Back();
        Scan(phone, "6011 1111 1111 1117", "BRUNO LIMA");
        // A brand outside the accepted ones is refused with its own alert.
        Assert.Contains("Desculpe, a bandeira do seu cartão não é aceita para o pagamento online.", phone.Screen());
        phone.Dialog("OK");
        // No card row shows after the refusals, so neither card was saved.
        Assert.DoesNotContain("row 0", phone.Screen());
    }

    [Fact]
    public void MyCouponsShowEachVoucherUsedOrNotWithItsTextAndAPullReloadsThem()
    {
        var phone = Backend.LoggedIn(Carla);
        phone.Item("listaMenu", 3);
        // Voucher 510 is unused and gives a percentage off at the store.
        Assert.Contains("""
            TextView card_cupons_titulo "Cupom 000510"
                    TextView card_cupons_descr "Este Cupom vale 5,00% de desconto para ser usado no carrinho do estabelecimento Mercado Exemplo Barra do Piraí"
                    TextView "Utilizado:"
                    TextView card_cupons_usado "Não"
            """, phone.Screen());
        phone.Item("listaCupons", 1);
        // The used voucher tells when, and in which order, it was used.
        Assert.Contains($"Você utilizou este cupom em {Ontem:dd/MM/yy} 09:00 no pedido Cód. 001010 no estabelecimento Mercado Exemplo Barra do Piraí", phone.Screen());
        phone.Dialog("OK");
        phone.Item("listaCupons", 0);
        Assert.Contains("Você ainda não utilizou este cupom. Este cupom poderá ser utilizado no carrinho do estabelecimento Mercado Exemplo Barra do Piraí", phone.Screen());
        phone.Dialog("OK");

        // Seed changes are made while holding the Data's Gate lock.
        lock (backend.Data.Gate)
            ((JArray)backend.Data.Seed["cupons"]).Add(JObject.Parse("{id_voucher: 512, id_usuario: 10, tipo_desconto: 0, valor: 7.5, subdominio: null, dt_validade: '2099-01-01 00:00:00', id_pedido: null}"));
        // Scrolling the refresher is the pull that reloads the coupons; a voucher with a null
        // subdominio is valid at any store.
        phone.Scroll("refresher");
        Assert.Contains("Este Cupom vale R$ 7,50 de desconto para ser usado no carrinho de qualquer estabelecimento do RaltaTor", phone.Screen());

        phone = Backend.LoggedIn(Bruno);
        phone.Item("listaMenu", 3);
        Assert.Contains("Você não possui cupons de desconto.", phone.Screen());
        // A pull that finds a coupon shows just the list, and one that finds none again just says so.
        var cupom = JObject.Parse("{id_voucher: 513, id_usuario: 11, tipo_desconto: 0, valor: 5, subdominio: null, dt_validade: '2099-01-01 00:00:00', id_pedido: null}");
        lock (backend.Data.Gate)
            ((JArray)backend.Data.Seed["cupons"]).Add(cupom);
        phone.Scroll("refresher");
        Assert.Contains("Cupom 000513", phone.Screen());
        Assert.DoesNotContain("Você não possui cupons", phone.Screen());
        lock (backend.Data.Gate)
            cupom.Remove();
        phone.Scroll("refresher");
        Assert.Contains("Você não possui cupons de desconto.", phone.Screen());
        Assert.DoesNotContain("Cupom 000513", phone.Screen());
        // With no coupon left, only the empty message shows, with no leftover coupon text such as
        // Descrição.
        Assert.DoesNotContain("Descrição", phone.Screen());
    }

    /// <summary>The user's login runs out: access and refresh tokens expired.</summary>
    void Expire(int idUsuario)
    {
        // Both the access and the refresh tokens are expired, so the app can't renew the session
        // and has to ask for a login.
        foreach (var token in backend.Data.AccessTokens.Values.Concat(backend.Data.RefreshTokens.Values).Where(t => t.IdUsuario == idUsuario))
            token.Expira = DateTime.UtcNow.AddSeconds(-1);
    }

    /// <summary>Logs in by e-mail from the login screen that a screen opened.</summary>
    static void LogIn(Phone phone, string email)
    {
        // Unlike Backend.LogIn, it starts on the login screen, with no tab or menu steps.
        phone.Click("btnEntrarEmail");
        phone.Type("edtEmail", email);
        phone.Type("edtSenha", "senha123");
        phone.Click("btnLogin");
    }

    static void Rate(Phone phone, string aviso)
    {
        phone.Click("btnEnviarAvaliacao");
        Assert.Contains(aviso, phone.Screen());
        phone.Dialog("OK");
    }

    /// <summary>A new card typed on the card-scan screen, valid for three years.</summary>
    static void Scan(Phone phone, string numero, string titular)
    {
        phone.Click("btnNovoCartao");
        phone.Type("cardio_number", numero);
        phone.Type("cardio_expiry_month", "12");
        // Month 12 of three years ahead keeps the card unexpired on any day the test runs.
        phone.Type("cardio_expiry_year", (DateTime.Today.Year + 3).ToString());
        phone.Type("cardio_cvv", "123");
        phone.Type("cardio_cardholder_name", titular);
        phone.Click("cardio_done");
    }
}
