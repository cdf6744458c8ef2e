/*
 * Hands out an HttpClient through GetClient to callers that need one.
 */
using System.Net.Http;

namespace AppMobile
{
    public interface IClient
    {
        HttpClient GetClient();
    }
}
