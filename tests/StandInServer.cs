using Microsoft.AspNetCore.Builder;

namespace Tests;

/// <summary>The calendar stand-in server on a free loopback port, serving the given data.</summary>
internal sealed class StandInServer : IAsyncDisposable
{
    private readonly WebApplication app;

    private StandInServer(WebApplication app, string address)
    {
        this.app = app;
        Address = address;
    }

    public string Address { get; }

    public static async Task<StandInServer> Start(string json)
    {
        var data = Path.Combine(Directory.CreateTempSubdirectory().FullName, "data.json");
        File.WriteAllText(data, json);
        var app = CalendarServer.Build(new[] { "--data", data, "--urls", "http://127.0.0.1:0" });
        await app.StartAsync();
        return new StandInServer(app, app.Urls.First());
    }

    public ValueTask DisposeAsync() => app.DisposeAsync();
}
