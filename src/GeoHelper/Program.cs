/*
 * Reads the device's location once and reports it as a single JSON event over a WebSocket to a
 * local server on port 9330. Position updates arrive through the watcher's event handler, which
 * sends the coordinates, while Main polls the shared positionReported flag until a send succeeds
 * or 30 seconds pass. If starting fails or permission is denied, an error event goes out through
 * the same send path.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Net.WebSockets;
using System.Threading.Tasks;


namespace Geo
{
    class Program
    {
        static bool positionReported = false;
        static int MAX_WAIT_TIME_MS = 30000;
        static int ITERATION_WAIT_TIME_MS = 100;

        static void Main(string[] args)
        {
            var watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
            // Units are metres, so after the first fix a new event fires only after moving at
            // least 1 km.
            watcher.MovementThreshold = 1000;
            watcher.PositionChanged += Watcher_PositionChanged;  

            // Passing false allows the permission prompt; TryStart can block for up to 30 seconds
            // before the polling loop starts its own 30 seconds.
            bool started = watcher.TryStart(false, TimeSpan.FromMilliseconds(MAX_WAIT_TIME_MS));
            if (!started || watcher.Permission == GeoPositionPermission.Denied)
            {
                sendDenied();
            }



            int total_ms = 0;

            // we can finish up if either we get a position or we timeout - either way, sleep and then move on
            while (!positionReported && total_ms < MAX_WAIT_TIME_MS)
            {
                // At most 30000 / 100 = 300 iterations of 100 ms each.
                total_ms += ITERATION_WAIT_TIME_MS;
                Thread.Sleep(ITERATION_WAIT_TIME_MS);
            }
       
        }

        static private async Task sendDenied()
        {
            await sendString("[\"set_platform_location\", { \"location\": {\"error\":\"Permission Denied\"}}]");
        }

        static private async Task sendResult(GeoCoordinate coord)
        {
            // InvariantCulture below keeps the decimal point, so a latitude such as 51.5 is never
            // written as "51,5".
            if(positionReported)
                return;

            // the required format for an event to set the platform location looks like:
            // ["set_platform_location", { "location": {"latitude":51.0,"longitude":-5.0}}]
            await sendString("[\"set_platform_location\", { \"location\": {\"latitude\":" + coord.Latitude.ToString(CultureInfo.InvariantCulture) + ",\"longitude\":" + coord.Longitude.ToString(CultureInfo.InvariantCulture) + "}}]");
        }

        static private async Task sendString(string json_msg)
        {
            try
            {
                ClientWebSocket ws = new ClientWebSocket();
                Uri uri = new Uri("ws://localhost:9330");
                ws.Options.AddSubProtocol("event-protocol");
                
                await ws.ConnectAsync(uri, CancellationToken.None);
                byte[] outputBuffer = Encoding.UTF8.GetBytes(json_msg);
                ArraySegment<byte> seg = new ArraySegment<byte>(outputBuffer, 0, outputBuffer.Length);
                Console.WriteLine(json_msg);
                await ws.SendAsync(seg, WebSocketMessageType.Text, true, CancellationToken.None);
                Console.WriteLine("send finished");
                // Holds the thread for 5 seconds, and the flag stays false meanwhile.
                Thread.Sleep(5000);
                await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Done", CancellationToken.None);
                    
                // Set only after a full send, so a failed attempt leaves later position events
                // free to retry.
                positionReported = true;
                   
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private static void Watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            GeoCoordinate coord = e.Position.Location;
            if (!coord.IsUnknown)
            {
                // Blocks the event handler until the send and its 5-second pause finish.
                Task.WaitAll(sendResult(coord));
            }
        }
    }
}
