/*
 * Drives the app's cart and checkout screens end to end with a scripted Phone against a shared
 * Backend whose seeded JSON data the tests read and sometimes change. Each test gets a phone,
 * fills the cart through the search screen with Comprar or Carrinho, then taps, types and answers
 * dialogs, checking the text dump from Screen through Ve. Com swaps one seed token for the length
 * of an action and then puts the old value back, so the store's mid-flow changes end with that
 * action. Clearing the backend's token stores makes the server forget the login. UltimoPedido
 * reads back what the server stored for an order.
 */
using AndroidHost;
using Newtonsoft.Json.Linq;

namespace RaltaTor.Tests;

/// <summary>The cart and placing an order, with the seeded users joana (two addresses, vouchers, cards), pedro
/// (first address where the store doesn't deliver) and carlos (ordering blocked).</summary>
[Collection("app")]
public class OrderTests
{
    /// <summary>
    /// Shared by every test in the "app" collection, so changes to its Data stay in place for later
    /// tests unless they are put back, as Com does for the seed.
    /// </summary>
    readonly Backend backend;

    /// <summary>
    /// xUnit passes in the collection's fixture instance; the tests read and change its Data
    /// directly.
    /// </summary>
    public OrderTests(Backend backend) => this.backend = backend;

    [Fact]
    public void CartTakesTheStorePricesAndChangesQuantitiesAsTheUserAsks()
    {
        // Home gives a phone that is not logged in, which is why the cart later shows sign-in
        // prompts where the fee and the order button would be.
        var phone = Backend.Home();
        Comprar(phone, "banana");
        Comprar(phone, "arroz branco");
        Comprar(phone, "café torrado");
        // Meanwhile the store changed the banana's price and sold out of coffee.
        Com(Loja(1001)[0], 4.99, () => Com(Loja(4010)[2], 0, () => phone.Click("btnCarrinho")));
        Ve(phone, "\"Banana Prata Kg\"", "\"R$ 4,99\"", "\"Arroz Branco Tipo 1 5kg\"", "vr_frete \"Entre ou Cadastre-se\"", "finalizar_pedido_btn \"Entrar ou Cadastrar-se\"");
        Assert.DoesNotContain("Café", phone.Screen());

        phone.Click("finalizar_pedido_btn");
        Assert.Contains("== LoginActivity", phone.Screen());
        phone.Click("btnEntrarEmail");
        phone.Type("edtEmail", "joana@exemplo.com.br");
        phone.Type("edtSenha", "senha123");
        phone.Click("btnLogin");
        phone.Dialog("Endereço correto");
        // The subtotal of 29,89 is banana 4,99 plus rice 24,90 (three rice later show 74,70).
        // Adding the 5,90 fee gives 35,79, and because the subtotal is below 50,00 the button
        // shows the minimum instead of going on.
        Ve(phone, "vr_frete \"R$ 5,90\"", "vr_total \"R$ 35,79\"", "finalizar_pedido_btn \"SUBTOTAL MÍNIMO: R$ 50,00\"");
        phone.Click("finalizar_pedido_btn");
        Ve(phone, "é de R$ 29,89, mas o pedido mínimo é de R$ 50,00");
        phone.Dialog("OK");

        // The rice is limited to 3 per order; the banana goes by 0.1 kg.
        phone.Click("iv_carrinho_item_mais", 1);
        // Rice is item 1. Two taps take it from 1 to 3, and 3 × 24,90 = 74,70. The third tap is
        // refused with a toast.
        phone.Click("iv_carrinho_item_mais", 1);
        Ve(phone, "\"Qtd: 3\"", "\"R$ 74,70\"");
        phone.Click("iv_carrinho_item_mais", 1);
        Ve(phone, "toast: Quantidade máxima atingida", "\"Qtd: 3\"");
        // One minus tap takes the banana from 1 kg to 0,900 kg. 4,99 × 0,9 = 4,491, shown as 4,49,
        // and the total is 74,70 + 4,49 + 5,90 = 85,09, which is over the minimum, so the button
        // moves on to choosing a slot.
        phone.Click("iv_carrinho_item_menos", 0);
        Ve(phone, "\"Peso: 0,900\"", "\"R$ 4,49\"", "vr_total \"R$ 85,09\"", "finalizar_pedido_btn \"Escolher um horário de entrega\"");

        phone.Click("tv_carrinho_item_remover", 0);
        phone.Dialog("Remover");
        Assert.DoesNotContain("Banana", phone.Screen());
        // Removing the banana takes its line off the total: 85,09 − 4,49 = 80,60.
        Ve(phone, "vr_total \"R$ 80,60\"");
        phone.Click("limparCarrinho");
        phone.Dialog("Sim");
        // Once the cart is cleared, only the 5,90 fee is left in the total.
        Ve(phone, "vr_total \"R$ 5,90\"");
        Assert.DoesNotContain("Arroz", phone.Screen());
        // The emptied cart still switches to pickup.
        phone.Item("rg_modo_entrega", 1);
        Ve(phone, "Retirar no local - Click and Collect", "vr_total \"R$ 0,00\"");

        // A login the server no longer knows (as after its restart): the cart asks to log in again.
        phone.Dialog("OK");
        // The OK closes the pickup dialog and Back returns to home, so a new item can be bought
        // while still logged in.
        phone.Back();
        Comprar(phone, "café torrado");
        // Both stores are cleared, so the refresh fails too and the app treats the user as logged
        // out. The promo code field turns disabled as well.
        backend.Data.AccessTokens.Clear();
        backend.Data.RefreshTokens.Clear();
        phone.Click("btnCarrinho");
        Ve(phone, "vr_frete \"Entre ou Cadastre-se\"", "finalizar_pedido_btn \"Entrar ou Cadastrar-se\"", "edtCodPromocional hint \"Digite aqui\" (disabled)");
    }

