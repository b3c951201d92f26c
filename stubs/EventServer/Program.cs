// Stand-in for the application on ws://localhost:9330: it accepts GeoHelper's WebSockets
// (subprotocol event-protocol) and prints each text message that it receives.
using System;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;

namespace EventServer
{
    class Program
    {
        static async Task Main()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:9330/");
            listener.Start();
            Console.WriteLine("listening");
            while (true)
            {
                var context = await listener.GetContextAsync();
                try
                {
                    WebSocket ws = (await context.AcceptWebSocketAsync("event-protocol")).WebSocket;
                    byte[] buffer = new byte[4096];
                    WebSocketReceiveResult result;
                    while ((result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), default)).MessageType != WebSocketMessageType.Close)
                    {
                        Console.WriteLine(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    }
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", default);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }
    }
}
