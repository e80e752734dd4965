using WebSocketSharp.Server;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    // Called at construction and again by the timer: a server that still listens is left alone.
    private void Start()
    {
        if (_server != null && _server.IsListening)
        {
            return;
        }

        _server = new WebSocketServer(_port);
        _server.AddWebSocketService<DocumentExtension>("/");
        _server.Start();
    }
}
