/*
 * Checks for and fetches a newer release in the background as soon as it is constructed. The
 * worker thread reads a version list from the server and takes the highest version. If it beats
 * the current one, the thread downloads that version's file list and every listed file into a
 * folder under the temp directory. HasUpdate becomes true only after all of them are fetched. Web,
 * format and argument errors end the check silently with HasUpdate false, and StartUpdate then
 * runs the chosen local file if present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Diagnostics;

namespace PGui
{
    public class Updater
    {
        #region vars
        private bool _hasUpdate = false;
        private string _updateVersion;
        /// <summary>
        /// A single client, used only from the download thread.
        /// </summary>
        private WebClient _client = new WebClient();
        private Thread _downloadThread;
        private string _url;
        private string _rootPath;
        private string _versionFile;
        private string _currentVersion;
        private FileInfo _setupFile;
        #endregion

        #region properties
        public bool HasUpdate
        {
            get
            {
                return _hasUpdate;
            }
        }
        public string UpdateVersion
        {
            get
            {
                return _updateVersion;
            }
        }
        public FileInfo SetupFile
        {
            get
            {
                return _setupFile;
            }
        }
        #endregion

        #region constructors
        public Updater(string url, string rootPath, string versionFile, string currentVersion)
        {
            _url = url;
            _rootPath = rootPath;
            _versionFile = versionFile;
            _currentVersion = currentVersion;

            _downloadThread = new Thread(new ThreadStart(Download));
            _downloadThread.IsBackground = true; 
            _downloadThread.Start();
        }
        #endregion

        #region methods
        private void Download()
        {
            try
            {
                SortedList<string, string> versions = GetList(_versionFile);
                // Sentinel that any real version beats, since "-1" parses to -1 in GreaterThan.
                _updateVersion = "-1";
                foreach (string s in versions.Keys)
                {
                    if (GreaterThan(s, _updateVersion))
                        _updateVersion = s;
                }
                if (_updateVersion != "-1" && GreaterThan(_updateVersion, _currentVersion))
                {
                    // Each version entry's value is the path of its file list, and listed names
                    // are relative to that list's folder. E.g. "v2/files.txt" with entry
                    // "setup.exe" gives "v2/setup.exe".
                    SortedList<string, string> fileList = this.GetList(versions[_updateVersion]);
                    string path = this.GetPath(versions[_updateVersion]);
                    _setupFile = null;
                    foreach (string s in fileList.Keys)
                    {
                        string f = path + "/" + s;
                        this.DownloadFile(f);
                        // The setup file is the first listed name, in sorted key order, that maps
                        // to a local path. It is set even when DownloadFile skipped an existing
                        // file.
                        if (_setupFile == null)
                            _setupFile = GetLocalFile(f);
                    }
                    _hasUpdate = true;
                }
            }
            catch (Exception e) when (e is WebException || e is FormatException || e is ArgumentException)
            { }
        }

        /// <summary>
        /// Compares dot-separated integer parts left to right. Extra parts in a make it greater
        /// only if one is above zero, e.g. "1.2.1" beats "1.2" but "1.2.0" does not. Non-numeric
        /// parts throw FormatException, which Download catches.
        /// </summary>
        private bool GreaterThan(string a, string b)
        {
            char[] split = {'.'};
            string[] aParts = a.Split(split);
            string[] bParts = b.Split(split);
            for (int i = 0; i < Math.Min(aParts.Length, bParts.Length); i++)
            {
                int aPart = Int32.Parse(aParts[i]);
                int bPart = Int32.Parse(bParts[i]);
                if (aPart > bPart) return true;
                if (aPart < bPart) return false;
            }
            for (int i = bParts.Length; i < aParts.Length; i++)
                if (Int32.Parse(aParts[i]) > 0) return true;
            return false;
        }

        private string GetPath(string fileName)
        {
            // With no '/' the result is empty, and the caller then builds names with a leading
            // '/'.
            if (!fileName.Contains("/")) return "";
            return fileName.Substring(0, fileName.LastIndexOf("/"));
        }

        private Uri GetUri(string fileName)
        {
            return new Uri(_url + "/" + _rootPath + "/" + fileName);
        }
        private FileInfo GetLocalFile(string fileName)
        {
            // Resolves the name under the temp folder plus _rootPath and returns null if the full
            // path lands outside it, e.g. a name with "../" climbing out. Callers then skip that
            // file.
            string baseDir = Path.GetFullPath(Path.GetTempPath() + _rootPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            FileInfo file = new FileInfo(Path.GetTempPath() + _rootPath + "\\" + fileName);
            if (!file.FullName.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) return null;
            return file;
        }
        private SortedList<string, string> GetList(string fileName)
        {
            Uri u = GetUri(fileName);
            MemoryStream m = new MemoryStream(_client.DownloadData(u));
            StreamReader r = new StreamReader(m);
            SortedList<string, string> l = new SortedList<string, string>();
            while (!r.EndOfStream)
            {
                string line = r.ReadLine();
                // Lines are "key;value" pairs. Blank lines and those starting with ';' are
                // skipped, a key without a value maps to null, and a repeated key makes Add throw
                // ArgumentException.
                if (line == "" || line.StartsWith(";")) continue;
                int p = line.IndexOf(';');
                if (p == -1 || p == line.Length - 1)
                {
                    l.Add(p == -1 ? line : line.Substring(0, p), null);
                }
                else
                {
                    l.Add(line.Substring(0, p), line.Substring(p + 1));
                }
            }
            r.Close();
            m.Close();
            return l;
        }
        private void DownloadFile(string fileName)
        {
            Uri remoteFile = GetUri(fileName);
            FileInfo localFile = GetLocalFile(fileName);
            if (localFile == null) return;
            if (!localFile.Directory.Exists) localFile.Directory.Create();
            // Downloads under a ".part" name and renames afterwards, so a file with the final name
            // exists only once fully fetched. Leftover partial files are deleted, and files
            // already present are not fetched again.
            FileInfo localPartialFile = new FileInfo(localFile.FullName + ".part");
            if (localFile.Exists) { return; }
            if (localPartialFile.Exists) localPartialFile.Delete();
            _client.DownloadFile(remoteFile, localPartialFile.FullName);
            File.Move(localPartialFile.FullName, localFile.FullName);
        }

        public void StartUpdate()
        {
            // Does nothing until the background check has set HasUpdate and a setup file exists
            // locally.
            if (!HasUpdate) return;
            if (_setupFile == null) return;
            if (!_setupFile.Exists) return;
            Process.Start(_setupFile.FullName);
        }
        #endregion
    }
}
