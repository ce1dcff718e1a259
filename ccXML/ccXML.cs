/*
 * Reads and writes a small XML-like tree with a hand-written character parser and uses it as a
 * store of typed values grouped by section. ccXML_File holds the root ccXML_Element. Reading skips
 * a leading "?xml" declaration, takes the next tag as the root's Name and lets the root read its
 * body recursively up to its closing tag. Each element keeps the whole text inside its opening
 * tag, attributes included, as its Name, and lookups compare against that whole text. The profile
 * methods keep each value at root, then profile, then a section tag, then an entry tag: writing
 * creates missing levels, and reading returns the caller's default when a level is absent.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace ccXML
    {
    public class ccXML_File
        {
        /// <summary>
        /// The root starts with an empty Name, and Write_to_file writes no opening or closing tag
        /// for an element with an empty Name, so such a root writes only its children.
        /// </summary>
        public ccXML_Element RootElement;

        public ccXML_File()
            {
            RootElement = new ccXML_Element();
            }

        /// <summary>
        /// The result of Read_from_file is not checked here, so a missing file leaves an empty root
        /// and input that ends too early leaves a partly filled one.
        /// </summary>
        public ccXML_File(string import_from_filename)
            {
            RootElement = new ccXML_Element();
            Read_from_file(import_from_filename);
            }

        #region file system operations
        /// <summary>
        /// Returns false when the file does not exist, otherwise the parse result; the using block
        /// closes the reader whether the parse returns or throws.
        /// </summary>
        public bool Read_from_file(string filename)
            {
            if(File.Exists(filename))
                {
                using(StreamReader infile = new StreamReader(filename))
                    {
                    return Read_from_TextReader(infile);
                    }
                }
            else
                return false;
            }

        public bool Read_from_string(string instr)
            {
            // Text already in memory goes through the same parser as a file.
            StringReader infile = new StringReader(instr);
            return Read_from_TextReader(infile);
            }

        /// <summary>
        /// Returns false if the text ends before a complete tag that is not a declaration. The
        /// root's Name is set before its body is read, because the element stops at the closing tag
        /// that matches the first word of that Name.
        /// </summary>
        private bool Read_from_TextReader(TextReader infile)
            {
            // find first element

            int inchar;
            string inelement;		

            // read out XML header
            while(true)
                {
                inchar = infile.Read();
                if(inchar < 0) return false;
                // Characters before a '<' are skipped here, so text or line breaks ahead of the
                // first tag are ignored.
                char tc = (char)inchar;

                if(tc == '<')
                    {
                    inelement = "";
                    do
                        {
                        inchar = infile.Read();
                        if(inchar < 0) return false;
                        tc = (char)inchar;
                        if(tc != '>')
                            {
                            inelement += tc.ToString();
                            }
                        } while(tc != '>');
                    inelement = inelement.Trim();
                    // For example, in the text <?xml version="1.0"?><config><a>1</a></config> the
                    // declaration is passed over, the loop stops at config, and that becomes the
                    // root's Name.
                    if(!inelement.StartsWith("?xml", StringComparison.Ordinal))
                        break;
                    }
                }


            RootElement.Name = inelement;
            // RootElement is not cleared first, so reading into a file object that already has
            // children appends to them.
            return RootElement.Read_from_file(infile);
            }

        private void Write_to_TextWriter(TextWriter outfile)
            {
            // The header declares UTF-8, the default encoding of the StreamWriter used by
            // Write_to_file and of the StreamReader used by Read_from_file.
            outfile.WriteLine("<?xml version = \"1.0\" encoding = \"UTF-8\" standalone = \"yes\" ?>");
            RootElement.Write_to_file(outfile, 0);
            // The writer is closed here, so callers must not write to it afterwards.
            // Convert_to_string can still read its StringBuilder after the StringWriter is closed.
            outfile.Close();
            }

        public void Write_to_file(string filename)
            {
            // Passing false for append replaces the contents of an existing file.
            using(StreamWriter outfile = new StreamWriter(filename, false))
                {
                Write_to_TextWriter(outfile);
                }
            }

        public string Convert_to_string()
            {
            StringBuilder builder = new StringBuilder();
            // Gives the same text as Write_to_file, declaration line included.
            StringWriter outfile = new StringWriter(builder);
            Write_to_TextWriter(outfile);
            return builder.ToString();
            }

        #endregion

        #region content operations

		#region GetProfileValues
        /// <summary>
        /// Walks from root to profile, then section, then entry, and returns null at the first
        /// level that is missing. Section and entry are encoded as in ccMakeProfileValue, so the
        /// lookup text matches what a write produced.
        /// </summary>
        private ccXML_Element ccGetProfileValue(string section, string entry)
            {
            ccXML_Element pElement = this.RootElement.find_subelement("profile");
            section = Globals.NameEncode(section);
            entry = Globals.NameEncode(entry);

            if(pElement == null) return null;
            // The lookup string is the entire tag text, so it finds only a Name in exactly this
            // form, with this spacing and quoting. The comparison ignores case, so sections named
            // Main and main resolve to the same element.
            ccXML_Element section_element = pElement.find_subelement("section name=\"" + section + "\"");

            if(section_element == null) return null; //not found

            return section_element.find_subelement("entry name=\"" + entry + "\"");
            }	


        public string ccGetProfileString(string section, string entry, string defaultvalue)
            {
            ccXML_Element pElement = this.ccGetProfileValue(section,entry);

            // The default is used only when a level is missing; an entry that exists returns its
            // stored text, even an empty one.
            if(pElement == null) return defaultvalue;
            return pElement.tostring();
            }

        public int ccGetProfileInt(string section, string entry, int defaultvalue)
            {
            ccXML_Element pElement = this.ccGetProfileValue(section,entry);

            if(pElement == null) return defaultvalue;
            // int.Parse throws when the stored text is not a valid int, so the default does not
            // cover a malformed entry; tolong behaves the same way below.
            return pElement.toint();
            }

        public long ccGetProfileLong(string section, string entry, long defaultvalue)
            {
            ccXML_Element pElement = this.ccGetProfileValue(section,entry);

            if(pElement == null) return defaultvalue;
            return pElement.tolong();
            }

        public bool ccGetProfileBool(string section, string entry, bool defaultvalue)
            {
            ccXML_Element pElement = this.ccGetProfileValue(section,entry);

            if(pElement == null) return defaultvalue;
            // Any stored text other than false, in any letter case, reads as true, an empty value
            // included.
            return pElement.tobool();
            }

        public DateTime ccGetProfileDateTime(string section, string entry, DateTime defaultvalue)
            {
            ccXML_Element pElement = this.ccGetProfileValue(section,entry);

            if(pElement == null) return defaultvalue;
            // DateTime.Parse reads with the current culture, and set_value(DateTime) writes with
            // DateTime.ToString in the current culture, so a stored date reads back as expected
            // only under the same culture.
            return pElement.toDateTime();
            }
		#endregion

		#region SetProfileValues
        /// <summary>
        /// Works like ccGetProfileValue but creates each missing level. Repeated calls with the
        /// same section and entry return the same element instead of adding a duplicate.
        /// </summary>
        private ccXML_Element ccMakeProfileValue(string section, string entry)
            {
            ccXML_Element pElement = this.RootElement.find_subelement("profile");
            section = Globals.NameEncode(section);
            entry = Globals.NameEncode(entry);
            if(pElement == null) // need to make a profile element
                {
                pElement = new ccXML_Element("profile");
                // The new profile element goes after any children the root already has.
                this.RootElement.Add(pElement);
                }

            ccXML_Element section_element = pElement.find_subelement("section name=\"" + section + "\"");

            if(section_element == null) // need to make a section element
                {
                section_element = new ccXML_Element("section name=\"" + section + "\"");
                pElement.Add(section_element);
                }

            ccXML_Element entry_element = section_element.find_subelement("entry name=\"" + entry + "\"");

            if(entry_element == null) // need to make a entry element
                {
                entry_element = new ccXML_Element("entry name=\"" + entry + "\"");
                section_element.Add(entry_element);
                }

            return entry_element; 
            }	



        public void ccSetProfileValue(string section, string entry, string stringvalue)
            {
            ccXML_Element pElement = this.ccMakeProfileValue(section,entry);
            // Only the entry's Value changes. An entry created here has no children, so
            // Write_to_file writes it on one line with the value HTML-encoded.
            pElement.set_value(stringvalue);
            }

        public void ccSetProfileValue(string section, string entry, int intvalue)
            {
            ccXML_Element pElement = this.ccMakeProfileValue(section,entry);
            pElement.set_value(intvalue);
            }

        public void ccSetProfileValue(string section, string entry, long longvalue)
            {
            ccXML_Element pElement = this.ccMakeProfileValue(section,entry);
            pElement.set_value(longvalue);
            }

        public void ccSetProfileValue(string section, string entry, bool boolvalue)
            {
            ccXML_Element pElement = this.ccMakeProfileValue(section,entry);
            pElement.set_value(boolvalue);
            }

        public void ccSetProfileValue(string section, string entry, DateTime value)
            {
            ccXML_Element pElement = this.ccMakeProfileValue(section,entry);
            pElement.set_value(value);
            }
        #endregion

		// simple versions of profile functions
        public void SetValue(string section, string entry, string stringvalue)
            {
            this.ccSetProfileValue(section,entry,stringvalue);
            }

        public void SetValue(string section, string entry, int intvalue)
            {
            this.ccSetProfileValue(section,entry,intvalue);
            }

        public void SetValue(string section, string entry, bool boolvalue)
            {
            this.ccSetProfileValue(section,entry,boolvalue);
            }

        public void SetValue(string section, string entry, DateTime value)
            {
            this.ccSetProfileValue(section,entry,value);
            }

        /// <summary>
        /// Each GetValue overload forwards to the typed ccGetProfile method, so the type of the
        /// default argument decides which parse is used.
        /// </summary>
        public string GetValue(string section, string entry, string defaultval)
            {
            return this.ccGetProfileString(section, entry, defaultval);
            }

        public int GetValue(string section, string entry, int defaultval)
            {
            return this.ccGetProfileInt(section, entry, defaultval);
            }

        public bool GetValue(string section, string entry, bool defaultval)
            {
            return this.ccGetProfileBool(section, entry, defaultval);
            }

        public DateTime GetValue(string section, string entry, DateTime defaultval)
            {
            return this.ccGetProfileDateTime(section,entry, defaultval);
            }

        #endregion
        }
    }

namespace ccXML
    {
    /// <summary>
    /// A node of the tree. Name is the raw text inside the opening tag, Value is the decoded text,
    /// and sub_elements holds the children in document order. An element that has children writes
    /// no Value.
    /// </summary>
    public class ccXML_Element
        {
        public string Name;
        private string Value;
        /// <summary>
        /// This list can be shared with other elements, because the copy constructor and CopyFrom
        /// reuse it instead of copying it.
        /// </summary>
        public List<ccXML_Element> sub_elements;

        #region constructors
        public ccXML_Element()
            {
            this.Name = "";
            this.Value = "";
            this.sub_elements = new List<ccXML_Element>();
            }

        public ccXML_Element(string newName, string newValue)
            {
            this.Name = newName;
            this.set_value(newValue);
            this.sub_elements = new List<ccXML_Element>();
            }

        public ccXML_Element(string newName, int newValue)
            {
            this.Name = newName;
            this.set_value(newValue);
            this.sub_elements = new List<ccXML_Element>();
            }

        public ccXML_Element(string newName, long newValue)
            {
            this.Name = newName;
            this.set_value(newValue);
            this.sub_elements = new List<ccXML_Element>();
            }

        public ccXML_Element(string newName, bool newValue)
            {
            this.Name = newName;
            this.set_value(newValue);
            this.sub_elements = new List<ccXML_Element>();
            }

        public ccXML_Element(string newName)
            {
            this.Name = newName;
            this.Value = "";
            this.sub_elements = new List<ccXML_Element>();
            }

        /// <summary>
        /// This shares sub_elements with from, so adding a child to either element adds it to both.
        /// </summary>
        public ccXML_Element(ccXML_Element from)
            {
            this.Name = from.Name;
            this.Value = from.Value;
            this.sub_elements = from.sub_elements;
            }
        #endregion


        // copy everything, but sub_elements copied as REFERENCE! 
        public void CopyFrom(ccXML_Element from)
            {
            this.Name = from.Name;
            this.Value = from.Value;
            this.sub_elements = from.sub_elements;
            }

        #region subelement
        public ccXML_Element this[string index]
            {
            get
                {
                // Reading this["a/b"] gives the same result as find_subelement("a/b").
                return find_subelement(index);
                }
            set
                {
                this.find_subelement(index);
                }
            }
	
        /// <summary>
        /// Splits index at its first '/' and matches the first part against this element's own
        /// Name, or else against its direct children, then recurses on the rest. Names are compared
        /// whole and without regard to case, and the first matching child wins. For example, on a
        /// root named config, the path profile/x finds the child profile and then calls
        /// find_subelement("x") on it. Returns null when nothing matches.
        /// </summary>
        public ccXML_Element find_subelement(string index)
            {
            string next_name = index;
            // See if index was subindexed by '/'
            if(index.IndexOf('/') > -1)
                {
                next_name = index.Substring(0,index.IndexOf("/"));
                index = index.Substring(next_name.Length + 1);
                }
            else
                {
                index = "";
                }

            // The element's own Name is tried before its children, so a path may begin with the
            // name of the element it is called on.
            if(this.Name.ToLower() == next_name.ToLower())
                {
                if(index != "") 
                    return find_subelement(index);	// If was subindexed, move to next name
                else
                    return this; // Not subindexed so return this
                }
            else if(sub_elements.Count > 0)
                {
                foreach(ccXML_Element subelement in this.sub_elements)
                    {
                    if(subelement.Name.ToLower() == next_name.ToLower())
                        {
                        if(index != "")
                            return subelement.find_subelement(index); // If was subindexed, move to next name
                        else
                            return subelement; // Not subindexed so return this
                        }
                    }
                return null; // If no subelement with that name was found return null
                }
            else //sub_elements.Count == 0
                return null;
            }
        #endregion
        /// <summary>
        /// Appends at the end, and Write_to_file writes children in list order.
        /// </summary>
        public void Add(ccXML_Element addthis)
            {
            this.sub_elements.Add(addthis);
            }

        #region file system operations
        /// <summary>
        /// indent is the number of spaces before the tag, and children are written two spaces
        /// deeper. Closing tags use only the first word of Name, so attribute text appears only in
        /// the opening tag.
        /// </summary>
        public void Write_to_file(TextWriter outfile, int indent)
            {
            string indent_string = "";
            for(int i=0; i<indent; i++) indent_string += " ";
            string element_name;

            // For example, the Name entry name="a" with Value 5 is written as <entry
            // name="a">5</entry>.
            if(this.Name.IndexOf(" ") < 0)
                element_name = this.Name;
            else
                element_name = this.Name.Substring(0,this.Name.IndexOf(" "));


            if(this.sub_elements.Count > 0)
                {
                if(this.Name != "") outfile.WriteLine(indent_string + "<" + this.Name + ">");
                foreach(ccXML_Element subelement in this.sub_elements)
                    {
                    subelement.Write_to_file(outfile, indent + 2);
                    }
                if(this.Name != "") outfile.WriteLine(indent_string + "</" + element_name + ">");
                }
            else // jsut write out this element's name, value and name close statement
                {
                // Only the value is HTML-encoded here; the tag text in Name is written as is. The
                // profile functions encode section and entry names when they build it.
                outfile.WriteLine(indent_string + "<" + this.Name + ">" + Globals.HtmlEncode(this.Value) + "</" + element_name + ">");
                }
            }

        /// <summary>
        /// Reads the body of this element up to and including its matching closing tag; its opening
        /// tag has already been consumed and its Name set. Each pass reads text up to the next
        /// '&lt;' and then the tag up to '&gt;'. A tag that is not this element's closing tag
        /// becomes a child, which reads its own body recursively before the loop continues. Returns
        /// false as soon as the input ends, and children read until then stay in place.
        /// </summary>
        public bool Read_from_file(TextReader infile)
            {
            // find first element
            string sub_element;
            string work_name = "";
            string elementname = "";
            do
                {
                int inchar;
                char tc;
                string tempstring = "";
                do
                    {
                    inchar = infile.Read();
                    if(inchar < 0) return false;
                    tc = (char) inchar;
                    if(tc != '<')
                        {
                        tempstring += tc.ToString();	
                        } 
                    } while(tc != '<');

                tempstring.Replace("\r","");
                tempstring.Replace("\n","");
                tempstring = tempstring.Trim();

                // Get subelement name
                sub_element = "";
                do
                    {
                    inchar = infile.Read();
                    if(inchar < 0) return false;
                    tc = (char)inchar;
                    if(tc != '>')
                        {
                        sub_element += tc.ToString();
                        }
                    } while(tc != '>');
                sub_element = sub_element.Trim();

                // Value is overwritten on every pass, so it ends as the text just before the
                // closing tag; for an element with children, that is the text after the last
                // child.
                this.Value = Globals.HtmlDecode(tempstring);	


                // Check subelement name
                // See if closing tag
                if(sub_element.IndexOf(" ") < 0)
                    work_name = sub_element;
                else
                    work_name = sub_element.Substring(0,sub_element.IndexOf(" "));

                if(this.Name.IndexOf(" ") < 0)
                    elementname = this.Name;
                else
                    elementname = this.Name.Substring(0,this.Name.IndexOf(" "));

                // The closing tag is recognized by the first word of Name, without regard to case;
                // for example, an element named section name="x" ends at the tag /Section.
                if(work_name.ToLower() != ("/" + elementname.ToLower()))
                    {
                    // recurively get subelement
                    ccXML_Element child = new ccXML_Element(sub_element);
                    // A child that hits the end of input makes this element return false too, and
                    // the child itself is not added.
                    if(child.Read_from_file(infile) == false)
                        return false;

                    this.Add(child);
                    }
                } while(work_name.ToLower() != ("/" + elementname.ToLower()));

            return true;
            }
        #endregion

        #region Element Cast Operations
        public int toint()
            {
            // int.Parse uses the current culture and throws on empty or non-numeric text.
            return int.Parse(this.Value);
            }

        public long tolong()
            {
            return long.Parse(this.Value);
            }

        public bool tobool()
            {
            return (this.Value.ToLower() != "false");
            }

        public string tostring()
            {
            return this.Value;
            }

        public DateTime toDateTime()
            {
            return DateTime.Parse(this.Value);
            }
        #endregion
        // Special operation, NOT DEEP COPY
        // just copies all the sub elements
        public void copy_all_subelements(ref ccXML_Element to) 
            {
            foreach(ccXML_Element from_sub in this.sub_elements)
                {
                ccXML_Element to_sub = new ccXML_Element(from_sub);
                to.Add(to_sub);
                }
            }

        #region Set_value
        public void set_value(String newval)
            {
            this.Value = newval;
            }

        public void set_value(int newval)
            {
            this.Value = newval.ToString();
            }

        public void set_value(long newval)
            {
            this.Value = newval.ToString();
            }

        public void set_value(bool newval)
            {
            // tobool tests only for false in any letter case, so both True and False read back as
            // written.
            if(newval)
                this.Value = "True";
            else
                this.Value = "False";
            }

        public void set_value(DateTime newval)
            {
            this.Value = newval.ToString();
            }
        #endregion
        }

    public class Globals
        {
        public static string HtmlEncode(string Value)
            {
            // WebUtility.HtmlEncode escapes characters such as <, > and &, so a value cannot end
            // its tag early; Read_from_file reverses this through HtmlDecode.
            return System.Net.WebUtility.HtmlEncode(Value);
            }

        /// <summary>
        /// A section or entry name as it stands in its tag: HTML-encoded, and with '/' as "&#47;"
        /// because find_subelement splits paths there.
        /// </summary>
        public static string NameEncode(string name)
            {
            return HtmlEncode(name).Replace("/", "&#47;");
            }

        public static string HtmlDecode(string elementstr)
            {
            return System.Net.WebUtility.HtmlDecode(elementstr);
            }
        }
    }
