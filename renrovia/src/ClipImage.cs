/*
 * A plain holder pairing a WPF DataObject with small and big image file paths and URLs.
 */
using System.Windows;

namespace renrovia
{
    public class ClipImage
    {
        public DataObject ImageObject;
        public string SmallImagePath;
        public string BigImagePath;
        public string SmallImageUrl;
        public string BigImageUrl;
    }
}
