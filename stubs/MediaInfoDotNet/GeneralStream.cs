// Stands in for MediaInfoDotNet's general stream model: the length of the file in milliseconds.
namespace MediaInfoDotNet.Models
{
    public class GeneralStream
    {
        public int duration { get; protected set; }
    }
}
