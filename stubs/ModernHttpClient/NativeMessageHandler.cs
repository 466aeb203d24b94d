// Stand-in for ModernHttpClient's NativeMessageHandler: the platform's own HttpClientHandler.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
