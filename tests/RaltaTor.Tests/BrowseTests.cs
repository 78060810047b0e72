/*
 * UI tests that drive the app on a simulated phone against the shared Backend and check what the
 * rendered screen text contains. Each test builds a fresh phone, mostly through Backend.Home(), so
 * carts and quantities never carry over between tests. Each test then moves through the app by
 * view id and checks substrings through Shows, which also fails on any "app error". Produtos and
 * ComBanner pull product names out of that text with regexes, so their results follow the
 * on-screen order. The expected names, prices and counts come from the backend's seed, and the one
 * test that edits the seed puts the value back before it ends.
 */
using System.Text.RegularExpressions;
using AndroidHost;

namespace RaltaTor.Tests;

/// <summary>
/// Joins the "app" collection, so the shared Backend fixture is passed to the primary constructor
/// and these tests never run alongside the other classes in that collection.
/// </summary>
[Collection("app")]
public class BrowseTests(Backend backend)
{
    [Fact]
    public void HomeShowsTheStoreAndOpensItsCollectionsSectionsProductsAndWineSheets()
    {
        var phone = Backend.Home();
        // The home lists collections, sections with their product counts, and promotions; "row
        // 10:" being absent shows the promotions list starts with rows 0 to 9 only.
        Shows(phone, "capa_hortifruti.jpg", "TextView title \"Churrasco de Domingo\"", "TextView product \"Açougue\"", "TextView price \"5 produtos\"", "Ofertas imperdíveis");
        Assert.DoesNotContain("row 10:", phone.Screen());

        // Each list opens its own screen: a collection opens the search screen titled with it, a
        // section opens its detail, and a promotion opens the product screen. Back returns to the
        // home between them.
        phone.Item("listaColecoes", 0);
        Shows(phone, "== EVNODORBuscaActivity", "lblTitulo \"Churrasco de Domingo\"", "Picanha Bovina Kg");
        phone.Back();
        phone.Item("listaSecoes", 1);
        Shows(phone, "== EVNODORSecoesDetalheActivity", "lblTitulo \"Açougue\"");
        phone.Back();
        phone.Item("listaPromocoes", 1);
        Shows(phone, "== VerProdutoActivity", "produtoTitulo \"Banana Prata Kg\"");
        phone.Back();
        phone.Click("btnFichaVinho");
        Shows(phone, "lblNomeVinho \"Vinho Tinto Cabernet Sauvignon 750ml\"", "lblPais \"Chile\"", "lblVinicola \"Viña Cordillera\"");
        phone.Back();

        // The Malbec is out of stock: it shows as such and doesn't open.
        phone.Item("listaPromocoes", 9);
        // Tapping the unavailable row keeps MainActivity showing and only raises the toast.
        Shows(phone, "== MainActivity", "price \"Indisponível\"", "toast: Produto indisponível no momento.");

        // Scrolling to the end loads the next rows, up to row 19.
        phone.Scroll("listaPromocoes");
        Shows(phone, "row 19:");
    }

    [Fact]
    public void SectionsOpenByRowOrIconWithTheSearchAndTheCartSummary()
    {
        var phone = Backend.Home();
        phone.Tab(1);
        Shows(phone, "lblDProduto \"Hortifrúti\"", "lblDescricao \"7 produtos\"");
        // With an empty cart the sections tab has no cart summary; it appears only after the
        // banana is added below.
        Assert.DoesNotContain("infoCarrinho", phone.Screen());

        // The index picks the third imgProduto on the screen; the icon and the row (listaSecoes 3)
        // both lead to EVNODORSecoesDetalheActivity.
        phone.Click("imgProduto", 2);
        Shows(phone, "== EVNODORSecoesDetalheActivity", "lblTitulo \"Padaria\"");
        phone.Back();
        phone.Item("listaSecoes", 3);
        Shows(phone, "lblTitulo \"Mercearia\"");
        phone.Back();
        phone.Click("infoBusca");
        Shows(phone, "== EVNODORBuscaActivity", "(keyboard up)");
        phone.Back();

        phone.Tab(0);
        phone.Item("listaPromocoes", 1);
        phone.Click("btnAddCarrinho");
        phone.Tab(1);
        // One banana at the default 1,000 kg and R$ 5,49 per kg gives one item worth R$ 5,49.
        Shows(phone, "lblQtdeItens \"1 item\"", "lblVrItens \"R$ 5,49\"");
        phone.Click("infoCarrinho");
        Shows(phone, "== CarrinhoActivity", "tv_carrinho_item_nome \"Banana Prata Kg\"");
    }

