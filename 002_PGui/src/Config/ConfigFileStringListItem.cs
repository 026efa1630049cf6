/*
 * Holds a config item's string list and converts it to and from one semicolon-separated string
 * through ValueString.
 */
namespace PGui.Config {
    public class ConfigFileStringListItem : ConfigFileItem {
        public List<string> Value { get => _value; set => _value = value; }
        private List<string> _value = new List<string>();
        public override string ValueString {
            get {
                string ret = "";
                foreach (string entry in _value)
                    ret += ret == "" ? entry : ";" + entry;
                return ret;
            }
            set {
                _value.Clear();
                // Split keeps empty pieces, so an empty string gives one empty entry and "a;;b"
                // gives three entries.
                foreach (string entry in value.Split(';')) {
                    _value.Add(entry);
                }
            }
        }
    }
}
