/*
 * Checks address and delivery-fee screens against the backend seed: listing, adding by CEP,
 * editing, marking main and removing the seeded jose account's addresses, plus the hours-and-fees
 * lookups by login and by CEP and the pickup and store screens. Rows splits the screen dump on its
 * row marker so each list entry can be checked alone. Seed fields and ApiHelper.apiHost are
 * changed only around one step and restored in finally, since the backend and host are shared by
 * the whole collection. Failures come from backend.Offline or an unknown path and are answered
 * with the retry dialog.
 */
using AndroidHost;
using Newtonsoft.Json.Linq;
using RaltaTor.Helpers;

namespace RaltaTor.Tests;

[Collection("app")]
public class AddressTests(Backend backend)
{
    // jose@exemplo.com.br (seed) has Centro (the first, so the main one), Oficinas Velhas and Química; addresses added here follow.
    static Phone MeusEnderecos()
    {
        var phone = Backend.LoggedIn("jose@exemplo.com.br");
        phone.Item("listaMenu", 1);
        return phone;
    }

    /// <summary>
    /// The part before the first row marker is the screen header, dropped so index 0 is the first
    /// entry.
    /// </summary>
    static string[] Rows(Phone phone) => phone.Screen().Split("    row ")[1..];

    [Fact]
    public void ANewAddressIsAddedByItsCepAndShowsThisStoresFee()
    {
        // The backend keeps Oficinas Velhas without a CEP: it is listed like the others.
        var oficinas = ((JArray)backend.Data.Seed["enderecos"]).Children<JObject>().Single(e => (int)e["id_endereco"] == 92);
        // The CEP is cleared only while the list loads and restored in finally so other tests see
        // the seed unchanged.
        oficinas["cep"] = null;
        Phone phone;
        try { phone = MeusEnderecos(); }
        finally { oficinas["cep"] = "27125-120"; }
        Assert.Contains("Selecionado", Rows(phone)[0]);
        Assert.Contains("\"R$ 7,90\"", Rows(phone)[1]);

        phone.Click("btnNovoEndereco");
        // Too short, unknown, and a whole city's CEP each get their own warning before a usable
        // CEP.
        foreach (var (cep, aviso) in new[] { ("2712", "Informe um CEP válido."), ("27999999", "CEP não encontrado."), ("27100000", "Este é um CEP geral da cidade") })
        {
            phone.Type("edtCEP", cep);
            phone.Click("btnContinuar");
            Assert.Contains(aviso, phone.Screen());
            phone.Dialog("OK");
        }
        phone.Type("edtCEP", "27135050");
        phone.Click("btnContinuar");
        Assert.Contains("\"Boca do Mato - Barra do Piraí/RJ - CEP 27135-050\"", phone.Screen());
        phone.Type("edtNumero", "45");
        phone.Type("edtComplemento", "casa 2");
        phone.Type("edtReferencia", "perto da igreja");
        phone.Click("btnSalvar");

        // The new address is found by its full text, wherever it lands in the list.
        string novo = Rows(phone).Single(r => r.Contains("Estrada Boca do Mato, 45, casa 2, perto da igreja - Boca do Mato - Barra do Piraí/RJ"));
        Assert.Contains("\"R$ 9,90\"", novo);
    }

    [Fact]
    public void TheMainAddressEditedStaysMainUntilAnotherIsMadeMain()
    {
        var phone = MeusEnderecos();
        phone.Item("listaEnderecos", 0);
        phone.Click("btn_editar");
        Assert.Contains("lblTitulo \"Editar endereço\"", phone.Screen());
        phone.Type("edtNumero", "15A");
        phone.Type("edtComplemento", "fundos");
        phone.Click("btnSalvar");

        Assert.Contains("Rua Tiradentes, 15A, fundos - Centro", Rows(phone)[0]);
        Assert.Contains("Selecionado", Rows(phone)[0]);

        // Only that reload preselects it: another made main stays main after a later edit.
        phone.Item("listaEnderecos", 1);
        phone.Click("btn_principal");
        phone.Item("listaEnderecos", 0);
        phone.Click("btn_editar");
        phone.Click("btnSalvar");
        Assert.Contains("Selecionado", Rows(phone)[1]);
        Assert.DoesNotContain("Selecionado", Rows(phone)[0]);
    }

    [Fact]
    public void AnotherAddressMadeMainIsMarkedAndTheCartChargesItsFee()
    {
        var phone = MeusEnderecos();
        phone.Item("listaEnderecos", 1);
        phone.Click("btn_principal");
        Assert.Contains("Selecionado", Rows(phone)[1]);
        Assert.DoesNotContain("Selecionado", Rows(phone)[0]);

        // The cart must use the new main address and its fee.
        phone.Back();
        phone.Tab(0);
        phone.Click("btnCarrinho");
        string carrinho = phone.Screen();
        Assert.Contains("Rua Felício Pereira, 200 - Oficinas Velhas - Barra do Piraí/RJ", carrinho);
        Assert.Contains("vr_frete \"R$ 7,90\"", carrinho);
    }

    [Fact]
    public void TheMainAddressIsNotRemovedAndAFailedRemovalIsTriedAgain()
    {
        var phone = MeusEnderecos();
        // The first row is the main address, which the app refuses to remove.
        phone.Item("listaEnderecos", 0);
        phone.Click("btn_excluir");
        Assert.Contains("Endereço em uso", phone.Screen());
        phone.Dialog("OK");

        phone.Item("listaEnderecos", 2);
        // The removal fails offline; the retry removes Química and leaves the others.
        backend.Offline(() => phone.Click("btn_excluir"));
        Assert.Contains("Falha na Conexão", phone.Screen());
        phone.Dialog("Tentar novamente");

        Assert.Contains("Rua Felício Pereira", phone.Screen());
        Assert.DoesNotContain("Química", phone.Screen());

        // An empty reply (here the server's for a path it does not know) is a failure to try again.
        phone.Back();
        // The host is pointed at an unknown path only for this tap and restored in finally.
        ApiHelper.apiHost = backend.Url + "/vazio";
        try { phone.Item("listaMenu", 1); }
        finally { ApiHelper.apiHost = backend.Url; }
        Assert.Contains("Falha na Conexão", phone.Screen());
        phone.Dialog("Tentar novamente");
        Assert.Contains("Rua Felício Pereira", phone.Screen());
    }