    [Fact]
    public void DeliveryTakesTheAddressFeeAndPickupTheStoreAddress()
    {
        // Carrinho opens the cart already logged in, and this user's first address brings up the
        // confirmation dialog.
        var phone = Carrinho("joana@exemplo.com.br", "café torrado");
        Ve(phone, "Confirmar endereço", "Rua Tiradentes, 45 - Centro - Barra do Piraí/RJ");
        phone.Dialog("Endereço correto");
        // Coffee 17,90 plus the 5,90 fee is 23,80.
        Ve(phone, "vr_frete \"R$ 5,90\"", "vr_total \"R$ 23,80\"");

        phone.Item("rg_modo_entrega", 1);
        // Pickup shows the store's address and drops the fee, so the total is the coffee alone,
        // 17,90.
        Ve(phone, "Rua Tiradentes, 120 - Centro, Barra do Piraí/RJ - CEP 27123-000", "vr_frete \"R$ 0,00\"", "vr_total \"R$ 17,90\"");
        phone.Dialog("Copiar Endereço");
        Ve(phone, "toast: Endereço copiado.");

        phone.Item("rg_modo_entrega", 0);
        phone.Dialog("Endereço correto");
        Ve(phone, "vr_frete \"R$ 5,90\"");
        // Twelve cans of beer waive the fee.
        phone.Click("btnHome");
        // Eleven taps on top of the starting unit give the 12 cans asserted below.
        Comprar(phone, "cerveja pilsen", 11);
        phone.Click("btnCarrinho");
        phone.Dialog("Endereço correto");
        Ve(phone, "\"Qtd: 12\"", "vr_frete \"R$ 0,00\"");
        // Going down to 11 cans brings the fee back.
        phone.Click("iv_carrinho_item_menos", 1);
        Ve(phone, "vr_frete \"R$ 5,90\"");
        // A fee code takes off only a fee that is charged.
        Codigo(phone, "FRETEGRATIS");
        phone.Click("btnUsar");
        // With 11 cans the subtotal is 58,49. The code takes off exactly the 5,90 fee, so the
        // total stays 58,49.
        Ve(phone, "vr_desconto \"- R$ 5,90\"", "vr_total \"R$ 58,49\"");
        phone.Click("iv_carrinho_item_mais", 1);
        // At 12 cans the fee is waived and the code's discount follows it down to 0. The total of
        // 62,18 is 17,90 plus 12 cans at 3,69, where (58,49 − 17,90) / 11 gives the 3,69.
        Ve(phone, "vr_frete \"R$ 0,00\"", "vr_desconto \"- R$ 0,00\"", "vr_total \"R$ 62,18\"");
        phone.Click("lblRemoverDesconto");
        Codigo(phone, "FRETEGRATIS");
        // The code is refused while the fee is zero.
        Ve(phone, "já não possui taxa de entrega a ser cobrada");
        phone.Dialog("OK");
        // The store stops delivering to Centro: neither the waived fee nor a voucher lets the order go on.
        Com(backend.Data.Seed.SelectToken("bairros[?(@.id_bairro == 42)].taxas"), new JObject(), () =>
        {
            phone.Item("rg_modo_entrega", 1);
            phone.Dialog("OK");
            phone.Item("rg_modo_entrega", 0);
        });
        phone.Dialog("Cancelar");
        phone.Click("iv_carrinho_item_mais", 1);
        // The data is restored, yet the cart keeps "Sem entrega" from the check made inside Com,
        // even at 13 cans.
        Ve(phone, "\"Qtd: 13\"", "vr_frete \"Sem entrega\"");
        Assert.Matches("finalizar_pedido_btn \".*\" \\(disabled\\)", phone.Screen());
        phone.Click("lblCupom");
        Cupom(phone, "Usar Cupom 000801 de R$ 10,00 de desconto");
        // Choosing a voucher does not enable the order button again.
        Ve(phone, "lblCupom \"CUPOM 000801\"", "vr_frete \"Sem entrega\"");
        Assert.Matches("finalizar_pedido_btn \".*\" \\(disabled\\)", phone.Screen());
        Assert.DoesNotContain("app error", phone.Screen());
    }

