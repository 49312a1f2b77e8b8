/*
 * Fills Global's address and business-direction lists from two JSON files under Resource beside
 * the executable. Each file is read only when it exists and its guard list is still empty, so
 * calling Load again adds nothing while those lists hold data. A null section in the JSON becomes
 * an empty list. One try block covers both files, so an exception while reading addresses is
 * logged and also skips the direction file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using renrovia.BaseClass;

namespace renrovia.Direction
{
    /// <summary>
    /// 工作地点和业务方向：程序目录下 Resource\address.json（LocaddressInfo）和 Resource\profession.json
    /// （Profession）读入 Global 的地址、方向列表；随程序发布
    /// </summary>
    public static class DirectionData
    {
        public static void Load()
        {
            try
            {
                string address = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource", "address.json");
                // The address block is guarded by countrylist alone; the other three lists are not
                // checked.
                if (File.Exists(address) && Global.countrylist.Count == 0)
                {
                    LocaddressInfo info = JsonHelp.ParseJson<LocaddressInfo>(File.ReadAllText(address));
                    Global.countrylist.AddRange(info.Country ?? new List<Locaddress>());
                    Global.provincelist.AddRange(info.Province ?? new List<Locaddress>());
                    Global.citylist.AddRange(info.City ?? new List<Locaddress>());
                    Global.arealist.AddRange(info.Area ?? new List<Locaddress>());
                    // The group-creation window lists provinces and, keyed by province code, their cities.
                    foreach (Locaddress province in Global.provincelist)
                    {
                        Global.provinceList.Add(new LocationInfo { ID = province.Areacode, Name = province.Name_zh_cn });
                        // Assigning through the indexer lets a repeated province code replace the
                        // earlier city list instead of throwing. Each list holds the cities whose
                        // Parent_code equals the province's Areacode; a province with no matching
                        // city gets an empty list.
                        Global.cityList[province.Areacode] = Global.citylist.Where(city => city.Parent_code == province.Areacode)
                            .Select(city => new LocationInfo { ID = city.Areacode, Name = city.Name_zh_cn }).ToList();
                    }
                }

                string profession = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource", "profession.json");
                if (File.Exists(profession) && Global.parendDic.Count == 0)
                {
                    Profession info = JsonHelp.ParseJson<Profession>(File.ReadAllText(profession));
                    // parendDic and childDic are filled in the same order, so the i-th direction
                    // matches the i-th list of sub-options.
                    foreach (Majorss majors in info.MajorInfo ?? new List<Majorss>())
                    {
                        // A repeated direction Id keeps the last name.
                        Global.parendDic[majors.Id] = majors.Name;
                        // ToDictionary throws on a repeated sub-option Id; the catch then logs it,
                        // leaving the directions read so far in place.
                        Global.childDic[majors.Id] = (majors.Majors ?? new List<Major>()).ToDictionary(major => major.Id, major => major.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("load address and direction lists failed,the reason is:" + ex.Message);
            }
        }
    }
}