    [Fact]
    public void HoursAndFeesByAddressAskToLogInThenOpenTheSlotsOfAServedAddressOnly()
    {
        var phone = Backend.Home();
        phone.Click("btnHorariosTaxas");
        phone.Click("btnLayoutHorarioEntrega");
        Assert.Contains("Entre para ver as taxas", phone.Screen());
        phone.Click("btnLogin");
        phone.Click("btnEntrarEmail");
        phone.Type("edtEmail", "maria@exemplo.com.br");
        phone.Type("edtSenha", "senha123");
        phone.Click("btnLogin");
        Assert.Contains("lblValor \"R$ 5,90\"", phone.Screen());
        Assert.Contains("lblValor \"Não entregamos\"", phone.Screen());

        // Row 1 is not served, so tapping it stays on the screen without an app error.
        phone.Item("listViewTaxasEntrega", 1);
        Assert.StartsWith("== EVNODORHorariosTaxasActivity", phone.Screen());
        Assert.DoesNotContain("app error", phone.Screen());

        phone.Item("listViewTaxasEntrega", 0);
        string horarios = phone.Screen();
        Assert.Contains("lblTextVrTaxa \"R$ 5,90\"", horarios);
        Assert.Contains("de 18:00 às 19:00", horarios);

        // A login the server no longer knows asks to log in again; given up, the screen offers it once more.
        phone.Back();
        phone.Back();
        // Clearing both token stores makes the saved login unknown to the server.
        backend.Data.AccessTokens.Clear();
        backend.Data.RefreshTokens.Clear();
        phone.Click("btnLayoutHorarioEntrega");
        Assert.StartsWith("== LoginActivity", phone.Screen());
        // Backing out of the login leaves the screen offering the login again.
        phone.Back();
        Assert.Contains("Entre para ver as taxas", phone.Screen());
        phone.Click("btnLogin");
        Assert.StartsWith("== LoginActivity", phone.Screen());
    }

    static Phone ConsultaCep()
    {
        var phone = Backend.Home();
        phone.Click("btnHorariosTaxas");
        phone.Click("btnLayoutHorarioEntrega");
        phone.Click("divEnderecoEntrega");
        return phone;
    }

    static string Buscar(Phone phone, string cep)
    {
        phone.Type("edtPesquisa", cep);
        phone.Done("edtPesquisa");
        return phone.Screen();
    }

    [Fact]
    public void HoursAndFeesByCepShowTheBairrosFeeAndSlots()
    {
        var phone = ConsultaCep();
        Assert.Contains("Informe um CEP válido.", Buscar(phone, "2712"));
        phone.Dialog("OK");

        string tela = Buscar(phone, "27130-200");
        Assert.Contains("lblBairro \"Química\"", tela);
        Assert.Contains("lblVrTaxa \"R$ 8,90\"", tela);
        Assert.Contains("de 14:00 às 18:00", tela);
    }

    [Fact]
    public void ACepUnknownOfAWholeCityOrOfABairroNotServedShowsNoFeeNorSlots()
    {
        var phone = ConsultaCep();
        Assert.Contains("CEP não encontrado.", Buscar(phone, "27999999"));
        phone.Dialog("OK");

        // No bairro: the city's bairros are looked up by its IBGE code, and the city is shown.
        string cidade = Buscar(phone, "27100000");
        Assert.Contains("lblCidade \"Barra do Piraí\"", cidade);
        Assert.Contains("lblVrTaxa \"Não entregamos\"", cidade);
        Assert.DoesNotContain("Horários de entrega", cidade);

        // Ipiabas is found but not served, so it too shows no fee and no slots.
        string ipiabas = Buscar(phone, "27140300");
        Assert.Contains("lblBairro \"Ipiabas\"", ipiabas);
        Assert.Contains("lblVrTaxa \"Não entregamos\"", ipiabas);
        Assert.DoesNotContain("Horários de entrega", ipiabas);
    }

    [Fact]
    public void PickupHoursListTheStoresSlots()
    {
        var phone = Backend.Home();
        phone.Click("btnHorariosTaxas");
        phone.Click("btnLayoutConsultaRetirada");

        string tela = phone.Screen();
        // The first row must show a weekday, a dd/mm/yyyy date and one of the two slot ranges.
        Assert.Matches(@"row 0: TextView textViewItem1 ""\S+ \(\d\d/\d\d/\d{4}\), de (10:00 às 20:00|09:00 às 12:00)""", tela);
        Assert.Contains("de 10:00 às 20:00", tela);
        Assert.DoesNotContain("volumes", tela);
    }

    [Fact]
    public void OurStoresShowTheStoresAddressAndOpeningHours()
    {
        var phone = Backend.Home();
        phone.Tab(3);
        phone.Click("radioLojas");

        string tela = phone.Screen();
        Assert.Contains("lblEndereco \"Rua Tiradentes, 120 - Centro, Barra do Piraí/RJ - CEP 27123-000\"", tela);
        Assert.Contains("\"Dom: 08:00 às 13:00\"", tela);
        Assert.Contains("\"Sáb: 07:00 às 21:00\"", tela);
    }
}
