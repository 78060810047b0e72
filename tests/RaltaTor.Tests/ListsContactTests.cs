/*
 * UI tests for the shopping lists and the contact form. Lists are read from and changed on the
 * backend, so each total checked after a change shows what the server kept. Contact messages are
 * checked by reading the entries of the seed's contatos array. ListaDoPedido builds a list from a
 * seeded order the way the order screen does, and Aviso and Mensagem wrap the validation alert and
 * the message dialog.
 */
using System.Text.RegularExpressions;
using AndroidHost;
using Newtonsoft.Json.Linq;

namespace RaltaTor.Tests;

// Seeded for these tests: lucia@ (no lists) and rafael@ (order 901 with an option, one address), password senha123.
[Collection("app")]
public class ListsContactTests(Backend backend)
{
    [Fact]
    public void LoggedOutTheListsAskForLoginThenTheNewUsersListsShowAndOneIsCreated()
    {
        var phone = Backend.Home();
        // Logged out, the lists tab opens the login screen instead.
        phone.Tab(2);
        Assert.StartsWith("== LoginActivity", phone.Screen());

        // Logged in from there, the lists are the new user's: the login screen doesn't come back.
        phone.Click("btnEntrarEmail");
        phone.Type("edtEmail", "lucia@exemplo.com.br");
        phone.Type("edtSenha", "senha123");
        phone.Click("btnLogin");
        // After this login the home shows with its first tab selected, not the login screen again.
        Assert.Contains("tab_inicio \"Início\" (selected)", phone.Screen());
        phone.Tab(2);
        Assert.Contains("Você ainda não tem listas de compras.", phone.Screen());

        phone.Click("btnNovaLista2");
        // The name is trimmed before the 3-character check, so " ab " has only 2.
        phone.Type("edtNomeLista", " ab ");
        phone.Click("btnConfirmar");
        Assert.Contains("toast: Informe pelo menos 3 caracteres.", phone.Screen());
        phone.Type("edtNomeLista", " Feira ");
        // Done on the name field confirms like the button does; the trimmed name is saved and the
        // dialog closes.
        phone.Done("edtNomeLista");
        string screen = phone.Screen();
        Assert.DoesNotContain("== dialog", screen);
        // A new list starts with no products and a total of R$ 0,00.
        Assert.Contains("lblDLista \"Feira\"\n        TextView lblTotalQtde \"R$ 0,00 - 0 produtos\"", screen);

        phone.Item("listaListasCompra", 0);
        phone.Click("btnAdicionarCarrinho");
        // Adding an empty list to the cart only shows the toast.
        Assert.Contains("toast: A lista não tem produtos.", phone.Screen());
    }

    [Fact]
    public void AnOrdersItemsMakeAListWhoseItemsAreChangedRemovedAndAddedFromTheSearch()
    {
        var phone = ListaDoPedido("Do pedido");
        string screen = phone.Screen();
        Assert.Contains("lblTitulo \"Do pedido\"", screen);
        Assert.Contains("lblDProduto \"Pão Francês Kg\"\n      TextView lblDescricao \"Bem assado\"", screen);
        Assert.Contains("lblTotal \"2 produtos - R$ 57,25\"", screen);

        // btnMais on row 0 raises that product to 3 units.
        phone.Click("btnMais", 0);
        Assert.Contains("lblQtde \"Qtd: 3\"", phone.Screen());
        phone.Click("btnRemover", 1);
        Assert.Contains("Remover produto?", phone.Screen());
        phone.Dialog("Remover");
        screen = phone.Screen();
        Assert.DoesNotContain("Pão Francês", screen);
        // The row-1 product is removed after the confirm dialog; what remains, 3 units, costs R$
        // 74,70, which is R$ 24,90 each.
        Assert.Contains("lblTotal \"1 produto - R$ 74,70\"", screen);

        phone.Click("btnAdicionarProdutos");
        phone.Type("edtBusca", "abacate");
        phone.Done("edtBusca");
        phone.Item("listaProdutos", 0);
        // Opened from a list, the product screen's button adds to the list at the product's price.
        Assert.Contains("btnAddCarrinho \"Adicionar a lista - R$ 8,90\"", phone.Screen());
        phone.Item("opcoesRadioGroup", 1);
        // A failed add offers a retry, with no progress left under it.
        backend.Offline(() => phone.Click("btnAddCarrinho"));
        Assert.Contains("Falha na conexão", phone.Screen());
        // The progress message must be gone by the time the failure dialog shows.
        Assert.DoesNotContain("Adicionando produto à lista", phone.Screen());
        phone.Dialog("Tentar novamente");
        screen = phone.Screen();
        Assert.StartsWith("== ListasCompraItensActivity", screen);
        Assert.Contains("toast: Produto adicionado à lista.", screen);
        // The chosen option becomes the list item's description.
        Assert.Contains("lblDProduto \"Abacate Kg\"\n      TextView lblDescricao \"Para amadurecer\"", screen);

        // Each change was kept by the server: the lists show the new total.
        phone.Back();
        // 74,70 + 8,90 = R$ 83,60 over 2 products, read back from the server by the lists screen.
        Assert.Contains("lblTotalQtde \"R$ 83,60 - 2 produtos\"", phone.Screen());
        // The order's items, saved, are not offered again.
        phone.Tab(0);
        phone.Tab(2);
        // Going back to the lists tab offers nothing from the order again, so no dialog shows.
        Assert.DoesNotContain("== dialog", phone.Screen());
    }

