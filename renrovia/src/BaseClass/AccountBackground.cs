/*
 * Holds an account's lists of Job and Edu records as plain data objects that report changes
 * through INotifyPropertyChanged. AccountBackground owns the two lists. Each Job or Edu raises
 * PropertyChanged when most of its text fields are reassigned, so a listener attached to an item
 * sees edits to it. Clone copies a single item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
namespace renrovia.BaseClass
{
    public class AccountBackground : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Joblist. Replacing the whole list raises a notification, but adding or
        /// removing items raises none, since List&lt;T&gt; does not notify.
        /// </summary>
        private List<Job> joblist;
        public event PropertyChangedEventHandler PropertyChanged;
        public string Id { get; set; }
        public string Type { get; set; }
        public string Version { get; set; }
        public List<Job> Joblist
        {
            get { return joblist; }
            // The event is raised only when at least one handler is attached. The string passed
            // must match the property name, because listeners match on it.
            set { joblist = value; if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Joblist")); } }
        }
        /// <summary>
        /// Unlike Joblist, assigning Edulist raises no PropertyChanged.
        /// </summary>
        public List<Edu> Edulist { get; set; }
    }
    public class Job : INotifyPropertyChanged,ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string jid;
        private string jname;
        private string jtime;
        private string jtitle;
        private string jdesc;
        public string Jid
        {
            get { return jid; }
            // Jid is the only Job field whose setter notifies no listener.
            set { jid = value; }
        }
        public string Jname
        {
            get { return jname; }
            set { jname = value; if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Jname")); } }
        }
        public string Jtime
        {
            get { return jtime; }
            set { jtime = value; if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Jtime")); } }
        }
        public string Jtitle
        {
            get { return jtitle; }
            set { jtitle = value; if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Jtitle")); } }
        }
        public string Jdesc
        {
            get { return jdesc; }
            set { jdesc = value; if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Jdesc")); } }
        }
        /// <summary>
        /// Returns the same instance, not a copy, so reads through Work see every later change to
        /// this Job.
        /// </summary>
        public Job Work
        {
            get
            {
                return this;
            }
        }
        /// <summary>
        /// MemberwiseClone copies every field, including the PropertyChanged delegate. Handlers
        /// attached to the original at clone time are therefore also invoked when the copy's
        /// properties change. The string fields are shared, but strings are immutable.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
    public class Edu : INotifyPropertyChanged, ICloneable
    {
        private string eduid;
        private string ename;
        private string emajor;
        private string edegree;
        private string etime;
        private string edesc;
        /// <summary>
        /// As with Jid, setting Eduid notifies no listener.
        /// </summary>
        public string Eduid { get { return eduid; } set { eduid = value; } }
        public string Ename { get { return ename; } set { ename = value; if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Ename")); } } }
        public string Emajor { get { return emajor; } set { emajor = value; if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Emajor")); } } }
        public string Edegree { get { return edegree; } set { edegree = value; if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Edegree")); } } }
        public string Etime { get { return etime; } set { etime = value; if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Etime")); } } }
        public string Edesc { get { return edesc; } set { edesc = value; if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Edesc")); } } }
        public Edu Learn
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Makes the same shallow copy as Job.Clone, so handlers on the original carry over to the
        /// copy.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
