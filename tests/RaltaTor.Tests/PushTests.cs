/*
 * Drives an emulated phone through push notification flows and checks three places: its rendered
 * screen text, its default shared preferences, and the backend's seeded order data. The endpoint
 * ARN saved under push_notification_token is the value both the registration test and the order
 * test compare.
 */
using Android.Preferences;
using AndroidHost;
using RaltaTor.Helpers;

namespace RaltaTor.Tests;

[Collection("app")]
public class PushTests(Backend backend)
{
    /// <summary>
    /// Each call makes a new temporary directory, so every test starts from its own empty phone
    /// state.
    /// </summary>
    static Phone NewPhone() => new Phone(typeof(Resource).Assembly, Directory.CreateTempSubdirectory("raltator-push").FullName);

    [Fact]
    public void StartingPushRegistersTheDeviceTokenWithSnsAndKeepsTheEndpointArn()
    {
        var phone = NewPhone();

        // MainActivity starts push at its start: Firebase hands MyFirebaseMessagingService a token (OnNewToken).
        phone.Start();
        phone.Click("myButton1");

        string arn = PreferenceManager.GetDefaultSharedPreferences(phone.Application).GetString("push_notification_token", null);
        // The ARN must end in 36 characters of hex digits and hyphens, the length of a hyphenated
        // GUID.
        Assert.Matches("^arn:aws:sns:sa-east-1:000000000000:endpoint/GCM/RaltaTor/[0-9a-f-]{36}$", arn);
    }

    [Fact]
    public void PushMessageShowsANotificationWithTheTextOfMessageThenDefaultThenBody()
    {
        var phone = NewPhone();

        // The pushes are sent in this order, so they should show as notifications 0 to 3.
        phone.Push(new Dictionary<string, string> { ["body"] = "c", ["default"] = "b", ["message"] = "a" });
        phone.Push(new Dictionary<string, string> { ["body"] = "c", ["default"] = "b" });
        phone.Push(new Dictionary<string, string> { ["body"] = "c", ["title"] = "x" });
        phone.Push(new Dictionary<string, string> { ["title"] = "x" });

        // Only notification lines are kept, in the order the screen lists them.
        var lines = phone.Screen().Split('\n').Where(l => l.StartsWith("notification ")).ToList();
        // The shown text falls back from message to default to body. The second push has no
        // message, so it shows b. The last push has only a title, so just the app name appears,
        // with no dash.
        Assert.Equal(new[] { "notification 0: RaltaTor — a", "notification 1: RaltaTor — b", "notification 2: RaltaTor — c", "notification 3: RaltaTor" }, lines);
    }

    [Fact]
    public void TheNextOrderCarriesTheEndpointArn()
    {
        var phone = ListsContactTests.ListaDoPedido("Para o pedido");
        phone.Click("btnAdicionarCarrinho");
        phone.Click("finalizar_pedido_btn");
        phone.Item("listaHorarios", 0);
        phone.Click("btnFinalizarPedido");
        phone.Click("sim");
        phone.Click("somente");
        phone.Click("btnFinalizarPedido");
        phone.Item("listaTiposPagto", 0);
        phone.Click("btnNaoPrecisoTroco");
        phone.Click("btnContinuar");
        phone.Click("btnFinalizarPedido");
        Assert.Contains("realizado com sucesso!", phone.Screen());

        string arn = PreferenceManager.GetDefaultSharedPreferences(phone.Application).GetString("push_notification_token", null);
        Assert.StartsWith("arn:aws:sns:", arn);
        // The last seeded order for id_usuario 12 must hold the same ARN the phone stored.
        Assert.Equal(arn, (string)backend.Data.Seed["pedidos"].Last(p => (int)p["id_usuario"] == 12)["push_notification_token"]);
    }

    [Fact]
    public void TappingTheNotificationOpensTheAppOrBringsItBackAsItWasLeft()
    {
        var phone = NewPhone();
        var mensagem = new Dictionary<string, string> { ["message"] = "Seu pedido saiu para entrega" };
        phone.Push(mensagem);
        phone.Notification(0);
        Assert.StartsWith("== SelecionarCidadeActivity", phone.Screen());
        // Tapping a notification also removes it from the screen.
        Assert.DoesNotContain("notification 0", phone.Screen());

        phone.Click("myButton1");
        phone.Tab(3);
        // Back leaves the app with the Contato tab chosen. The second tap must bring that state
        // back, not restart at city selection.
        phone.Back();
        phone.Push(mensagem);
        phone.Notification(0);
        Assert.Contains("tab_carrinho \"Contato\" (selected)", phone.Screen());
    }
}