    [Fact]
    public void SectionDetailListsItsSubsectionsAndProductsInTheChosenOrderWithMoreAtTheEnd()
    {
        var phone = Backend.Home();
        phone.Item("listaSecoes", 3);
        Shows(phone, "lblDProduto \"Grãos e Cereais\"", "lblDescricao \"4 produtos\"", "lblDProduto \"Café e Matinais\"");
        // The first page holds ten products; the scroll appends more, so index 12 only exists
        // after it.
        Assert.Equal(new[] { "Achocolatado em Pó 400g", "Açúcar Refinado 1kg" }, Produtos(phone)[..2]);
        Assert.Equal(10, Produtos(phone).Length);
        phone.Scroll("listaProdutos");
        Assert.Equal("Óleo de Soja 900ml", Produtos(phone)[12]);

        // Ordenar(phone, 4) picks the fifth sort option, which puts Azeite before Arroz; the
        // subsection's products are then checked in the order in force.
        Ordenar(phone, 4);
        Assert.Equal(new[] { "Azeite de Oliva Extravirgem 500ml", "Arroz Branco Tipo 1 5kg" }, Produtos(phone)[..2]);
        phone.Item("listaSubsecoes", 1);
        Assert.Equal(new[] { "Massa para Lasanha 500g", "Macarrão Espaguete 500g", "Molho de Tomate Tradicional 340g" }, Produtos(phone));
        // btnTodaSecao drops the subsection filter: the ten-product first page returns and no
        // lblSubsecao remains.
        phone.Click("btnTodaSecao");
        Assert.Equal(10, Produtos(phone).Length);
        Assert.DoesNotContain("lblSubsecao", phone.Screen());
    }

    [Fact]
    public void SearchFindsTheTermInTheChosenOrderWithMoreAtTheEndAndRanksWhatWasOpened()
    {
        var phone = Backend.Home();
        phone.Click("infoBusca");
        phone.Type("edtBusca", "kg");
        // Done on the field runs the search; "kg" matches 19 products, ten on the first page and
        // nine more after the scroll.
        phone.Done("edtBusca");
        Assert.Equal(10, Produtos(phone).Length);
        phone.Scroll("listaProdutos");
        // antes is Batata's position in the default order; opening Batata must later move it
        // strictly higher, so the check needs it not already first.
        int antes = Array.IndexOf(Produtos(phone), "Batata Inglesa Kg");
        Assert.Equal(19, Produtos(phone).Length);

        // Sort option 3 puts Batata first, so Item 0 opens it, and that opening is what the
        // default order then ranks.
        Ordenar(phone, 3);
        Assert.Equal(new[] { "Batata Inglesa Kg", "Açúcar Refinado 1kg", "Banana Prata Kg" }, Produtos(phone)[..3]);
        phone.Item("listaProdutos", 0);
        Shows(phone, "produtoTitulo \"Batata Inglesa Kg\"");
        phone.Back();

        Ordenar(phone, 0);
        // Back under sort option 0, Batata must sit at an index from 0 to antes - 1, because
        // opening it raised its rank.
        Assert.InRange(Array.IndexOf(Produtos(phone), "Batata Inglesa Kg"), 0, antes - 1);

        phone.Type("edtBusca", "chocolate belga");
        phone.Done("edtBusca");
        // A term with no match shows the empty message and no product rows.
        Shows(phone, "Nenhum produto encontrado.");
        Assert.Empty(Produtos(phone));
    }

    [Fact]
    public void ProductScreenShowsItsPricesRelatedProductsAndSheetAndTakesANote()
    {
        var phone = Backend.Home();
        phone.Item("listaPromocoes", 1);
        // A weighed product shows its original price, its price per kg and its quantity as a
        // weight; Produtos here returns the related products listed on the same screen.
        Shows(phone, "produtoPrecoOriginal \"De R$ 6,99\"", "lblPrecoUnitario \"Preço Kg R$ 5,49\"", "lblQtde \"Peso: 1,000\"");
        Assert.Equal(new[] { "Abacate Kg", "Banana Prata Kg", "Maçã Gala Kg", "Mamão Formosa Kg" }, Produtos(phone));

        phone.Click("produtoMessage");
        phone.Type("edtMsg", "bem verdes");
        phone.Click("btnConfirmar");
        // The note typed in the dialog shows on the product screen, which stays open.
        Shows(phone, "== VerProdutoActivity", "lblMsg \"bem verdes\"");

        phone.Item("promocoes", 0);
        // A related product opens its own screen: it is not on promotion, so it has no original
        // price, and its option is still unchecked.
        Shows(phone, "produtoTitulo \"Abacate Kg\"", "lblPrecoUnitario \"Preço Kg R$ 8,90\"", "RadioButton ( ) \"Maduro\"");
        Assert.DoesNotContain("produtoPrecoOriginal", phone.Screen());
        phone.Back();
        phone.Back();

        phone.Item("listaPromocoes", 0);
        // A unit product shows both its old and its current price and counts its quantity in
        // units.
        Shows(phone, "produtoPrecoOriginal \"De R$ 64,90\"", "lblPrecoUnitario \"Por R$ 49,90\"", "lblQtde \"Quantidade: 1\"");
        phone.Click("btnFichaTecnica");
        Shows(phone, "lblRegiao \"Vale do Maipo\"");
    }