    [Fact]
    public void NoDeliveryOffersAnotherAddressAndABlockedUserCannotOrder()
    {
        var phone = Carrinho("pedro@exemplo.com.br", "café torrado");
        // This user's first address is in a bairro without delivery, so the cart opens on that
        // refusal.
        Ve(phone, "não estamos realizando entregas para Ipiabas - Barra do Piraí/RJ");
        phone.Dialog("Cancelar");
        phone.Click("iv_carrinho_item_mais");
        Ve(phone, "\"Qtd: 2\"", "vr_frete \"Sem entrega\"", "finalizar_pedido_btn \"Finalizar Pedido\" (disabled)");
        // Pickup is still offered; back to delivery the address can be changed.
        phone.Item("rg_modo_entrega", 1);
        phone.Dialog("OK");
        // With pickup the fee drops to 0. Two coffees (35,80) stay under the 50,00 minimum.
        Ve(phone, "vr_frete \"R$ 0,00\"", "finalizar_pedido_btn \"SUBTOTAL MÍNIMO: R$ 50,00\"");
        phone.Item("rg_modo_entrega", 0);
        phone.Dialog("Alterar endereço");
        phone.Item("listaEnderecos", 1);
        // Picking the second address returns to the cart with that address's 5,90 fee.
        Ve(phone, "== CarrinhoActivity", "vr_frete \"R$ 5,90\"", "finalizar_pedido_btn \"SUBTOTAL MÍNIMO: R$ 50,00\"");

        // Without any address the cart offers to add one; pickup slots cannot be asked for.
        phone = Carrinho("bruno@exemplo.com.br", "café torrado");
        // This user has no address saved.
        Ve(phone, "Desculpe, não estamos realizando entregas sem um endereço cadastrado.");
        phone.Dialog("Cancelar");
        phone.Click("iv_carrinho_item_mais");
        // Three coffees (53,70) pass the minimum, so the button leads to slots. That screen
        // reports an error code for this user, and the app must not crash.
        phone.Click("iv_carrinho_item_mais");
        phone.Item("rg_modo_entrega", 1);
        phone.Dialog("OK");
        phone.Click("finalizar_pedido_btn");
        Ve(phone, "== EscolherHorarioActivity", "Não foi possível obter dados (Cod 01)");
        Assert.DoesNotContain("app error", phone.Screen());

        phone = Carrinho("carlos@exemplo.com.br", "café torrado");
        // For the blocked user, the btnCarrinho tap inside Carrinho already lands on the blocking
        // screen.
        Ve(phone, "== BloqueioUsuarioActivity", "Não é possível fazer pedidos com esta conta");
    }

