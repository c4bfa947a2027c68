// Stand-in for the BestHTTP namespaces that the project imports without using a type from them
// (BestHTTP.SocketIO, BestHTTP.WebSocket.Extensions): each needs a type to exist.
namespace BestHTTP.SocketIO
{
    internal static class NamespaceMarker
    {
    }
}

namespace BestHTTP.WebSocket.Extensions
{
    internal static class NamespaceMarker
    {
    }
}
