/*
 * Talks to Exchange Web Services with hand-built SOAP XML over one HttpClient that uses Basic
 * authentication. InitMailBox must run first: it stores the URL, sender address and trace flag,
 * builds the client and tests the credentials with a GetFolder call. SendDictation refuses to run
 * until that has happened. Both go through CallAsync, which wraps the operation in an envelope and
 * throws on a non-200 status or an Error response. DeInitMailBox drops the client, so the mailbox
 * counts as closed again.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;

namespace AlreBex.Services.Exchange;

/// <summary>
/// Sends dictations through MS Exchange Web Services (SOAP over HTTP): the mailbox is checked with
/// GetFolder, and a dictation goes out with CreateItem (SendOnly) carrying its zip as attachment.
/// </summary>
public class ExchangeSOAPService
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

    /// <summary>
    /// Null whenever the mailbox is not open. InitMailBox sets it, and DeInitMailBox or a failed
    /// open clears it.
    /// </summary>
    private HttpClient? client;
    private string url = string.Empty;
    private string email = string.Empty;
    private bool trace;

    /// <summary>
    /// Opens the mailbox with the site's credentials; false when the server cannot be reached or
    /// refuses them.
    /// </summary>
    public async Task<bool> InitMailBox(string url, string domain, string email, string login, string password, bool trace)
    {
        // Disposes any earlier client first, so calling InitMailBox again replaces the connection
        // instead of leaving the old one open.
        DeInitMailBox();
        this.url = url;
        this.email = email;
        this.trace = trace;

        var userName = string.IsNullOrEmpty(domain) || login.Contains('\\') || login.Contains('@') ? login : $"{domain}\\{login}";
        client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        // Basic credentials are user:password encoded as UTF-8 and then Base64, and they are sent
        // with every request from this client.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userName}:{password}")));

        try
        {
            // Asks only for the outbox folder id. A successful answer is enough to show that the
            // URL and credentials work.
            var request = new XElement(Messages + "GetFolder",
                new XElement(Messages + "FolderShape", new XElement(Types + "BaseShape", "IdOnly")),
                new XElement(Messages + "FolderIds", new XElement(Types + "DistinguishedFolderId", new XAttribute("Id", "outbox"))));
            await CallAsync(request);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("EXC InitMailBox : " + ex.Message);
            // A failed test also closes the mailbox, so a later SendDictation throws instead of
            // using credentials that did not work.
            DeInitMailBox();
            return false;
        }
    }

    /// <summary>
    /// Sends a message to the voice server's mailbox: the body is the dictation's XML, the
    /// attachment its zip.
    /// </summary>
    public async Task SendDictation(string xmlContent, string zipPath, string vsLogin)
    {
        if (client == null)
        {
            throw new InvalidOperationException("La boîte aux lettres n'est pas ouverte");
        }

        // The subject is the zip name without its extension and the body is the XML as plain text.
        // The whole zip is read into memory and embedded as Base64. SendOnly sends the message
        // without saving a copy.
        var request = new XElement(Messages + "CreateItem",
            new XAttribute("MessageDisposition", "SendOnly"),
            new XElement(Messages + "Items",
                new XElement(Types + "Message",
                    new XElement(Types + "Subject", Path.GetFileNameWithoutExtension(zipPath)),
                    new XElement(Types + "Body", new XAttribute("BodyType", "Text"), xmlContent),
                    new XElement(Types + "Attachments",
                        new XElement(Types + "FileAttachment",
                            new XElement(Types + "Name", Path.GetFileName(zipPath)),
                            new XElement(Types + "Content", Convert.ToBase64String(await File.ReadAllBytesAsync(zipPath))))),
                    new XElement(Types + "ToRecipients",
                        new XElement(Types + "Mailbox", new XElement(Types + "EmailAddress", vsLogin))),
                    new XElement(Types + "From",
                        new XElement(Types + "Mailbox", new XElement(Types + "EmailAddress", email))))));
        await CallAsync(request);
    }

    public void DeInitMailBox()
    {
        client?.Dispose();
        client = null;
    }

    /// <summary>
    /// Posts the operation in a SOAP envelope; an HTTP error or an Error response class throws.
    /// </summary>
    private async Task<XDocument> CallAsync(XElement operation)
    {
        // Declares the soap, t and m prefixes on the envelope and asks the server to answer as
        // Exchange2013.
        var envelope = new XDocument(new XElement(Soap + "Envelope",
            new XAttribute(XNamespace.Xmlns + "soap", Soap), new XAttribute(XNamespace.Xmlns + "t", Types), new XAttribute(XNamespace.Xmlns + "m", Messages),
            new XElement(Soap + "Header", new XElement(Types + "RequestServerVersion", new XAttribute("Version", "Exchange2013"))),
            new XElement(Soap + "Body", operation)));

        using var content = new StringContent(envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");
        // Both callers set client beforehand: InitMailBox just above this call, and SendDictation
        // after its null check.
        using var response = await client!.PostAsync(url, content);
        var text = await response.Content.ReadAsStringAsync();
        if (trace)
        {
            Console.WriteLine($"EXC {operation.Name.LocalName} : {(int)response.StatusCode}");
        }
        // Only 200 counts as success. Any other status, including other 2xx codes, throws with
        // that status attached.
        if (response.StatusCode != HttpStatusCode.OK)
        {
            throw new HttpRequestException($"Exchange a répondu {(int)response.StatusCode}", null, response.StatusCode);
        }

        var answer = XDocument.Parse(text);
        // Searches every element, so an Error result anywhere in the answer fails the whole call.
        // The exception carries that element's MessageText, or a generic text when it has none.
        var error = answer.Descendants().FirstOrDefault(e => e.Attribute("ResponseClass")?.Value == "Error");
        if (error != null)
        {
            throw new InvalidOperationException(error.Element(Messages + "MessageText")?.Value ?? "Erreur Exchange");
        }
        return answer;
    }
}