    [Fact]
    public void VouchersArePickedInTheirDialog()
    {
        var phone = Carrinho("joana@exemplo.com.br", "café torrado", "água mineral");
        phone.Dialog("Endereço correto");
        phone.Click("lblCupom");
        Ve(phone, "(x) \"Não usar Cupom de Desconto\"", "Usar Cupom 000801 de R$ 10,00 de desconto");
        Cupom(phone, "Usar Cupom 000802 de 5,00% de desconto");
        // 5% of 26,59 is 1,3295, shown as 1,33. The total of 25,26 is 26,59 − 1,33, with no fee in
        // these figures.
        Ve(phone, "lblCupom \"CUPOM 000802\"", "vr_desconto \"- R$ 1,33\"", "vr_total \"R$ 25,26\"");

        phone.Click("tv_carrinho_item_remover", 0);
        phone.Dialog("Remover");
        // Only the 8,69 item remains. 5% of it is 0,4345, giving 0,43 off and a total of 8,26.
        Ve(phone, "vr_desconto \"- R$ 0,43\"", "vr_total \"R$ 8,26\"");
        // R$ 10,00 off a total of R$ 8,69 loses the rest, if the user agrees.
        phone.Click("lblCupom");
        Cupom(phone, "Usar Cupom 000801 de R$ 10,00 de desconto");
        // 10,00 − 8,69 = 1,31 is the part of the voucher that would be lost.
        Ve(phone, "excede em R$ 1,31 o valor total");
        phone.Dialog("Cancelar");
        // Cancel, then Back out of the voucher dialog, leaves no voucher chosen.
        phone.Back();
        Ve(phone, "lblCupom \"ESCOLHER CUPOM\"", "vr_total \"R$ 8,69\"");
        Assert.DoesNotContain("vr_desconto", phone.Screen());
        phone.Click("lblCupom");
        Cupom(phone, "Usar Cupom 000801 de R$ 10,00 de desconto");
        phone.Dialog("Continuar");
        // Once the user agrees, the discount is capped at the total, 8,69.
        Ve(phone, "lblCupom \"CUPOM 000801\"", "vr_desconto \"- R$ 8,69\"", "vr_total \"R$ 0,00\"");
        // Removed, or replaced by a promo code, the voucher is no longer shown as chosen.
        phone.Click("lblRemoverDesconto");
        Ve(phone, "lblCupom \"ESCOLHER CUPOM\"", "vr_total \"R$ 8,69\"");
        phone.Click("lblCupom");
        Cupom(phone, "Usar Cupom 000802 de 5,00% de desconto");
        Codigo(phone, "BARRA10");
        phone.Click("btnUsar");
        // The code replaces the voucher, and its discount is again limited to the 8,69 total.
        Ve(phone, "lblCupom \"ESCOLHER CUPOM\"", "vr_desconto \"- R$ 8,69\"");
    }

    [Fact]
    public void PromoCodeRefusalsEachShowTheirReasonAndChangeNothing()
    {
        var phone = Carrinho("joana@exemplo.com.br", "café torrado");
        phone.Dialog("Endereço correto");
        // Each pair is a code and a piece of its expected refusal text. The empty code has a
        // message of its own.
        foreach (var (codigo, motivo) in new[]
        {
            ("", "Informe o código promocional para ser verificado."),
            ("NAOEXISTE", "O código promocional informado não existe."),
            ("VERAO5", "Ele pode ter expirado"),
            ("VALENCA15", "não é válido para sua cidade"),
            ("VALE10", "não é válido para este estabelecimento"),
            ("AMIGO5", "Você já utilizou o código promocional informado."),
            ("BEMVINDO10", "válido apenas para a primeira compra"),
        })
        {
            phone.Type("edtCodPromocional", codigo);
            phone.Click("btnCodPromocional");
            Ve(phone, motivo);
            phone.Dialog("OK");
        }
        // After every refusal the total is still coffee plus fee.
        Ve(phone, "vr_total \"R$ 23,80\"");

        // With the login gone for good the code's check goes to the login, leaving no dialog behind.
        backend.Data.AccessTokens.Clear();
        backend.Data.RefreshTokens.Clear();
        phone.Type("edtCodPromocional", "BARRA10");
        phone.Click("btnCodPromocional");
        Ve(phone, "== LoginActivity");
        phone.Back();
        Ve(phone, "== CarrinhoActivity");
        Assert.DoesNotContain("== dialog", phone.Screen());
        // Still logged out, the next check goes to the login as well.
        phone.Click("btnCodPromocional");
        Ve(phone, "== LoginActivity");
        phone.Back();
        Assert.DoesNotContain("== dialog", phone.Screen());
    }

