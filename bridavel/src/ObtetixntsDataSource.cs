/*
 * Keeps a lazily filled, shared static cache of nutrition-detail records and hands them out by
 * position. getObtetixnt fills the cache through GetObtetixntList when it is null or empty, then
 * returns the record at the offset, or null past the end. GetObtetixntList returns the cached list
 * while it has entries; otherwise it replaces the list with what
 * App.ParseMethods.GetMasterObtetixnts returns.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Net.Http;
using System.Linq;

namespace bridavel
{
    public class MasterObtetixntDetails
    {
        public int id { get; set; }
        public double calories { get; set; }
        public double carbs { get; set; }
        public double fat { get; set; }
        public double protein { get; set; }
        public double sugar { get; set; }
        public double fibre { get; set; }
        public double satfat { get; set; }
        public double sodium { get; set; }
        public double per { get; set; }
        public string serving { get; set; }
        public string name { get; set; }
    }


    public class ObtetixntsDataSource
    {
        /// <summary>
        /// Shared by every caller, so the records load once per process unless the list comes back
        /// empty.
        /// </summary>
        private static List<MasterObtetixntDetails> masterObtetixnts;

        public static MasterObtetixntDetails getObtetixnt(int offset)
        {
            if (masterObtetixnts == null)
            {
                GetObtetixntList();
            }
            else if (masterObtetixnts.Count < 1)
            {
                GetObtetixntList();
            }

            // Offsets at or past the count give null instead of an index error; with 3 records,
            // offset 3 returns null.
            if (offset >= masterObtetixnts.Count)
            {
                return null;
            }

            return masterObtetixnts[offset];
        }

        public static List<MasterObtetixntDetails> GetObtetixntList()
        {
            if(masterObtetixnts == null)
            {
                masterObtetixnts = new List<MasterObtetixntDetails>();
            }
            else if(masterObtetixnts.Count > 0)
            {
                return masterObtetixnts;
            }
            // Reached only when the cache was null or empty, so a load that yields no records is
            // retried on the next call.
            masterObtetixnts = App.ParseMethods.GetMasterObtetixnts();
            return masterObtetixnts;       
        }
    }
}
