// Stand-in for an MS Exchange server on 127.0.0.1: it checks the account's credentials (HTTP Basic),
// answers GetFolder and CreateItem (Exchange Web Services, SOAP), and stores each message it
// receives (body and attachments) in a folder of its own under the mail folder.
//   AlreBex.ExchangeServer PORT MAIL_FOLDER LOGIN PASSWORD
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace AlreBex.ExchangeServer;

/// <summary>
/// Only GetFolder and CreateItem are answered here. Any other operation, or a body without one,
/// gets a 400, while Exchange Web Services serves many more operations.
/// </summary>
public sealed class ExchangeServer(int port, string mailFolder, string login, string password) : IDisposable
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

    private readonly HttpListener listener = new();
    private int received;

    public string Url => $"http://127.0.0.1:{port}/EWS/Exchange.asmx";

    public static async Task<int> Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.WriteLine("Usage : AlreBex.ExchangeServer PORT DOSSIER_COURRIER IDENTIFIANT MOT_DE_PASSE");
            return 1;
        }
        using var server = new ExchangeServer(int.Parse(args[0]), args[1], args[2], args[3]);
        server.Start();
        Console.WriteLine($"Serveur Exchange : {server.Url} (courrier dans {Path.GetFullPath(args[1])})");
        await Task.Delay(Timeout.Infinite);
        return 0;
    }

    public void Start()
    {
        Directory.CreateDirectory(mailFolder);
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        });
    }

    private void Answer(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            if (!Authorised(context.Request.Headers["Authorization"]))
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"Exchange\"");
                return;
            }

            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            var operation = XDocument.Parse(reader.ReadToEnd()).Root?.Element(Soap + "Body")?.Elements().FirstOrDefault();
            var answer = operation?.Name.LocalName switch
            {
                "GetFolder" => GetFolder(operation),
                "CreateItem" => CreateItem(operation),
                _ => null,
            };
            if (answer == null)
            {
                response.StatusCode = 400;
                return;
            }

            var envelope = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", answer)));
            var bytes = Encoding.UTF8.GetBytes(envelope.ToString());
            response.ContentType = "text/xml; charset=utf-8";
            response.OutputStream.Write(bytes);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Requête refusée : " + ex.Message);
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }

    private bool Authorised(string? header)
    {
        if (header == null || !header.StartsWith("Basic ", StringComparison.Ordinal)) return false;
        var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..])).Split(':', 2);
        var user = credentials[0].Split('\\').Last();
        return credentials.Length == 2 && user == login && credentials[1] == password;
    }

    private static XElement GetFolder(XElement operation)
    {
        // Each requested distinguished folder comes back with its name as both FolderId and
        // DisplayName, where Exchange returns its own opaque folder ids. A missing Id attribute is
        // taken as inbox.
        var folders = operation.Descendants(Types + "DistinguishedFolderId").Select(f => f.Attribute("Id")?.Value ?? "inbox");
        return new XElement(Messages + "GetFolderResponse",
            new XElement(Messages + "ResponseMessages", folders.Select(folder =>
                new XElement(Messages + "GetFolderResponseMessage", new XAttribute("ResponseClass", "Success"),
                    new XElement(Messages + "ResponseCode", "NoError"),
                    new XElement(Messages + "Folders", new XElement(Types + "Folder", new XElement(Types + "FolderId", new XAttribute("Id", folder)), new XElement(Types + "DisplayName", folder)))))));
    }

    /// <summary>
    /// Keeps each message: message.xml (subject, recipients, body) and its attachments as files.
    /// </summary>
    private XElement CreateItem(XElement operation)
    {
        var results = new List<XElement>();
        // Messages are only written to disk and never delivered. MessageDisposition and every
        // recipient after the first ToRecipients address are ignored, unlike Exchange, which sends
        // or saves according to MessageDisposition.
        foreach (var message in operation.Descendants(Types + "Message"))
        {
            var id = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Interlocked.Increment(ref received)}";
            var folder = Directory.CreateDirectory(Path.Combine(mailFolder, id)).FullName;
            new XElement("Message",
                new XElement("Subject", message.Element(Types + "Subject")?.Value),
                new XElement("To", message.Descendants(Types + "ToRecipients").Descendants(Types + "EmailAddress").Select(a => a.Value).FirstOrDefault()),
                new XElement("Body", message.Element(Types + "Body")?.Value)).Save(Path.Combine(folder, "message.xml"));
            File.WriteAllText(Path.Combine(folder, "body.txt"), message.Element(Types + "Body")?.Value ?? string.Empty, new UTF8Encoding(false));
            foreach (var attachment in message.Descendants(Types + "FileAttachment"))
            {
                var name = Path.GetFileName(attachment.Element(Types + "Name")?.Value ?? "piece-jointe");
                File.WriteAllBytes(Path.Combine(folder, name), Convert.FromBase64String(attachment.Element(Types + "Content")?.Value ?? string.Empty));
            }
            Console.WriteLine($"Message reçu : {id}");
            results.Add(new XElement(Messages + "CreateItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                new XElement(Messages + "ResponseCode", "NoError"),
                new XElement(Messages + "Items", new XElement(Types + "Message", new XElement(Types + "ItemId", new XAttribute("Id", id))))));
        }
        return new XElement(Messages + "CreateItemResponse", new XElement(Messages + "ResponseMessages", results));
    }

    public void Dispose() => listener.Close();
}
