// Stands in for MediaInfoDotNet (the MediaInfo wrapper, not served by any registry here):
// only the duration of a voice message is read, through NAudio.Core's WaveFileReader.
using NAudio.Wave;

namespace MediaInfoDotNet
{
    public class MediaFile : Models.GeneralStream
    {
        public MediaFile(string filePath)
        {
            using (WaveFileReader reader = new WaveFileReader(filePath))
            {
                duration = (int)reader.TotalTime.TotalMilliseconds;
            }
        }
    }
}
