/*
 * Loads a localisation text resource from the executing assembly into a static table of sections,
 * then serves lookups and fills objects' text fields by reflection. The parser advances a shared
 * index through the text. A bracketed name opens a section, and each following key, ended by '=',
 * takes either a quoted string or a brace list of quoted strings. A key of the form a.b stores its
 * value in a nested table a inside the section. Get and GetArray return an empty string or empty
 * array when nothing matches.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace dorlato
{
    public class dorlatoLocalization
    {
        /// <summary>
        /// Once set, later LoadTextResources calls return immediately, even for another language or
        /// namespace.
        /// </summary>
        static bool gyTextsLoaded = false;
        static Hashtable gxSection = new Hashtable();

        /// <summary>
        /// Reads the whole stream in one Read call sized from Length, then decodes the bytes as
        /// UTF-8.
        /// </summary>
        static string ReadResAsString(Stream resStream)
        {
            byte[] buffer = new byte[resStream.Length];
            resStream.Read(buffer, 0, (int)resStream.Length);
            return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Collects characters up to the delimiter, dropping all whitespace. It consumes the
        /// delimiter, then skips any whitespace after it, leaving i on the next token. For example,
        /// "  main ]\r\n" with ']' gives "main". If the delimiter never appears, it returns
        /// everything up to the end of the text.
        /// </summary>
        private static string ReadTextUntil(string text, ref int i, char cUntilChar)
        {            
            StringBuilder s = new StringBuilder();

            while (i < text.Length)
            {
                char c = text[i];
                if (c == cUntilChar)
                {
                    ++i;
                    break;
                }
                if (!Char.IsWhiteSpace(c))
                {
                    s.Append(text[i]);
                }
                ++i;
            }
            // skip whitespaces
            while ((i < text.Length) && Char.IsWhiteSpace(text[i])) ++i;

            return s.ToString();
        }

        // expects its beginning after '{'
        private static string[] ReadStringArray(string text, ref int i)
        {
            // Moves to the first quote, then reads each quoted value until a closing brace.
            // Characters between items, such as commas, are stepped over one at a time.
            ArrayList lstString = new ArrayList();
            while ((i < text.Length) && (text[i] != '"')) ++i;
            while (i < text.Length) 
            {
                if (text[i] == '"')
                {
                    i++;
                    lstString.Add(ReadStringValue(text, ref i));
                }
                if ((i < text.Length) && text[i] == '}')
                {
                    ++i;
                    break;
                }
                ++i;
            }
            // skip whitespaces
            while ((i < text.Length) && Char.IsWhiteSpace(text[i])) ++i;
            // ToArray with the string type builds a string[], which this cast accepts.
            return (string[])lstString.ToArray("".GetType());
        }

        // expects its beginning on '"'
        private static string ReadStringValue(string text, ref int i)
        {
            // Reading stops at the first unescaped quote. An escaped n becomes CR LF, an escaped r
            // is dropped, and any other escaped character is kept as is, so an escaped quote or
            // backslash yields that character.
            StringBuilder s = new StringBuilder(64);
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '"')
                {
                    ++i;
                    break;
                }

                // control chars
                else if (c == '\\')
                {
                    ++i;
                    if (i >= text.Length) break;
                    char ch = text[i];
                    switch (ch)
                    {
                        case 'r':
                            break;
                        case 'n':
                            s.Append("\r\n");
                            break;
                        default:
                            s.Append(ch);
                            break;
                    }
                }
                else 
                {
                    s.Append(c);
                }
                ++i;
            }
            // skip whitespaces
            while ((i < text.Length) && Char.IsWhiteSpace(text[i])) ++i;

            // handle aggregate strings (string + string + string)
            if ((i < text.Length) && (text[i] == '+'))
            {
                // move beginning of text
                while ((i < text.Length) && (text[i] != '"')) ++i;
                // Steps past the opening quote of the next part. The recursive call appends that
                // part, so "ab" + "cd" yields abcd.
                ++i;
                // recurse agregate string
                if (i < text.Length) s.Append(ReadStringValue(text, ref i));
            }

            return s.ToString();
        }

        /* texts are read from the assembly resource
         * <namespace>.localization.*.txt
         * where * is the language abbreviation;
         * if it does not exist, <namespace>.localization.en.txt is used
         */

        public static void LoadTextResources(object objNamespace, string sLanguage)
        {
            // Uses the namespace of the passed object's type as the resource prefix, but always
            // reads from the assembly containing this class.
            LoadTextResources(objNamespace.GetType().Namespace, sLanguage);
        }

        private static void LoadTextResources(string sNamespace, string sLanguage)
        {
            if (gyTextsLoaded) return;
            Assembly a = Assembly.GetExecutingAssembly();
            Stream resStream = a.GetManifestResourceStream(sNamespace + ".localization." + sLanguage + ".txt");
            if (resStream == null)
            {
                // file not found - fallback to English
                resStream = a.GetManifestResourceStream(sNamespace + ".localization.en.txt");
            }            
            // If neither resource exists, nothing is loaded and the flag stays false, so a later
            // call tries again.
            if (resStream != null)
            {
                string literalText = ReadResAsString(resStream);
                resStream.Close();

                // clear previous
                gxSection.Clear();

                // parse all sections within the file
                Hashtable xSection = null;
                Hashtable xSubSection = null;
                string sCurrentSection = "";

                int i = 0;
                while (i < literalText.Length)
                {
                    char c = literalText[i];
                    if (c == '[')
                    {
                        ++i; // skip this char
                        sCurrentSection = ReadTextUntil(literalText, ref i, ']');
                        // A section name given a second time goes on with the keys read before.
                        xSection = gxSection.ContainsKey(sCurrentSection) ? (Hashtable)gxSection[sCurrentSection] : new Hashtable();
                        gxSection[sCurrentSection] = xSection;
                        // Handles a section with no keys directly followed by another, or by the
                        // end of the text.
                        if (i < literalText.Length && literalText[i] == '[') continue;
                    }
                    // Each pass reads one key and its value. The next pass starts at the following
                    // key or section header.
                    if (xSection != null)
                    {
                        // is this a key
                        if (i >= literalText.Length)
                            break;
                        string key = ReadTextUntil(literalText, ref i, '=');
                        // An empty key skips one more character and restarts the scan without
                        // storing anything.
                        if (key.Length == 0)
                        {
                            ++i;
                            continue;
                        }
                        // is this key part of a subsection
                        // (currently allowed only one level of subsection)
                        xSubSection = null;
                        // A key with exactly one dot is stored in a nested table named by the part
                        // before the dot, created on first use. xSubSection keeps the section so
                        // it can be restored once the value is stored. For example, "menu.File"
                        // lands in section["menu"]["File"]. A key with more dots is stored
                        // unchanged.
                        if (key.IndexOf('.') >= 0) 
                        {
                            string[] s = key.Split('.');
                            if (s.Length == 2) 
                            {
                                xSubSection = xSection;
                                if (xSection.ContainsKey(s[0]))
                                {
                                    xSection = (Hashtable)xSection[s[0]];
                                }
                                else 
                                {
                                    xSection = new Hashtable();
                                    xSubSection.Add(s[0], xSection);
                                }
                                key = s[1];
                            }
                        }

                        // array or pure string value
                        if (i >= literalText.Length)
                            break;
                        // A value starting with neither '{' nor '"' is not stored. The index stays
                        // on that character, and the next pass reads from there as a new key.
                        if (literalText[i] == '{')
                        {
                            ++i;
                            xSection[key] = ReadStringArray(literalText, ref i);
                        }
                        else if (literalText[i] == '"')
                        {
                            ++i;
                            xSection[key] = ReadStringValue(literalText, ref i);
                        }

                        if (xSubSection != null) 
                        {
                            xSection = xSubSection;
                        }
                    }
                    else
                    {
                        // Characters before the first section header are skipped one at a time,
                        // since no section is open yet.
                        ++i;
                    }
                }

                gyTextsLoaded = true;
            }
        }

        public static string Get(object obj, string key)
        {
            return Get(obj.GetType().Name, key);
        }

        public static string Get(string section, string key)
        {
            // The Hashtable indexer yields null for an unknown section, which falls through to the
            // empty-string result.
            Hashtable xSection = (Hashtable)gxSection[section];
            if (xSection != null)
            {
                // Applies the same one-dot split as the loader, so "menu.File" reads
                // section["menu"]["File"]. The as-cast gives null when "menu" is missing or holds
                // a plain value.
                if (key.IndexOf('.') >= 0)
                {
                    string[] s = key.Split('.');
                    if (s.Length == 2)
                    {
                        xSection = xSection[s[0]] as Hashtable;
                        key = s[1];
                    }
                }
                if (xSection == null)
                    return "";
                // A key that holds a string array returns an empty string here; GetArray is the
                // lookup that returns arrays.
                string sValue = xSection[key] as string;
                if (sValue != null)
                    return sValue;
            }

            return "";
        }

        public static string Get(string key)
        {
            // A lookup without a section name uses the section named "main".
            return Get("main", key);
        }

        public static string[] GetArray(object obj, string key)
        {
            return GetArray(obj.GetType().Name, key);
        }

        /// <summary>
        /// Looks the key up directly in the section, without the dot split that Get applies. Any
        /// value that is not a string array yields a new empty array.
        /// </summary>
        public static string[] GetArray(string section, string key)
        {
            Hashtable xSection = (Hashtable)gxSection[section];
            if (xSection != null) 
            {
                object o = xSection[key];
                if ((o != null) && (o is string[]))
                    return (string[])o;
            }

            string[] s = new string[] {};
            return s;
        }

        public static string[] GetArray(string key)
        {
            return GetArray("main", key);
        }

        /// <summary>
        /// Sets every public property whose name matches a subsection key to the stored string or
        /// string array; keys with no matching property are ignored. Each matching property's type
        /// must accept that value.
        /// </summary>
        private static void LocalizeSubObject(object Object, Hashtable xSection) {
            Type type = Object.GetType();

            foreach(object obj in xSection.Keys) 
            {
                string sName = (string)obj;
                PropertyInfo info = type.GetProperty(sName);
                if (info != null) 
                {
                    info.SetValue(Object, xSection[sName], null);
                }
            }        
        }

        public static void LocalizeObject(object Object)
        {
            // The section is chosen by the object's runtime type name; for example, an instance of
            // a class named MainForm reads the section [MainForm].
            Hashtable xSection = (Hashtable)gxSection[Object.GetType().Name];
            if (xSection == null)
                return;

            // localize object control caption
            if (Object is Control && xSection.ContainsKey(Object.GetType().Name))
                ((Control)Object).Text = (string)xSection[Object.GetType().Name];

            // localize fields knowing appropriate string (key) is in file
            FieldInfo[] f = 
                Object.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.Static | BindingFlags.IgnoreCase);
            // Each field found, including non-public and static ones, is matched by its exact name
            // against the section's keys.
            foreach (FieldInfo info in f)
            {
                object fieldObject = info.GetValue(Object);
                string sName = info.Name;

                if (xSection.ContainsKey(sName))
                {
                    // A null field whose type name lowercases to string or string[] gets an empty
                    // placeholder, so the checks below assign the stored value to it directly.
                    // Null fields of any other type are skipped.
                    if (fieldObject == null)
                    {
                        string ts = info.FieldType.Name.ToLower();
                        if (ts == "string")
                        {
                            fieldObject = "";
                        }
                        else if (ts == "string[]")
                        {
                            string[] s = {};
                            fieldObject = s;
                        }
                        else // only strings and string[] Types supported
                            continue;
                    }
                    object xSubSection = xSection[sName];
                    // String and string-array fields are replaced by the stored value. For other
                    // field values, a nested table sets their properties through
                    // LocalizeSubObject; otherwise Text or Caption is set from the stored string.
                    // The nested-table check comes before the type checks, so a control with a
                    // subsection gets properties rather than Text.
                    if  ((fieldObject is string) || (fieldObject is string[]))
                    {
                        info.SetValue(Object, xSection[sName]);
                    }
                    else if (xSubSection is Hashtable)
                    {
                        LocalizeSubObject(fieldObject, (Hashtable)xSubSection);
                    }
                    else if (fieldObject is MenuItem)
                    {
                        ((MenuItem)fieldObject).Text = (string)xSection[sName];
                    }
                    else if (fieldObject is Control)
                    {
                        ((Control)fieldObject).Text = (string)xSection[sName];
                    }
                    else if (fieldObject is GfxLabel)
                    {
                        ((GfxLabel)fieldObject).Text = (string)xSection[sName];
                    }
                    else if (fieldObject is GfxButtonTextCaption)
                    {
                        ((GfxButtonTextCaption)fieldObject).Caption = (string)xSection[sName];
                    }
                    else if (fieldObject is ColumnHeader)
                    {
                        ((ColumnHeader)fieldObject).Text = (string)xSection[sName];
                    }
                }
            }
        }
    }
}