    [Fact]
    public void PromoCodeRulesAreShownThenUsedOrRemoved()
    {
        var phone = Carrinho("joana@exemplo.com.br", "café torrado");
        phone.Dialog("Endereço correto");
        phone.Click("iv_carrinho_item_mais");
        phone.Click("iv_carrinho_item_mais");
        Codigo(phone, "cliente10");
        // Codigo only opens the rules dialog and btnUsar applies the code. Lowercase input is
        // accepted, and after use it is shown uppercase.
        Ve(phone, "lblTitulo \"Código de 10,00% OFF\"", "lblValorMinimo \"R$ 60,00\"", "lblValorMaximo \"R$ 8,00\"");
        // Left unused, the code changes nothing.
        phone.Back();
        phone.Click("iv_carrinho_item_mais");
        phone.Click("iv_carrinho_item_menos");
        // Three coffees (53,70) plus the 5,90 fee give 59,60.
        Ve(phone, "vr_total \"R$ 59,60\"", "finalizar_pedido_btn \"Escolher um horário de entrega\"");

        Codigo(phone, "cliente10");
        phone.Click("btnUsar");
        // 10% of 59,60 is 5,96, giving 53,64. The code's 60,00 minimum replaces the usual 50,00.
        Ve(phone, "edtCodPromocional \"CLIENTE10\" (disabled)", "vr_desconto \"- R$ 5,96\"", "vr_total \"R$ 53,64\"", "\"SUBTOTAL MÍNIMO: R$ 60,00\"");
        phone.Click("iv_carrinho_item_mais");
        phone.Click("iv_carrinho_item_mais");
        // With five coffees the total is 89,50 + 5,90 = 95,40. 10% of that is 9,54, capped at
        // 8,00, which gives 87,40.
        Ve(phone, "vr_desconto \"- R$ 8,00\"", "vr_total \"R$ 87,40\"");
        phone.Click("lblRemoverDesconto");
        phone.Click("iv_carrinho_item_menos");
        phone.Click("iv_carrinho_item_menos");
        Ve(phone, "vr_total \"R$ 59,60\"", "\"Escolher um horário de entrega\"");

        Codigo(phone, "FRETEGRATIS");
        Ve(phone, "\"Código de 100,00% OFF na Taxa de Entrega\"");
        phone.Click("btnUsar");
        // The fee code takes off 5,90, so 59,60 − 5,90 = 53,70, and its minimum is 100,00.
        Ve(phone, "vr_desconto \"- R$ 5,90\"", "vr_total \"R$ 53,70\"", "\"SUBTOTAL MÍNIMO: R$ 100,00\"");
        // A voucher chosen drops the code, its value and its minimum.
        phone.Click("lblCupom");
        Cupom(phone, "Usar Cupom 000801 de R$ 10,00 de desconto");
        // The voucher's 10,00 gives 59,60 − 10,00 = 49,60, and the usual minimum applies again.
        Ve(phone, "vr_desconto \"- R$ 10,00\"", "vr_total \"R$ 49,60\"", "\"Escolher um horário de entrega\"", "lblRemoverDesconto \"Remover\"");
        Assert.DoesNotContain("FRETEGRATIS", phone.Screen());
        Codigo(phone, "BARRA10");
        phone.Click("btnUsar");
        // Applying a code while a voucher is chosen leaves the voucher's figures unchanged.
        Ve(phone, "vr_desconto \"- R$ 10,00\"", "vr_total \"R$ 49,60\"");
    }

    [Fact]
    public void SlotsFollowTheModeBairroAndVolumes()
    {
        var phone = Carrinho("joana@exemplo.com.br", "café torrado");
        phone.Dialog("Endereço correto");
        phone.Click("iv_carrinho_item_mais");
        phone.Click("iv_carrinho_item_mais");
        // Three coffees count as three volumes.
        phone.Click("finalizar_pedido_btn");
        // Centro has the quick route from 18:00 (up to 15 volumes).
        Ve(phone, "textView2 \"Horário de Entrega\"", "de 18:00 às 19:00\\nAté 15 volumes", "btnFinalizarPedido \"Continuar\" (disabled)");
        phone.Item("listaHorarios", 0);
        // The real newline makes sure nothing such as " (disabled)" follows the button text.
        Ve(phone, "btnFinalizarPedido \"Continuar\"\n");
        phone.Back();

        // Thirteen more taps make 16 volumes, over the quick route's 15, so only the morning slot
        // remains.
        for (int i = 0; i < 13; i++) phone.Click("iv_carrinho_item_mais");
        phone.Click("finalizar_pedido_btn");
        Ve(phone, "de 09:00 às 12:00");
        Assert.DoesNotContain("18:00 às 19:00", phone.Screen());
        phone.Back();

        phone.Item("rg_modo_entrega", 1);
        phone.Dialog("OK");
        phone.Click("finalizar_pedido_btn");
        // Pickup has its own title and slots, and the delivery slots are not shown.
        Ve(phone, "textView2 \"Horário de Retirada\"", "de 10:00 às 20:00");
        Assert.DoesNotContain("14:00 às 18:00", phone.Screen());
    }

