/*
 * Serializable shapes for hidden-contact settings. HideContacts holds one HideList per enterprise
 * EnterId, and each HideList holds the HideInfo entries that ContactData.GetContactList reads by
 * NodeId, NodeType and Mobile.
 */
using System;
using System.Collections.Generic;

namespace renrovia
{
    [Serializable]
    public class HideInfo
    {
        public int NodeId { get; set; }
        public int NodeType { get; set; }
        public string Mobile { get; set; }
        public HideInfo() { }
    }

    [Serializable]
    public class HideList
    {
        public string EnterId { get; set; }
        public List<HideInfo> List { get; set; }
        public HideList() { }
    }
    
    [Serializable]
    public class HideContacts
    {
        public List<HideList> Data { get; set; }
        public HideContacts() { }
    }
}
