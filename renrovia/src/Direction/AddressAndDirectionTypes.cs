using System.Collections.Generic;
using System;
namespace renrovia.Direction
{
    /// <summary>
    /// The level runs 0 for country, 1 for province or municipality, 2 for city and 3 for district
    /// or county. Parent_code points to the record one level up.
    /// </summary>
    [Serializable]
    public class Locaddress
    {
        /// <summary>
        /// 国家
        /// </summary>
        public String Name_zh_cn { get; set; }
        /// <summary>
        /// 国家的英文名
        /// </summary>
        public String Name_en { get; set; }
        /// <summary>
        /// 国家编码
        /// </summary>
        public String Areacode { get; set; }
        /// <summary>
        /// 国家的级别（0-国家，1-省份或直辖市，2-城市、3-区、县）,
        /// </summary>
        public int Level { get; set; }
        /// <summary>
        /// 国家的父级编码
        /// </summary>
        public String Parent_code { get; set; }
        /// <summary>
        /// 国家的邮政编码
        /// </summary>
        public String Zipcode { get; set; }
    }
    /// <summary>
    /// The four lists hold the records of each level. They are null until they are assigned.
    /// </summary>
    public class LocaddressInfo
    {
        /// <summary>
        /// 国家列表
        /// </summary>
        public List<Locaddress> Country { get; set; }
        /// <summary>
        /// 省份列表
        /// </summary>
        public List<Locaddress> Province { get; set; }
        /// <summary>
        /// 城市列表
        /// </summary>
        public List<Locaddress> City { get; set; }
        /// <summary>
        /// 区县信息
        /// </summary>
        public List<Locaddress> Area { get; set; }
    }
    [Serializable]
    public class Major
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// This is one profession category, with its id and name, holding the Major entries under it.
    /// </summary>
    [Serializable]
    public class Majorss
    {
        /// <summary>
        /// 职业行业
        /// </summary>
        public List<Major> Majors { get; set; }
        /// <summary>
        /// 职业行业类别ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 职业行业类别
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// This is the root of the profession data, as a list of categories.
    /// </summary>
    [Serializable]
    public class Profession
    {
        public List<Majorss> MajorInfo { get; set; }
    }
}
