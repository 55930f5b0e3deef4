// Stand-in for BestHTTP (Best HTTP/2 Pro): HTTPManager. HTTPRequest needs no set-up here; its
// callbacks reach the engine loop through UnityEngine.EngineLoop.Post.
namespace BestHTTP
{
    public static class HTTPManager
    {
        public static void Setup()
        {
        }
    }
}
