// Stand-in for the outside services the program calls (YouTube, Sketchfab, the IoT sensor
// service and the error-report mail), served beside the Valvovex backend.
using System.Net;

namespace Valvovex.Server
{
    public partial class BackendServer
    {
        public int SmtpPort;

        public void StartSmtp(int port)
        {
            SmtpPort = port;
        }

        private void StopServices()
        {
        }

        private bool ServeOutside(HttpListenerContext context, string path)
        {
            return false;
        }
    }
}
