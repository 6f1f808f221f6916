/*
 * Declares a tunnel whose start returns an endpoint string, plus stop.
 */
namespace com.bravoza.pro.api.WebSockTun
{
    public interface IWebSocketTunnel
    {
        string start(string webSocketUri);
        void stop();
    }
}
