/*
 * Checks the first launch: the phone opens on city selection, and choosing a city leads to the
 * home screen with the Início tab selected and the store sections listed.
 */
namespace RaltaTor.Tests;

[Collection("app")]
public class StartTests
{
    [Fact]
    public void FirstStartChoosesTheCityAndOpensTheHomeWithTheStoresSections()
    {
        var phone = Backend.Phone();

        phone.Start();
        Assert.StartsWith("== SelecionarCidadeActivity", phone.Screen());

        phone.Click("myButton1");
        string home = phone.Screen();
        Assert.StartsWith("== MainActivity", home);
        Assert.Contains("BottomBarTab tab_inicio \"Início\" (selected)", home);
        foreach (string secao in new[] { "Hortifrúti", "Açougue", "Mercearia", "Higiene e Perfumaria" })
            Assert.Contains("TextView product \"" + secao + "\"", home);
        // Any app error line on the home screen fails the test.
        Assert.DoesNotContain("app error", home);
    }
}