    [Fact]
    public void OrderPreferencesAndPromoCodeGoOutWithTheOrder()
    {
        var phone = Carrinho("joana@exemplo.com.br", "café torrado");
        phone.Dialog("Endereço correto");
        phone.Click("iv_carrinho_item_mais");
        phone.Click("iv_carrinho_item_mais");
        Codigo(phone, "BARRA10");
        phone.Click("btnUsar");
        phone.Click("finalizar_pedido_btn");
        phone.Item("listaHorarios", 0);
        phone.Click("btnFinalizarPedido");
        // Index 1 in each group is stored as substituir_produtos false and avisar_alteracoes true,
        // as asserted below.
        phone.Item("pedido_rgsubstituirprodutos", 1);
        phone.Item("pedido_rgaviso", 1);
        phone.Click("btnFinalizarPedido");
        phone.Item("listaTiposPagto", 0);
        // Index 0 is paid in cash, and "no change needed" settles the amount.
        phone.Click("btnNaoPrecisoTroco");
        phone.Click("btnContinuar");
        Ve(phone, "valor_desconto \"-R$ 10,00\"", "valor_total \"R$ 49,60\"");
        phone.Click("btnFinalizarPedido");
        var pedido = UltimoPedido();
        Assert.Equal((false, true), ((bool)pedido["substituir_produtos"], (bool)pedido["avisar_alteracoes"]));
        // 59,60 − 10,00 gives the stored value of 49,6.
        Assert.Equal(("BARRA10", 10.0, 49.6), ((string)pedido["codigo_promocional"], (double)pedido["vr_desconto"], (double)pedido["valor"]));
        phone.Click("btn_novo_pedido");
        Ve(phone, "== MainActivity", "tab_lista_compras \"Listas\" (selected)");
    }

    [Fact]
    public void PaymentChoicesEachAskWhatTheyNeed()
    {
        var phone = Carrinho("joana@exemplo.com.br", "café torrado");
        phone.Dialog("Endereço correto");
        phone.Click("iv_carrinho_item_mais");
        phone.Click("iv_carrinho_item_mais");
        AtePagamento(phone);
        // Continue stays disabled until a payment type is chosen.
        Ve(phone, "btnContinuar \"Continuar\" (disabled)");

        phone.Item("listaTiposPagto", 0);
        Ve(phone, "O valor aproximado do seu pedido é R$ 59,60");
        // Typed digits fill from the cents, so 10000 shows as R$ 100,00. 5000 (50,00) is below the
        // 59,60 order value and is refused.
        phone.Type("lytEdt", "5000");
        phone.Click("btnConfirmar");
        Ve(phone, "toast: Valor inválido.");
        phone.Type("lytEdt", "10000");
        phone.Click("btnConfirmar");
        Ve(phone, "lblFormaPagto \"Dinheiro - Troco para R$ 100,00\"");
        phone.Item("listaTiposPagto", 0);
        phone.Click("btnNaoPrecisoTroco");
        Ve(phone, "lblFormaPagto \"Dinheiro - Sem troco\"");

        phone.Item("listaTiposPagto", 1);
        phone.Item("listView", 1);
        Ve(phone, "lblFormaPagto \"Cartão de Crédito - Mastercard\"");
        phone.Item("listaTiposPagto", 2);
        // Two saved cards are listed, and Continue waits until one is picked.
        Ve(phone, "\"**** 1111\"", "\"**** 5067\"", "btnContinuar \"Continuar\" (disabled)");
        phone.Item("listaCartoes", 0);
        Ve(phone, "lblFormaPagto \"Pagamento Online - Visa **** 1111\"");

        phone.Item("listaTiposPagto", 4);
        phone.Item("listView", 0);
        // Each row fills one field and expects the complaint about the next missing or wrong one.
        // Earlier entries stay typed.
        foreach (var (campo, texto, aviso) in new[]
        {
            ("edtNumCartao", "606282562425", "informe um número de cartão com 16 dígitos"),
            ("edtNumCartao", "6062825624254001", "informe um CPF válido"),
            ("edtCpfCartao", "39053344705", "informe um RG"),
        })
        {
            phone.Type(campo, texto);
            phone.Click("btn_confirmar");
            Ve(phone, aviso);
            phone.Dialog("OK");
        }
        phone.Type("edtRgCartao", "123456");
        phone.Click("btn_confirmar");
        Ve(phone, "lblFormaPagto \"Cyleno **** 4001\"");
        phone.Click("btnContinuar");
        Ve(phone, "== FinalizarPedidoActivity", "forma_pagto \"Cyleno\"");
    }

