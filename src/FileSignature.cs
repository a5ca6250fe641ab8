/*
 * Holds a named entry with notes, a description and a list of signature strings, which starts
 * empty; when converted to text it shows its name.
 */
using System.Collections.Generic;

namespace FileSureCommon
{
    public class FileSignature
    {
        public string m_name;
        public string m_notes;
        public string m_description;
        public List<string> m_signatures;
        public FileSignature()
        {
            m_signatures = new List<string>();
        }
        public override string ToString()
        {
            return this.m_name;
        }
    }
}
