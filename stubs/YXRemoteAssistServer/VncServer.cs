// Stands in for YXRemoteAssistServer's VncServer, which shares this desktop through a VNC relay.
// Letting another machine control this one is not rebuilt: the server keeps its settings and shares nothing.
namespace YXRemoteAssistServer
{
    public delegate void VncServerDeviceEventHandler(string type);

    public class VncServer
    {
        public event VncServerDeviceEventHandler VncServerDevice;

        public VncServer(string host, int port, string password)
        {
        }

        public void Start(string sender, string recipient)
        {
        }

        public void Close()
        {
        }
    }
}
