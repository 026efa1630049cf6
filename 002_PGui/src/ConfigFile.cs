/*
 * Keeps a small settings file in step with the public ConfigFileItem fields declared on this
 * class. The constructor gathers those fields by reflection into a list keyed by field name. It
 * then reads "name = value" lines over their defaults and rewrites the whole file from the items,
 * so the file ends up listing every registered item. A leading '#' marks an item as disabled in
 * both directions. Caught file problems end up as text in InitProblems instead of being thrown.
 */
using System.IO;
using System.Collections.Generic;
using System;

namespace PGui
{
    public class ConfigFile
    {
        FileInfo _fileInfo;
        /// <summary>
        /// Keyed by field name and kept sorted, so WriteToFile emits items in key order, e.g.
        /// editor, noEditorCheck, updateUrl, updateVersions.
        /// </summary>
        SortedList<string, ConfigFileItem> _itemList = new SortedList<string,ConfigFileItem >();
        List<string> _initProblems = new List<string>();

        // all configFileItems with default values
        public ConfigFileStringItem editor = new ConfigFileStringItem("notepad++.exe");
        /// <summary>
        /// A no-argument item starts disabled with value false, so a fresh file gets
        /// "#noEditorCheck = False". The one-argument string item above is likewise written
        /// disabled.
        /// </summary>
        public ConfigFileBoolItem noEditorCheck = new ConfigFileBoolItem();
        public ConfigFileStringItem updateVersions = new ConfigFileStringItem("versions.txt", true);
        public ConfigFileStringItem updateUrl = new ConfigFileStringItem("https://updates.example", true);

        public string FullFileName
        {
            get { return _fileInfo.FullName; }
        }
        /// <summary>
        /// Returns the live list, so problems added by later WriteToFile calls also show up through
        /// an earlier reference.
        /// </summary>
        public List<string> InitProblems
        {
            get { return _initProblems; }
        }
        public ConfigFile(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;

            // Registry of all fileConfigItems
            foreach (System.Reflection.FieldInfo fieldInfo in this.GetType().GetFields())
            {
                // GetFields() without binding flags sees only public fields, so the private
                // members of this class are never registered.
                object o = fieldInfo.GetValue(this);
                if (o is ConfigFileItem)
                {
                    ConfigFileItem item = (ConfigFileItem)o;
                    _itemList.Add(fieldInfo.Name, item);
                }   
            }

            // Must run after the registry loop, because only registered names are taken from the
            // file.
            ReadFromFile();
            // Write file because ...
            // - ... if file does not exist
            // - ... if file does not contain all changes
            // - ... if values are invalid the default values are used
            WriteToFile(); 
        }

        public void WriteToFile()
        {
            try
            {
                if (!_fileInfo.Directory.Exists)
                    Directory.CreateDirectory(_fileInfo.Directory.FullName);
                // Truncates any existing file. Only UnauthorizedAccessException is caught; other
                // I/O errors reach the caller.
                StreamWriter sw = new StreamWriter(_fileInfo.FullName);
                foreach (KeyValuePair<string, ConfigFileItem> item in _itemList)
                {
                    if (item.Value.Enabled)
                    {
                        sw.WriteLine(item.Key + " = " + item.Value.ValueString);
                    }
                    else
                    {
                        // Disabled items keep their value behind '#', so ReadFromFile restores
                        // both the value and the disabled state.
                        sw.WriteLine("#" + item.Key + " = " + (item.Value.ValueString==null?"":item.Value.ValueString));
                    }
                }
                sw.Close();
            }
            catch (UnauthorizedAccessException)
            {
                _initProblems.Add("could not write to config file");
            }
        }

        private void ReadFromFile()
        {
            try
            {
                StreamReader sr = new StreamReader(_fileInfo.FullName);
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine().Trim();
                    bool enabled = true;
                    if (line.StartsWith("#"))
                    {
                        enabled = false;
                        line = line.Substring(1).Trim();
                    }
                    if (line.Contains("="))
                    {
                        // Splitting at the first '=' only keeps any later '=' inside the value,
                        // e.g. "#editor = a=b" sets editor to "a=b" and disables it. Lines without
                        // '=' and unknown names are ignored.
                        string[] splitted = line.Split(new[] { '=' }, 2);
                        string itemName = splitted[0].Trim();
                        string valueString = splitted[1].Trim();
                        if (_itemList.ContainsKey(itemName))
                        {
                            ConfigFileItem currentItem = _itemList[itemName];
                            currentItem.ValueString = valueString;
                            currentItem.Enabled = enabled;
                        }
                        
                    }
                }
                sr.Close();
            }
            catch (FileNotFoundException)
            {
                _initProblems.Add("config file not found");
            }
            catch (DirectoryNotFoundException)
            {
                _initProblems.Add("directory not found");
            }
            
        }
    }
}
