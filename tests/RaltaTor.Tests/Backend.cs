using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using RaltaTor.Helpers;

namespace RaltaTor.Tests;

/// <summary>stubs/Server started in this process on a free loopback port; the app's setting points at it.</summary>
public sealed class Backend : IDisposable
{
    readonly WebApplication server;

    public Backend()
    {
        server = Server.ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
        server.StartAsync().GetAwaiter().GetResult();
        Url = server.Urls.First();
        ApiHelper.apiHost = Url;
        ApiHelper.cardGateway = Url;
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SNS", Url + "/sns");
    }

    public string Url { get; }

    /// <summary>The server's data (users, tokens ...), for a test to change.</summary>
    public Server.Data Data => server.Services.GetRequiredService<Server.Data>();

    /// <summary>A phone with the app on it and an empty data folder.</summary>
    public static AndroidHost.Phone Phone() =>
        new AndroidHost.Phone(typeof(Resource).Assembly, Path.Combine(Path.GetTempPath(), "raltator-tests", Guid.NewGuid().ToString("N")));

    /// <summary>A fresh phone where the user started the app and chose Barra do Piraí/RJ: the home is showing.</summary>
    public static AndroidHost.Phone Home()
    {
        var phone = Phone();
        phone.Start();
        phone.Click("myButton1");
        return phone;
    }

    /// <summary>A fresh phone at the home, logged in by email from the Conta tab (the seeded users' password is senha123).</summary>
    public static AndroidHost.Phone LoggedIn(string email = "maria@exemplo.com.br") => LogIn(Home(), email);

    /// <summary>Logs in by email from the Conta tab of the home showing.</summary>
    public static AndroidHost.Phone LogIn(AndroidHost.Phone phone, string email)
    {
        phone.Tab(4);
        phone.Item("listaMenu", 0);
        phone.Click("btnEntrarEmail");
        phone.Type("edtEmail", email);
        phone.Type("edtSenha", "senha123");
        phone.Click("btnLogin");
        return phone;
    }

    /// <summary>Runs the step with the app's calls going to a port where nothing answers, as without a connection.</summary>
    public void Offline(Action step)
    {
        var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        port.Start();
        ApiHelper.apiHost = "http://" + port.LocalEndpoint;
        port.Stop();
        try { step(); }
        finally { ApiHelper.apiHost = Url; }
    }

    public void Dispose() => server.StopAsync().GetAwaiter().GetResult();
}

/// <summary>The tests share one backend and one phone at a time, so they run one after another.</summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<Backend> { }
