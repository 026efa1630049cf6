/*
 * Remembers window location and size for each project file, in an XML file holding an array of
 * WindowPos. Entries are looked up by full path, falling back to the file name alone. The file is
 * reread on every Load and Save, so the in-memory lists act only as a cache of it.
 */
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System;

namespace PGui {
	[Serializable]
	public class WindowPos {
		public WindowPos() {}
		public string FullName;
		/// <summary>
		/// Because these are public fields of struct type, Load can clamp Location.X and Size.Width
		/// in place. Those assignments would not compile if these were properties.
		/// </summary>
		public Point Location;
		public Size Size;
	}



	public class WindowPosList {
		private SortedList<string, WindowPos> _windowPosList = new SortedList<string,WindowPos>();
		/// <summary>
		/// Keyed by file name only, and used by Load when the full path is not found.
		/// </summary>
		private SortedList<string, WindowPos> _windowPosLazyList = new SortedList<string,WindowPos>();
		private FileInfo _windowPosFile;
		private XmlSerializer _serializer = new XmlSerializer(typeof(WindowPos[]));

		public WindowPosList(FileInfo windowPosFile) {
			_windowPosFile = windowPosFile;
			LoadFromDisk();
		}

		private void LoadFromDisk() {
			_windowPosFile.Refresh();
			if (_windowPosFile.Exists) {
				_windowPosList.Clear();
				_windowPosLazyList.Clear();
				FileStream stream = new FileStream(_windowPosFile.FullName, FileMode.OpenOrCreate);
				try {
					// A malformed file is not treated as an error: the lists keep only the entries
					// added before the failure.
					WindowPos[] arr = (WindowPos[]) _serializer.Deserialize(stream);
					foreach (WindowPos w in arr) {
						try {
							// When keys are duplicated the first entry wins, and later ones are
							// skipped.
							_windowPosList.Add(w.FullName, w);
						} catch (ArgumentException) {}
						FileInfo f = new FileInfo(w.FullName);
						try {
							_windowPosLazyList.Add(f.Name, w);
						} catch (ArgumentException) {}
					}
				} catch (SerializationException) {
				} catch (InvalidOperationException) {}
				stream.Close();
			}
		}

		private void SaveToDisk() {
			if (!_windowPosFile.Directory.Exists) Directory.CreateDirectory(_windowPosFile.Directory.FullName);
			FileStream stream = new FileStream(_windowPosFile.FullName, FileMode.Create);
			WindowPos[] arr = new WindowPos[_windowPosList.Values.Count];
			_windowPosList.Values.CopyTo(arr, 0);
			_serializer.Serialize(stream, arr);
			stream.Close();
		}

		public void Save(FileInfo projectFile, Point location, Size size) {
			LoadFromDisk();

			WindowPos w;
			if (!_windowPosList.TryGetValue(projectFile.FullName, out w)) {
					w = new WindowPos();
					_windowPosList.Add(projectFile.FullName, w); 
			}
			w.FullName = projectFile.FullName;
			w.Location = location;
			w.Size = size;
			// A position is written only when its location is non-negative and its size is
			// positive. Otherwise the change stays in memory until the next reload replaces the
			// lists.
			if (location.X >= 0 && location.Y >= 0 && size.Width > 0 && size.Height > 0) SaveToDisk();

			// The name-keyed entry is updated in memory only. It is rebuilt from the file's full
			// paths on the next load.
			if (!_windowPosLazyList.TryGetValue(projectFile.Name, out w)) {
					w = new WindowPos();
					_windowPosLazyList.Add(projectFile.Name, w);
			}
			w.FullName = projectFile.FullName;
			w.Location = location;
			w.Size = size;
		}

		public WindowPos Load(FileInfo projectFile){
			LoadFromDisk();

			WindowPos w = null;
			if (!_windowPosList.TryGetValue(projectFile.FullName, out w)) _windowPosLazyList.TryGetValue(projectFile.Name, out w);
			if (w == null) return null;
			
			// Negative values are repaired: the location goes to 0, the width to 800 and the
			// height to 300.
			if (w.Location.X < 0) w.Location.X = 0;
			if (w.Location.Y < 0) w.Location.Y = 0;
			if (w.Size.Width < 0) w.Size.Width = 800;
			if (w.Size.Height < 0) w.Size.Height = 300;
			
			return w;
		}


	}

	

	
	
}
