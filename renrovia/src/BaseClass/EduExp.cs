/*
 * A plain data holder for one education record: school, major, degree, time and description, plus
 * version, id, type, action and mobile strings. It has no logic, and every property only reads or
 * writes its own value.
 */
using System;

namespace renrovia.BaseClass
{
    /// <summary>
    /// 教育经历类
    /// </summary>
    public class EduExp
    {
        private String version;
        private String id;
        private String school;
        private String major;
        private String degree;
        private String time;       
        private String desc;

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
        /// Type, Action and Mobile are auto-properties with no named backing field. Like every
        /// other property here, they start as null until set.
        /// </summary>
        public string Type { get; set; }
        public string Action { get; set; }
        public string Mobile { get; set; }
        public string School
        {
            get { return school; }
            set { school = value; }
        }
        public string Major
        {
            get { return major; }
            set { major = value; }
        }
        public string Degree
        {
            get { return degree; }
            set { degree = value; }
        }
        public string Time
        {
            get { return time; }
            set { time = value; }
        }
        public string Desc
        {
            get { return desc; }
            set { desc = value; }
        }
    }
}