    [Fact]
    public void PlacedOrderIsSummarizedStoredAndListed()
    {
        var phone = Carrinho("joana@exemplo.com.br", "café torrado", "abacate");
        phone.Dialog("Endereço correto");
        phone.Click("iv_carrinho_item_mais", 0);
        phone.Click("iv_carrinho_item_mais", 0);
        phone.Click("lblCupom");
        Cupom(phone, "Usar Cupom 000803 de R$ 10,00 de desconto");
        AtePagamento(phone);
        phone.Item("listaTiposPagto", 2);
        phone.Item("listaCartoes", 0);
        phone.Click("btnContinuar");
        // 62,60 + 5,90 − 10,00 = 58,50.
        Ve(phone, "endereco \"Rua Tiradentes, 45 - Centro - Barra do Piraí/RJ\"", "forma_pagto \"Pagamento Online - Visa **** 1111\"",
            "valor_subtotal \"R$ 62,60\"", "valor_frete \"R$ 5,90\"", "valor_desconto \"-R$ 10,00\"", "valor_total \"R$ 58,50\"");
        phone.Click("btnFinalizarPedido");

        var pedido = UltimoPedido();
        // D6 pads the id to six digits, so 42 becomes "000042", matching the success text and the
        // order list.
        string numero = ((int)pedido["id_pedido"]).ToString("D6");
        Ve(phone, "== ResumoPedidoEVNODORActivity", "Pedido " + numero + " realizado com sucesso!", "text_address \"Rua Tiradentes, 45 - Centro - Barra do Piraí/RJ\"",
            $"text_horario_agendado \"{pedido["ddia_semana_entrega"]}, {pedido["horario_ini_entrega"].ToString()[..5]} às {pedido["horario_fim_entrega"].ToString()[..5]}\"");
        Assert.Equal(2, pedido["itens"].Count());
        // The single option comes from Comprar picking the first option of the product that has
        // them.
        Assert.Equal("Maduro", (string)pedido["opcoes"].Single()["dopcao"]);
        Assert.Equal((3, 58.5, 10.0, 803), ((int)pedido["tipo_pagto"], (double)pedido["valor"], (double)pedido["vr_desconto"], (int)pedido["id_voucher"]));

        phone.Click("btn_acompanhar_pedido");
        Ve(phone, "== AcompanharPedidoActivity", "Pedido #" + (int)pedido["id_pedido"]);
        phone.Back();
        phone.Click("btnCarrinho");
        phone.Dialog("Endereço correto");
        // After the order is placed the cart has no items left.
        Assert.DoesNotContain("tv_carrinho_item_nome", phone.Screen());
        phone.Back();
        phone.Tab(4);
        phone.Item("listaMenu", 0);
        // Tab 4, first menu entry, opens the user's orders, where the new order shows with its
        // padded number.
        Ve(phone, "listaMeusPedidosId \"#" + numero + "\"", "listaMeusPedidosValor \"R$ 58,50\"");
    }

    [Fact]
    public void OrderRefusalsShowTheirDialogs()
    {
        var seed = backend.Data.Seed;
        // Counted first so the end can check that no refusal stored an order.
        int pedidos = seed["pedidos"].Count();
        var phone = Carrinho("joana@exemplo.com.br", "café torrado");
        phone.Dialog("Endereço correto");
        phone.Click("iv_carrinho_item_mais");
        phone.Click("iv_carrinho_item_mais");
        Codigo(phone, "BARRA10");
        phone.Click("btnUsar");
        AtePagamento(phone);
        phone.Item("listaTiposPagto", 2);
        // Cards 1 and 2 each fail at the final step. Back returns to the payment screen for the
        // next card.
        foreach (var (cartao, aviso) in new[] { (1, "a bandeira Elo não é aceita para pagamento online"), (2, "não foi possível processar o pagamento online") })
        {
            phone.Item("listaCartoes", cartao);
            phone.Click("btnContinuar");
            phone.Click("btnFinalizarPedido");
            Ve(phone, aviso);
            phone.Dialog("OK");
            phone.Back();
        }
        phone.Item("listaCartoes", 0);
        phone.Click("btnContinuar");
        // Meanwhile the code expires, then the store takes no more orders for that slot.
        Com(seed.SelectToken("codigos_promocionais[?(@.codigo == 'BARRA10')].dt_final"), "2000-01-01 00:00:00", () => phone.Click("btnFinalizarPedido"));
        Ve(phone, "Código Promocional Inválido");
        phone.Dialog("OK");
        // With evnodor's slot list emptied, the chosen slot no longer takes orders.
        Com(seed.SelectToken("horarios_entrega.evnodor"), new JArray(), () => phone.Click("btnFinalizarPedido"));
        Ve(phone, "não estamos aceitando pedidos neste horário");
        phone.Dialog("Cancelar Pedido");

        // Or it stops delivering to the bairro.
        phone.Click("btnCarrinho");
        phone.Dialog("Endereço correto");
        AtePagamento(phone);
        phone.Item("listaTiposPagto", 0);
        phone.Click("btnNaoPrecisoTroco");
        phone.Click("btnContinuar");
        // Empty taxas for bairro 42 make the server refuse the address at the final tap.
        Com(seed.SelectToken("bairros[?(@.id_bairro == 42)].taxas"), new JObject(), () => phone.Click("btnFinalizarPedido"));
        Ve(phone, "não estamos aceitando pedidos para seu endereço");
        phone.Dialog("Cancelar Pedido");
        Ve(phone, "== MainActivity");
        // None of the refused attempts added an order to the seed.
        Assert.Equal(pedidos, seed["pedidos"].Count());
    }

