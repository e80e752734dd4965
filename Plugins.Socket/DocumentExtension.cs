/*
 * Handles each WebSocket message from a browser. The JSON is deserialized into a BrowserMessage
 * and stored in one of DocumentSocketServer's shared static caches, replacing any earlier entry
 * for the same key.
 */
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public class DocumentExtension : WebSocketBehavior
{
    public DocumentExtension()
    {
        // Tells WebSocketSharp to ignore the extensions a client requests in the handshake.
        IgnoreExtensions = true;
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        var data = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);
        // Messages without a process id are keyed by lowercased process name, which matches the
        // lowercasing that DocumentSocketServer.Get applies.
        if (data.ProcessId == null)
        {
            DocumentSocketServer
                .DocumentCacheByProcessName[data.ProcessName.ToLower()] = data;
            return;
        }

        DocumentSocketServer
            .DocumentCacheById[data.ProcessId.Value] = data;
    }

    protected override void OnOpen()
    {
    }

    protected override void OnClose(CloseEventArgs e)
    {
    }

    protected override void OnError(ErrorEventArgs e)
    {
    }
}
