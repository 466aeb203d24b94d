using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ModernHttpClient;
using Xamarin.Forms;

namespace TrackAndMonitor.Interfaces
{
    /// <summary>
    /// Contract for raw HTTP calls; callers receive the HttpResponseMessage and must check the
    /// status themselves.
    /// </summary>
    public interface IBaseRestService
    {

        /// <summary>
        /// Gets from uri string with default headers
        /// </summary>
        /// <returns>The get.</returns>
        /// <param name="uriString">URI string.</param>
        /// <param name="nvc">Nvc.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="timeoutSeconds">Timeout seconds.</param>
        /// <param name="headerParams">Header parameters.</param>
        Task<HttpResponseMessage> Get(string uriString, Dictionary<string, string> nvc, CancellationToken cancellationToken = default(CancellationToken), int timeoutSeconds = 60, Dictionary<string, string> headerParams = null);

        /// <summary>
        /// Serialize itemToPost to Json and posts that string to requestUri with default headers.
        /// </summary>
        /// <returns>HttpResponseMessage wrapped in Task</returns>
        /// <param name="uri">Request URI</param>
        /// <param name="itemToPost">Item to convert to json string and put in the body of the request</param>
        /// <param name="cancellationToken">Token that can be used by other objects or threads to receive notice of cancellation</param>
        Task<HttpResponseMessage> Post(string uri, object itemToPost, CancellationToken cancellationToken = default(CancellationToken), int timeoutSeconds = 60);

    }
}
