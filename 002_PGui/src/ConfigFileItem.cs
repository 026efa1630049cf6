/*
 * Setting values that round-trip through text. The abstract base holds an Enabled flag and a
 * string form, and each subclass converts that string to and from its own typed Value.
 */
using System;
using System.Collections.Generic;

namespace PGui
{
    public abstract class ConfigFileItem
    {
        /// <summary>
        /// Stays false unless the two-argument string constructor or a caller such as the file
        /// reader sets it.
        /// </summary>
        private bool _enabled = false;
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
        public abstract string ValueString { get; set; }
    }

    public class ConfigFileStringItem : ConfigFileItem
    {
        string _value;

        public string Value 
        { 
            get { return _value; }
            set { _value = value; }
        }
        public override string ValueString 
        {
            get { return _value; }
            set { _value = value; }
        }


        public ConfigFileStringItem(string defaultString)
        {
            _value = defaultString;
        }

        public ConfigFileStringItem(string defaultString, bool defaultEnable)
        {
            _value = defaultString;
            this.Enabled = defaultEnable;
        }
    }

    public class ConfigFileBoolItem : ConfigFileItem
    {
        private bool _value;
        public bool Value
        {
            get { return _value; }
            set { _value = value; }
        }
        public override string ValueString 
        {
            get { return _value.ToString(); }
            // Boolean.TryParse ignores case, so "TRUE" works. Any unparsable text, including null,
            // yields false rather than an error.
            set { if (!Boolean.TryParse(value, out _value)) _value = false; }
        }
    }

    public class ConfigFileStringListItem: ConfigFileItem
    {
        List<string> _value = new List<string>();
        public List<string> Value
        {
            get { return _value; }
            set { _value = value; }
        }
        public override string ValueString
        {
            get
            {
                // Joins entries with ';', e.g. ["a","b"] gives "a;b".
                string s = "";
                foreach (string v in _value)
                    s += s==""?v:";"+v;
                return s;
            }
            set
            {
                // Replaces the whole list. An empty string yields one empty entry, and null
                // throws.
                _value.Clear();
                foreach (string iValue in value.Split(';'))
                {
                    _value.Add(iValue);
                }
            }
        }

    }
}
