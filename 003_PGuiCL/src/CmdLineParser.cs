/*
 * Registers the fixed switches p, i and w, then walks the arguments once, giving each plain token
 * to the last recognised switch. The sorted list serves lookups by name. The unsorted list keeps
 * the order of declaration for the usage text. Arg throws KeyNotFoundException for a name that was
 * never registered.
 */
using System;
using System.Collections.Generic;

namespace PGuiCL
{
    public class CmdLineParser
    {
        private SortedList<string, CmdLineArg> _argList = new SortedList<string, CmdLineArg>();
        private List<CmdLineArg> _argListUnsorted = new List<CmdLineArg>();
        /// <summary>
        /// Carries state across the Parse loop; it stays null until a known switch is seen, so
        /// leading plain tokens are dropped.
        /// </summary>
        private CmdLineArg _currentArg = null;

        #region setup methods

        public CmdLineParser(string[] args)
        {
            Add("p", "project file name");
            Add("i", "image file name.png");
            Add("w", "width");
            Parse(args);
        }
        public CmdLineArg Arg(string cmdLineArgName)
        {
            return _argList[cmdLineArgName];
        }
        public string UsageString
        {
            get
            {
                string s = "";
                foreach (CmdLineArg arg in _argListUnsorted)
                {
                    if (s != "") s += " ";
                    s += arg.ToString();
                }
                return s;
            }
        }
        #endregion

        private void Add(string name, string description)
        {
            CmdLineArg arg = new CmdLineArg(name, description);
            // Adding the same name twice would throw, because SortedList rejects duplicate keys.
            _argList.Add(name, arg);
            _argListUnsorted.Add(arg);
        }

        private void Parse(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith("/"))
                {
                    string name = arg.Substring(1);
                    // An unknown switch sets _currentArg to null, so its values are discarded: "/p
                    // a b /x c /w 800" gives p "a","b" and w "800", and drops "c".
                    _argList.TryGetValue(name, out _currentArg);
                }
                else
                {
                    // A repeated switch keeps appending, so "/p a /p b" leaves p with "a b".
                    if (_currentArg != null) _currentArg.ValList.Add(arg);
                }
            }
        }
    }
}
