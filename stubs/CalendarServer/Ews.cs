// Stand-in for the Exchange web service (EWS): its FindItem operation over HTTPS with Basic
// authentication, answered from the data file's "ews" part as EWS answers it.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

public static partial class CalendarServer
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
    private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";

    /// <summary>
    /// A certificate for this machine's loopback names, made at start; its public part is written to
    /// the file, which a client trusts through SSL_CERT_FILE.
    /// </summary>
    private static X509Certificate2 CreateCertificate(string file)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        File.WriteAllText(file, certificate.ExportCertificatePem());
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    /// <summary>
    /// FindItem on the calendar (data: ews.userName, ews.password, ews.items): the items that
    /// overlap the calendar view's StartDate to EndDate, by start, at most MaxEntriesReturned.
    /// </summary>
    private static void MapEws(WebApplication app, JsonNode ews)
    {
        app.MapPost("/EWS/Exchange.asmx", async (HttpContext context) =>
        {
            var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{ews?["userName"]}:{ews?["password"]}"));
            if (context.Request.Headers.Authorization != expected)
            {
                context.Response.Headers.WWWAuthenticate = "Basic realm=\"EWS\"";
                return Results.Unauthorized();
            }

            var view = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted))
                .Descendants(Messages + "CalendarView").Single();
            var (start, end) = (DateTimeOffset.Parse((string)view.Attribute("StartDate")), DateTimeOffset.Parse((string)view.Attribute("EndDate")));
            var items = (ews?["items"]?.AsArray() ?? new JsonArray())
                .Where(item => DateTimeOffset.Parse((string)item["end"]) > start && DateTimeOffset.Parse((string)item["start"]) < end)
                .OrderBy(item => DateTimeOffset.Parse((string)item["start"]))
                .Take((int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue)
                .ToList();

            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body",
                    new XElement(Messages + "FindItemResponse", new XAttribute(XNamespace.Xmlns + "m", Messages), new XAttribute(XNamespace.Xmlns + "t", Types),
                        new XElement(Messages + "ResponseMessages",
                            new XElement(Messages + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                                new XElement(Messages + "ResponseCode", "NoError"),
                                new XElement(Messages + "RootFolder", new XAttribute("TotalItemsInView", items.Count), new XAttribute("IncludesLastItemInRange", "true"),
                                    new XElement(Types + "Items", items.Select(CalendarItem))))))));
            return Results.Text(envelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        });
    }

    private static XElement CalendarItem(JsonNode item) =>
        new(Types + "CalendarItem",
            new XElement(Types + "ItemId", new XAttribute("Id", (string)item["id"]), new XAttribute("ChangeKey", "1")),
            new XElement(Types + "Subject", (string)item["subject"]),
            new XElement(Types + "Categories", (item["categories"]?.AsArray() ?? new JsonArray()).Select(category => new XElement(Types + "String", (string)category))),
            new XElement(Types + "Start", DateTimeOffset.Parse((string)item["start"]).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")),
            new XElement(Types + "End", DateTimeOffset.Parse((string)item["end"]).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")),
            new XElement(Types + "IsAllDayEvent", ((bool?)item["isAllDay"] ?? false) ? "true" : "false"),
            new XElement(Types + "Location", (string)item["location"] ?? ""));
}
