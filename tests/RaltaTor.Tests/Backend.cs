using Microsoft.AspNetCore.Builder;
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

    public void Dispose() => server.StopAsync().GetAwaiter().GetResult();
}

/// <summary>The tests share one backend and one phone at a time, so they run one after another.</summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<Backend> { }