    /// <summary>Does that while the server's data holds that value in place of its own (put back after).</summary>
    static void Com(JToken onde, JToken valor, Action acao)
    {
        // Cloned first, because Replace takes onde out of the tree.
        var antes = onde.DeepClone();
        onde.Replace(valor);
        try
        {
            acao();
        }
        finally
        {
            // The restore goes through valor, the token now in the data. Because this runs in
            // finally, a failing action still puts the old value back.
            valor.Replace(antes);
        }
    }

    /// <summary>The store's [price, original price, stock] of a product in Barra do Piraí.</summary>
    JArray Loja(int id_produto) => (JArray)backend.Data.Seed["produtos"].First(p => (int)p["id_produto"] == id_produto)["lojas"]["evnodor"];

    /// <summary>
    /// The newest stored order, read as the one just placed.
    /// </summary>
    JObject UltimoPedido() => (JObject)backend.Data.Seed["pedidos"].Last;

    /// <summary>A user logged in with the first product of each search in the cart, which is open.</summary>
    static Phone Carrinho(string email, params string[] buscas)
    {
        // LoggedIn gives a phone for that seeded user, and Tab(0) goes to home, where Comprar
        // starts.
        var phone = Backend.LoggedIn(email);
        phone.Tab(0);
        foreach (var busca in buscas) Comprar(phone, busca);
        phone.Click("btnCarrinho");
        return phone;
    }

    /// <summary>Adds from the home the first product the search finds (its first option), with "mais" taps on +.</summary>
    static void Comprar(Phone phone, string busca, int mais = 0)
    {
        phone.Click("infoBusca");
        phone.Type("edtBusca", busca);
        // Done submits the search, and the first result is opened.
        phone.Done("edtBusca");
        phone.Item("listaProdutos", 0);
        // Only products with options show the group. For them the first option is taken before
        // adding.
        if (phone.Screen().Contains("opcoesRadioGroup")) phone.Item("opcoesRadioGroup", 0);
        for (int i = 0; i < mais; i++) phone.Click("produtoReset");
        phone.Click("btnAddCarrinho");
        phone.Back();
    }

    /// <summary>
    /// Picks the voucher's entry in the dialog, then confirms it with the dialog's first button.
    /// </summary>
    static void Cupom(Phone phone, string cupom)
    {
        phone.Dialog(cupom);
        phone.Click("btn1_custom_dialog");
    }

    /// <summary>
    /// Only submits the code for checking. Applying it takes a separate btnUsar tap on the rules
    /// dialog.
    /// </summary>
    static void Codigo(Phone phone, string codigo)
    {
        phone.Type("edtCodPromocional", codigo);
        phone.Click("btnCodPromocional");
    }

    /// <summary>From the cart: the first slot, substitutions accepted, to the payment screen.</summary>
    static void AtePagamento(Phone phone)
    {
        phone.Click("finalizar_pedido_btn");
        phone.Item("listaHorarios", 0);
        phone.Click("btnFinalizarPedido");
        phone.Item("pedido_rgsubstituirprodutos", 0);
        phone.Click("btnFinalizarPedido");
    }

    static void Ve(Phone phone, params string[] textos)
    {
        // Read once, so every text must be present on the same screen state. The dump lists a
        // view's id before its quoted text, as the assertions rely on.
        string tela = phone.Screen();
        foreach (var texto in textos) Assert.Contains(texto, tela);
    }
}
