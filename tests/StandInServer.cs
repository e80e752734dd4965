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

    /// <summary>With a certificate file, the server makes its certificate and writes it there.</summary>
    public static async Task<StandInServer> Start(string json, string url = "http://127.0.0.1:0", string certificateFile = null)
    {
        var data = Path.Combine(Directory.CreateTempSubdirectory().FullName, "data.json");
        File.WriteAllText(data, json);
        var args = new[] { "--data", data, "--urls", url };
        var app = CalendarServer.Build(certificateFile == null ? args : args.Concat(new[] { "--cert", certificateFile }).ToArray());
        await app.StartAsync();
        return new StandInServer(app, app.Urls.First());
    }

    public ValueTask DisposeAsync() => app.DisposeAsync();
}