    [Fact]
    public void AddingStoresTheItemWithItsQuantityNoteAndRequiredOptionForTheSummaryAndTheCart()
    {
        var phone = Backend.Home();
        // Buscar opens the first product found for picanha, which requires an option.
        Buscar(phone, "picanha");
        phone.Click("btnAddCarrinho");
        // Adding without a chosen option is refused with an alert, and OK dismisses it.
        Shows(phone, "É obrigatório escolher uma opção para este produto.");
        phone.Dialog("OK");
        phone.Item("opcoesRadioGroup", 1);
        // On a weighed product produtoReset raises the quantity by 0,100 kg, from 1,000 to 1,100,
        // as the weight in the cart shows.
        phone.Click("produtoReset");
        phone.Click("produtoMessage");
        phone.Type("edtMsg", "sem gordura");
        phone.Click("btnConfirmar");
        phone.Click("btnAddCarrinho");
        // A successful add returns to the search screen the product was opened from.
        Shows(phone, "== EVNODORBuscaActivity", "toast: Produto adicionado ao carrinho!");

        phone.Type("edtBusca", "arroz");
        phone.Done("edtBusca");
        phone.Item("listaProdutos", 0);
        // For a unit product produtoReset adds one, so the rice goes in with quantity 2.
        phone.Click("produtoReset");
        phone.Click("btnAddCarrinho");
        phone.Back();
        phone.Tab(1);
        // The count adds a weighed item as one and a unit item by its quantity: 1 + 2 = 3 items;
        // R$ 126,69 is the 1,100 kg of picanha plus the two rice units.
        Shows(phone, "lblQtdeItens \"3 itens\"", "lblVrItens \"R$ 126,69\"");

        phone.Click("infoCarrinho");
        // Each cart row keeps the chosen option, the typed note and the weight, and the rice keeps
        // its unit count.
        Shows(phone, "tv_carrinho_item_nome \"Picanha Bovina Kg\"", "tv_carrinho_item_descricao \"Em bifes\"", "tv_carrinho_item_obs \"sem gordura\"",
            "tv_carrinho_item_qtde \"Peso: 1,100\"", "tv_carrinho_item_nome \"Arroz Branco Tipo 1 5kg\"", "tv_carrinho_item_qtde \"Qtd: 2\"");
    }

    [Fact]
    public void AVersionBelowTheServersMinimumGetsTheForcedUpdate()
    {
        // Before the change the app starts with no update alert.
        Assert.DoesNotContain("Atenção!", Backend.Home().Screen());

        string minima = (string)backend.Data.Seed["versao_minima_android"];
        // A minimum above the app's version makes the next start show the update dialog.
        backend.Data.Seed["versao_minima_android"] = "1.1";
        try
        {
            var phone = Backend.Home();
            Shows(phone, "Atenção!", "[Atualizar]");
            phone.Dialog("Atualizar");
            // Atualizar leaves the app for the store page of the app's package.
            Shows(phone, "(outside the app: another app: Intent { android.intent.action.VIEW market://details?id=br.com.raltator })");
        }
        finally
        {
            // The seed is shared by every test through the Backend fixture, so the minimum is
            // restored even when an assertion fails.
            backend.Data.Seed["versao_minima_android"] = minima;
        }
    }

    [Fact]
    public void QuantityGoesByOneOrByATenthOfAKiloAndNotBelowTheMinimum()
    {
        var phone = Backend.Home();
        phone.Item("listaPromocoes", 0);
        phone.Click("produtoSoma");
        // At the minimum of 1 unit, produtoSoma changes nothing; the button shows the total for
        // the current quantity.
        Shows(phone, "lblQtde \"Quantidade: 1\"", "\"Adicionar ao carrinho - R$ 49,90\"");
        phone.Click("produtoReset");
        phone.Click("produtoReset");
        // Two produtoReset clicks give 3 units: 3 × R$ 49,90 = R$ 149,70.
        Shows(phone, "lblQtde \"Quantidade: 3\"", "\"Adicionar ao carrinho - R$ 149,70\"");
        phone.Back();

        phone.Item("listaPromocoes", 1);
        phone.Click("produtoReset");
        // A weighed product moves by 0,100 kg: 1,100 × R$ 5,49 = R$ 6,039, shown as R$ 6,04.
        Shows(phone, "lblQtde \"Peso: 1,100\"", "\"Adicionar ao carrinho - R$ 6,04\"");
        for (int i = 0; i < 11; i++)
            phone.Click("produtoSoma");
        // Eleven steps down from 1,100 would reach zero, but the weight stops at a floor; the
        // regex accepts either 0,100 or 0,200.
        Assert.Matches("lblQtde \"Peso: 0,[12]00\"", phone.Screen());
    }

