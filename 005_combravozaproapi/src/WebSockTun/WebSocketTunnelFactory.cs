/*
 * Creates tunnels as new WebSocketTunnel instances behind IWebSocketTunnel.
 */
namespace com.bravoza.pro.api.WebSockTun
{
    class WebSocketTunnelFactory
    {
        public static IWebSocketTunnel createWebSocketTunnel() 
	    { 
		    return new WebSocketTunnel(); 
	    }
    }
}
