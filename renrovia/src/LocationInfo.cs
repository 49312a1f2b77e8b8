/*
 * A province or city entry with its identifier and display name.
 */
namespace renrovia
{
    /// <summary>
    /// 省份或城市信息
    /// </summary>
    public class LocationInfo
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
