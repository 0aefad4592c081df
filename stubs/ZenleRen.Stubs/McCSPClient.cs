// Stand-in for the client of another product's CSP service, which is not on this machine: it
// holds no application info, so every request answers empty.
namespace ZenleRen.MCSP
{
    public interface IMcCSPClient
    {
        string GetAppInfo(string request);
    }

    public class McCSPClient : IMcCSPClient
    {
        public string GetAppInfo(string request)
        {
            return string.Empty;
        }
    }
}
