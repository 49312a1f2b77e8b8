/*
 * A plain holder for nine string values about a job entry: version, id, type, action, mobile,
 * cname, time, job title and description. Its public get/set properties are what Newtonsoft.Json
 * binds by name, so it can be read with JsonHelp.ParseJson<JobExp>.
 */
using System;

namespace renrovia.BaseClass
{
   public class JobExp
    {
       /// <summary>
       /// Backing fields for the matching properties below; each starts null and changes only
       /// through its property, with no checks.
       /// </summary>
       private string action;
       private string mobile;
       private string version;
       private string id;
       private string cname;
       private string time;
       private string jobtitle;
       private string desc;

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Type alone is an auto-property with no named field, but it behaves like the others.
        /// </summary>
        public string Type { get; set; }

        public string Action
        {
            get { return action; }
            set { action = value; }
        }
        public string Mobile
        {
            get { return mobile; }
            set { mobile = value; }
        }

        public string Cname
        {
            get { return cname; }
            set { cname = value; }
        }

        /// <summary>
        /// Time is held as text, so no date parsing or format check happens here.
        /// </summary>
        public string Time
        {
            get { return time; }
            set { time = value; }
        }

        public string Jobtitle
        {
            get { return jobtitle; }
            set { jobtitle = value; }
        }

        public string Desc
        {
            get { return desc; }
            set { desc = value; }
        }

    }
   
}
