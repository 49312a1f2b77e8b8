// Stands in for the CoreAudioApi library (Windows Core Audio wrapper): the default output device and
// its mute switch, handed on to NAudio.Wasapi's MMDeviceEnumerator.
using NAudio.CoreAudioApi;

namespace CoreAudioApi
{
    public enum EDataFlow
    {
        eRender,
        eCapture,
        eAll
    }

    public enum ERole
    {
        eConsole,
        eMultimedia,
        eCommunications
    }

    public class MMDeviceEnumerator
    {
        private readonly NAudio.CoreAudioApi.MMDeviceEnumerator enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();

        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            return new MMDevice(enumerator.GetDefaultAudioEndpoint((DataFlow)dataFlow, (Role)role));
        }
    }

    public class MMDevice
    {
        private readonly NAudio.CoreAudioApi.MMDevice device;

        internal MMDevice(NAudio.CoreAudioApi.MMDevice device)
        {
            this.device = device;
        }

        public AudioEndpointVolume AudioEndpointVolume
        {
            get { return new AudioEndpointVolume(device.AudioEndpointVolume); }
        }
    }

    public class AudioEndpointVolume
    {
        private readonly NAudio.CoreAudioApi.AudioEndpointVolume volume;

        internal AudioEndpointVolume(NAudio.CoreAudioApi.AudioEndpointVolume volume)
        {
            this.volume = volume;
        }

        public bool Mute
        {
            get { return volume.Mute; }
            set { volume.Mute = value; }
        }
    }
}
