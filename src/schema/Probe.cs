using System;
using System.Collections.Generic;

namespace privilix.stg.schema
{
    /// <summary>
    /// A probe as answered by the ProbesController: a link to itself, the probes it lists and, once executed, its status and when it ran.
    /// </summary>
    public class Probe
    {
        public string code { get; set; }
        public string name { get; set; }
        public string self { get; set; }
        public DateTime? when { get; set; }
        public string status { get; set; }
        public List<Probe> items { get; set; }

        /// <summary>
        /// Creates the list on first use, so a probe that never gets an item keeps items null
        /// rather than an empty list.
        /// </summary>
        public void AddItem(Probe item)
        {
            if (items == null)
            {
                items = new List<Probe>();
            }
            items.Add(item);
        }
    }
}
