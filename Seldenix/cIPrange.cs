/*
 * An IPv4 range kept as two numbers from 0 to 2^32-1, so ranges compare in numeric address order.
 * IPstr_to_long and long_to_IPstr convert between the two forms, and includes tests an address
 * against the range. The ranges are stored in an XML file section as a count plus indexed
 * startIP/endIP keys, which Load reads back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Seldenix
    {
    /// <summary>
    /// An IPv4 address range, both ends included, kept as numbers.
    /// </summary>
    public class cIPrange
        {
        public long startIP;
        public long endIP;

        public bool includes(IPAddress ip)
            {
            // An IPv6 address converts to 0 and is never included.
            long n = IPstr_to_long(ip.ToString());
            return n != 0 && n >= startIP && n <= endIP;
            }

        /// <summary>
        /// "a.b.c.d" as a number; 0 for anything that is not an IPv4 address.
        /// </summary>
        public static long IPstr_to_long(string ip)
            {
            IPAddress addr;
            // The four-part check is needed because IPAddress.TryParse also accepts short forms
            // such as "10.1" or a bare number.
            if(ip == null || ip.Split('.').Length != 4 || !IPAddress.TryParse(ip.Trim(), out addr) || addr.AddressFamily != AddressFamily.InterNetwork)
                return 0;
            byte[] b = addr.GetAddressBytes();
            return ((long)b[0] << 24) | ((long)b[1] << 16) | ((long)b[2] << 8) | b[3];
            }

        public static string long_to_IPstr(long ip)
            {
            return ((ip >> 24) & 255) + "." + ((ip >> 16) & 255) + "." + ((ip >> 8) & 255) + "." + (ip & 255);
            }

        /// <summary>
        /// Writes the count first, then each range as startIP0/endIP0, startIP1/endIP1, ...
        /// </summary>
        public static void Save_IPranges_to_XML(ccXML.ccXML_File xmlF, List<cIPrange> ranges, string section)
            {
            xmlF.SetValue(section, "count", ranges.Count);
            for(int n = 0; n < ranges.Count; n++)
                {
                xmlF.ccSetProfileValue(section, "startIP" + n.ToString(), ranges[n].startIP);
                xmlF.ccSetProfileValue(section, "endIP" + n.ToString(), ranges[n].endIP);
                }
            }

        public static List<cIPrange> Load_IPranges_from_XML(ccXML.ccXML_File xmlF, string section)
            {
            List<cIPrange> ranges = new List<cIPrange>();
            // A missing count reads as 0 and gives an empty list; missing entries load as 0.
            int max_n = xmlF.GetValue(section, "count", 0);
            for(int n = 0; n < max_n; n++)
                {
                cIPrange r = new cIPrange();
                r.startIP = xmlF.ccGetProfileLong(section, "startIP" + n.ToString(), 0);
                r.endIP = xmlF.ccGetProfileLong(section, "endIP" + n.ToString(), 0);
                ranges.Add(r);
                }
            return ranges;
            }

        public override string ToString()
            {
            return long_to_IPstr(startIP) + " - " + long_to_IPstr(endIP);
            }
        }
    }
