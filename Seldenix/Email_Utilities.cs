using System;
using System.Text.RegularExpressions;

namespace Seldenix
    {
    public class Email_Utilities
        {
        /// <summary>
        /// The first IPv4 address in the text, such as the one in "[CLIENT: a.b.c.d]"; "" if none.
        /// </summary>
        public static string ExtractIP(string text)
            {
            Match m = Regex.Match(text ?? "", @"\b(?:\d{1,3}\.){3}\d{1,3}\b");
            return m.Success ? m.Value : "";
            }
        }
    }
