// Stand-in for ModernHttpClient (the platform's native HTTP stack): hands on to .NET's HttpClientHandler and
// counts the requests in flight, so that the host knows when the app is quiet.
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;

namespace ModernHttpClient
{
    public class NativeCookieHandler { }

    public class NativeMessageHandler : HttpClientHandler
    {
        public NativeMessageHandler() { }

        public NativeMessageHandler(bool throwOnCaptiveNetwork, bool customSSLVerification, NativeCookieHandler cookieHandler = null) { }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            UiThread.RequestStarted();
            try
            {
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                // The body is read here, so a request counts until its answer is complete.
                await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
                return response;
            }
            finally
            {
                UiThread.RequestEnded();
            }
        }
    }
}
