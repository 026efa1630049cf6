/*
 * Holds one named switch and the values that followed it on the command line. The parser appends
 * those values to ValList, and callers read them back as a space-joined string, as a first value
 * parsed to an integer with a fallback, or as a usage fragment.
 */
using System;
using System.Collections.Generic;

namespace PGuiCL
{
    public class CmdLineArg
    {
        private string _name;
        private string _description;

        public List<string> ValList { get { return _valList; } }
        private List<string> _valList = new List<string>();

        #region setup methods

        public CmdLineArg(string name, string description)
        {
            _name = name;
            _description = description;
        }

        #endregion

        /// <summary>
        /// Joins the values with single spaces, so "my" and "plan.txtp" give "my plan.txtp"; an
        /// empty list gives "".
        /// </summary>
        public string GetValues()
        {
            string s = "";
            foreach (string val in _valList)
            {
                if (s != "") s += " ";
                s += val;
            }
            return s;
        }
        /// <summary>
        /// Reads only the first value, so "800 x" gives 800. A non-numeric value such as "abc"
        /// returns the default, but a value too large for int still throws, because only
        /// FormatException is caught.
        /// </summary>
        public int GetFirstValAsInt(int defaultInt)
        {
            if (_valList.Count == 0) return defaultInt;

            try
            {
                return int.Parse(_valList[0]);
            }
            catch (FormatException)
            {
                return defaultInt;
            }
        }

        public override string ToString()
        {
            return "/" + _name + " <" + _description + ">";
        }
    }

}