    [Fact]
    public void TheLimitPerOrderCountsWhatTheCartAlreadyHolds()
    {
        var phone = Backend.Home();
        Buscar(phone, "arroz");
        for (int i = 0; i < 3; i++)
            phone.Click("produtoReset");
        // The rice's limit is 3: the third click finds 3 already reached, keeps it and shows the
        // toast.
        Shows(phone, "lblQtde \"Quantidade: 3\"", "toast: Quantidade máxima atingida");
        phone.Click("produtoSoma");
        // Back down to 2, which goes into the cart.
        phone.Click("btnAddCarrinho");
        Shows(phone, "toast: Produto adicionado ao carrinho!");

        phone.Item("listaProdutos", 0);
        phone.Click("produtoReset");
        // The product screen reopens at 1 and goes to 2. With 2 already in the cart, 2 + 2 = 4
        // passes the limit, so the add is refused and the screen stays.
        phone.Click("btnAddCarrinho");
        Shows(phone, "== VerProdutoActivity", "toast: Quantidade máxima atingida");
        phone.Click("produtoSoma");
        phone.Click("btnAddCarrinho");
        // At 1, 2 + 1 = 3 is within the limit, so the item is added and the screen returns to the
        // search.
        Shows(phone, "== EVNODORBuscaActivity", "toast: Produto adicionado ao carrinho!");
    }

    [Fact]
    public void TheStoresSpecialPeriodShowsItsBannerOnItsProductsOnly()
    {
        var phone = Backend.Home();
        // On the home, only one promoted product carries the special period's banner.
        Assert.Equal(new[] { "Sabão em Pó 1,6kg" }, ComBanner(phone));
        phone.Item("listaPromocoes", 5);
        // The product screen shows the period's image in recyclerProduto.
        Shows(phone, "produtoTitulo \"Sabão em Pó 1,6kg\"", "recyclerProduto <https://uploads.example/evnodor_periodos_especiais/semana_da_limpeza.jpg>");
        phone.Back();
        phone.Item("listaSecoes", 6);
        // The section lists four products and two of them carry the banner, so the banner follows
        // the product and not the list.
        Assert.Equal(new[] { "Amaciante de Roupas 2L", "Sabão em Pó 1,6kg" }, ComBanner(phone));
        Assert.Equal(4, Produtos(phone).Length);
        phone.Back();
        phone.Click("infoBusca");
        phone.Type("edtBusca", "sab");
        phone.Done("edtBusca");
        Assert.Equal(new[] { "Sabão em Pó 1,6kg", "Sabonete em Barra 85g" }, Produtos(phone));
        Assert.Equal(new[] { "Sabão em Pó 1,6kg" }, ComBanner(phone));

        // A new start choosing myButton2 instead of myButton1 still lists the product, but without
        // the banner.
        phone.Start();
        phone.Click("myButton2");
        Shows(phone, "Sabão em Pó 1,6kg");
        Assert.DoesNotContain("semana_da_limpeza", phone.Screen());
    }

    static void Shows(Phone phone, params string[] texts)
    {
        // Reads the screen once, then requires every text on it and no "app error" anywhere, so
        // each call also catches an error message shown on screen.
        string screen = phone.Screen();
        foreach (string text in texts)
            Assert.Contains(text, screen);
        Assert.DoesNotContain("app error", screen);
    }

    /// <summary>The products the screen lists, in order.</summary>
    static string[] Produtos(Phone phone) =>
        Regex.Matches(phone.Screen(), "TextView product \"(.*)\"").Select(m => m.Groups[1].Value).ToArray();

    /// <summary>The products whose card shows the special period's banner, in order.</summary>
    static string[] ComBanner(Phone phone) =>
        Regex.Matches(phone.Screen(), "imgPeriodoEspecial <https://uploads.example/evnodor_periodos_especiais/semana_da_limpeza.jpg>\n(?:.*imgClubeMais.*\n)?.*TextView product \"(.*)\"")
            .Select(m => m.Groups[1].Value).ToArray();

    static void Ordenar(Phone phone, int ordem)
    {
        // Opens the sort dialog and picks the option at index ordem of rdGrp; callers read the
        // reloaded list right after.
        phone.Click("btnOrdenar");
        phone.Item("rdGrp", ordem);
    }

    /// <summary>Searches the term from the home and opens the first product found.</summary>
    static void Buscar(Phone phone, string termo)
    {
        phone.Click("infoBusca");
        phone.Type("edtBusca", termo);
        phone.Done("edtBusca");
        // The product opened is whichever one the search's current order puts first.
        phone.Item("listaProdutos", 0);
    }
}