    [Fact]
    public void ContactLoggedOutChecksEachFieldThenSendsAndTheServerKeepsIt()
    {
        var phone = Backend.Home();
        phone.Tab(3);
        phone.Item("pegsList", 2);
        // Item 2 of the FAQ expands to show its answer.
        Assert.Contains("child 2.0: LinearLayout\n          TextView textViewPerguntasFrequentesResposta \"Sim, nas lojas", phone.Screen());

        // Each click checks the next missing field in turn: subject, then email, then message,
        // then the message's length.
        Aviso(phone, "edit_mensagem", "Por favor, informe um assunto.");
        phone.Item("cmbAssunto", 2);
        Aviso(phone, "enviar_email", "Informe um email válido.");
        phone.Type("edt_email", "joana@exemplo.com.br");
        Aviso(phone, "enviar_email", "Por favor, informe uma mensagem.");
        Mensagem(phone, "Oi");
        Aviso(phone, "enviar_email", "Por favor, informe pelo menos 5 caracteres na sua mensagem.");
        // An emptied message puts the placeholder back, which counts as none.
        Mensagem(phone, "");
        // Empty text restores the placeholder "Mensagem", which the check treats as no message.
        Assert.Contains("lblMsg \"Mensagem\"", phone.Screen());
        Aviso(phone, "enviar_email", "Por favor, informe uma mensagem.");
        Mensagem(phone, "Vocês entregam aos domingos?");

        phone.Click("enviar_email");
        Assert.Contains("Sucesso!", phone.Screen());
        phone.Dialog("OK");
        // After the success dialog the app returns to the home.
        Assert.Contains("tab_inicio \"Início\" (selected)", phone.Screen());
        // The server kept exactly the typed fields: subject index 2 is sent as "Sugestões", along
        // with the store's subdomain.
        Assert.Equal(new JObject { ["email"] = "joana@exemplo.com.br", ["assunto"] = "Sugestões", ["mensagem"] = "Vocês entregam aos domingos?", ["subdominio"] = "evnodor" },
            backend.Data.Seed["contatos"].Last, JToken.EqualityComparer);
    }

    [Fact]
    public void ContactLoggedInAsksNoEmailAndSendsTheUsers()
    {
        var phone = Backend.LoggedIn("lucia@exemplo.com.br");
        phone.Tab(3);
        // Logged in, the form has no email field, and the user's own email is sent.
        Assert.DoesNotContain("edt_email", phone.Screen());
        phone.Item("cmbAssunto", 1);
        Mensagem(phone, "Qual o horário da loja?");
        phone.Click("enviar_email");
        phone.Dialog("OK");

        Assert.Equal("lucia@exemplo.com.br", (string)backend.Data.Seed["contatos"].Last["email"]);
    }

    [Fact]
    public void TheRatingPromptSendsOneSuggestionFromTheUsersEmail()
    {
        var phone = Backend.Phone();
        // The preference file is written before Start, so the app reads avaliarApp as true and
        // shows the rating prompt on the home.
        Directory.CreateDirectory(Path.Combine(Phone.DataFolder, "shared_prefs"));
        File.WriteAllText(Path.Combine(Phone.DataFolder, "shared_prefs", "br.com.raltator_preferences.xml"), "<map><boolean name=\"avaliarApp\" value=\"true\" /></map>");
        phone.Start();
        phone.Click("myButton1");
        Assert.Contains("Avalie nosso aplicativo", phone.Screen());
        // Back dismisses the first prompt.
        phone.Back();
        Backend.LogIn(phone, "lucia@exemplo.com.br");
        // A second home, from the product screen, asks again.
        phone.Tab(0);
        phone.Click("infoBusca");
        phone.Type("edtBusca", "arroz");
        phone.Done("edtBusca");
        phone.Item("listaProdutos", 0);
        // produtoHome brings up a second home, which asks for a rating again.
        phone.Click("produtoHome");
        phone.Dialog("Pode melhorar");
        phone.Dialog("Confirmar");
        // Confirming with no suggestion is refused with a toast.
        Assert.Contains("toast: Por favor, informe uma sugestão", phone.Screen());
        phone.Type("audit_suggestion", "Mais frutas na promoção");
        phone.Dialog("Confirmar");

        // Single requires exactly one stored message with this text, so the prompt sent it once,
        // from the logged-in user's email, as a negative rating.
        var enviada = Assert.Single(backend.Data.Seed["contatos"], c => (string)c["mensagem"] == "Mais frutas na promoção");
        Assert.Equal(("lucia@exemplo.com.br", "Avaliação negativa"), ((string)enviada["email"], (string)enviada["assunto"]));
    }

    /// <summary>Rafael's list made from his order 901 (as on the order's screen), opened.</summary>
    internal static Phone ListaDoPedido(string nome)
    {
        // Logs in, then starts the app with the extras of an order link to open order 901's
        // detail.
        var phone = Backend.LoggedIn("rafael@exemplo.com.br");
        phone.Start(new Dictionary<string, string> { ["detalharPedido"] = "true", ["id_pedido"] = "901", ["subdominio"] = "evnodor" });
        phone.Click("btnReutilizarLista");
        phone.Type("edtNomeLista", nome);
        phone.Click("btnConfirmar");
        // The new list is the last one, so its index is the count of list names minus one.
        phone.Item("listaListasCompra", Regex.Matches(phone.Screen(), "lblDLista ").Count - 1);
        return phone;
    }

    static void Aviso(Phone phone, string id, string aviso)
    {
        phone.Click(id);
        // The alert is a dialog titled Atenção! whose first line is the warning; OK closes it
        // before the next step.
        Assert.Contains("== dialog\n  Atenção!\n  " + aviso, phone.Screen());
        phone.Dialog("OK");
    }

    static void Mensagem(Phone phone, string texto)
    {
        // The message is typed in a dialog opened from edit_mensagem and confirmed there.
        phone.Click("edit_mensagem");
        phone.Type("edtMsg", texto);
        phone.Click("btnConfirmar");
    }
}
