/*
 * Loads the expression catalogue from exprfile.txt in the application folder into the static
 * ExpressionDic, keyed by each group's selected_image value. It then resolves an expression to a
 * file path: first the local file under Photo\expression\staticimage or gifimage, and if that file
 * is missing, the group's suburl followed by the expression name. Init must run before the
 * lookups. While ExpressionDic is null, the dictionary access inside each lookup throws and is
 * caught, so only local paths are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace renrovia
{
    public class ExpressionManager
    {
        /// <summary>
        /// Stays null until Init finds the file. Each such Init call builds a new dictionary in its
        /// place.
        /// </summary>
        public static Dictionary<string, List<ExpressionInfo>> ExpressionDic = null;

        private static string basedir = AppDomain.CurrentDomain.BaseDirectory;
        private static string exfile = basedir + "exprfile.txt";
        public static void Init()
        {
            try
            {
                // A missing file leaves ExpressionDic as it was, which is null on the first call.
                if (File.Exists(exfile))
                {
                    string json = File.ReadAllText(exfile);

                    ExpressionDic = new Dictionary<string, List<ExpressionInfo>>();

                    JObject jo = JObject.Parse(json);

                    if (jo["response"] != null)
                    {
                        JArray partArray = JArray.FromObject(jo["response"]);

                        foreach (JToken t in partArray)
                        {
                            JObject joPart = (JObject)t;
                            if (joPart["selected_image"] != null)
                            {
                                string imgName = joPart["selected_image"].ToString();

                                // Dictionary.Add throws on a repeated selected_image. The outer
                                // catch logs it, groups read earlier stay loaded, and the rest of
                                // the file is skipped.
                                ExpressionDic.Add(imgName, new List<ExpressionInfo>());

                                // Without a suburl the fallback path is the bare expression name.
                                string subUrl = string.Empty;
                                if (joPart["suburl"] != null)
                                {
                                    subUrl = joPart["suburl"].ToString();
                                }

                                if (joPart["list"] != null)
                                {
                                    JArray exprlist = JArray.FromObject(joPart["list"]);

                                    foreach (JToken s in exprlist)
                                    {
                                        JObject joexpr = (JObject)s;

                                        ExpressionInfo ei = new ExpressionInfo();
                                        // Each list entry must have both name and desc. A missing
                                        // key makes ToString run on null, and loading stops at
                                        // that point through the same logged catch.
                                        ei.Name = joexpr["name"].ToString();
                                        ei.Desc = joexpr["desc"].ToString();
                                        ei.Suburl = subUrl;
                                        ExpressionDic[imgName].Add(ei);
                                    }

                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Load errors are only logged. Callers cannot tell a partial catalogue from a full
                // one.
                Global.log.Error(ex.Message);
            }

        }

        /// <summary>
        /// For SatticImage and the name "x.png" it first tries basedir +
        /// Photo\expression\staticimage\x.png. If that file is missing and the catalogue has x.png
        /// with the suburl "u/", it returns "u/x.png".
        /// </summary>
        public static string GetExpressionPath(string expressiontype, string name)
        {
            string path = string.Empty;
            if (expressiontype == ExpressionType.SatticImage)
            {
                path = string.Format("{0}Photo\\expression\\staticimage\\{1}", basedir, name);
            }
            else if (expressiontype == ExpressionType.GifImage)
            {
                path= string.Format("{0}Photo\\expression\\gifimage\\{1}", basedir, name);
            }
            // An unknown expressiontype leaves path empty, and its dictionary lookup throws and is
            // swallowed, so the result is "". With a known type and no catalogue entry, the
            // missing local path is returned as it is.
            if (!File.Exists(path))
            {
                try
                {
                    ExpressionInfo ei = ExpressionDic[expressiontype].FirstOrDefault(e => e.Name == name);
                    if (ei != null)
                    {
                        path=ei.Suburl + name;
                    }
                }
                catch
                {                    
                }
            }
            return path;
        }

        /// <summary>
        /// Finds the first catalogue entry with this description in the group. If the type is
        /// unknown or nothing matches, the result is an empty string.
        /// </summary>
        public static string GetExpressionPathbyDesc(string expressiontype, string desc)
        {
            string path = string.Empty;
            try
            {
                ExpressionInfo ei = ExpressionDic[expressiontype].FirstOrDefault(e => e.Desc == desc);
                if (ei != null)
                {
                    if (expressiontype == ExpressionType.SatticImage)
                    {
                        path = string.Format("{0}Photo\\expression\\staticimage\\{1}", basedir, ei.Name);
                    }
                    else if (expressiontype == ExpressionType.GifImage)
                    {
                        path = string.Format("{0}Photo\\expression\\gifimage\\{1}", basedir, ei.Name);
                    }
                    // Prefers the local file and falls back to suburl + name only when the file is
                    // absent.
                    if (!File.Exists(path))
                    {
                        path=ei.Suburl+ei.Name;
                    }
                }
            }
            catch 
            {                
            }
            return path;
        }
    }


    /// <summary>
    /// These values are used both to choose the image folder and as ExpressionDic keys, so they
    /// must equal the selected_image values in exprfile.txt. They are plain static fields, not
    /// constants, so they can be reassigned.
    /// </summary>
    public class ExpressionType
    {
        public static string SatticImage = "static_class1_pressed.png";
        public static string GifImage = "gif_class1_pressed.png";
    }

    /// <summary>
    /// One catalogue entry: its file name, its description text, and the suburl of its group, which
    /// is the remote prefix used when no local file exists.
    /// </summary>
    public class ExpressionInfo
    {
        private String desc;

        public String Desc
        {
            get { return desc; }
            set { desc = value; }
        }

        private String name;

        public String Name
        {
            get { return name; }
            set { name = value; }
        }
        private String suburl;

        public String Suburl
        {
            get { return suburl; }
            set { suburl = value; }
        }
    }
}
