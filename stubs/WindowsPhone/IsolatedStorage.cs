// Stand-in for the Windows Phone platform: isolated storage as a folder of this machine (Root),
// phone paths with backslashes mapped onto it; settings persisted in a file of that folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageException : Exception
    {
        public IsolatedStorageException(string message) : base(message) { }
    }

    public sealed class IsolatedStorageFile : IDisposable
    {
        private static string _root = Environment.GetEnvironmentVariable("ISOLATED_STORAGE_ROOT") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "MediaDownloader", "IsolatedStore");

        /// <summary>The folder of this machine that holds the application's store.</summary>
        public static string Root
        {
            get { return _root; }
            set { _root = value; }
        }

        /// <summary>
        /// Creation times of the files this process created: the phone keeps a file's creation time
        /// when the file is overwritten and gives it a new, later one when it is made again.
        /// </summary>
        private static readonly Dictionary<string, DateTimeOffset> CreationTimes = new Dictionary<string, DateTimeOffset>();

        private static DateTimeOffset _lastCreation;

        internal static void NoteCreation(string full)
        {
            lock (CreationTimes)
            {
                DateTimeOffset now = DateTimeOffset.Now;
                _lastCreation = now > _lastCreation ? now : _lastCreation.AddTicks(1);
                CreationTimes[full] = _lastCreation;
            }
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            Directory.CreateDirectory(Root);
            return new IsolatedStorageFile();
        }

        /// <summary>The full path on this machine of a path in the store.</summary>
        public static string GetFullPath(string path)
        {
            string relative = (path ?? string.Empty).Replace('\\', '/').TrimStart('/');
            return Path.Combine(Root, relative);
        }

        public bool FileExists(string path)
        {
            return File.Exists(GetFullPath(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(GetFullPath(path));
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(GetFullPath(path));
        }

        public void DeleteFile(string path)
        {
            string full = GetFullPath(path);
            if (!File.Exists(full))
            {
                throw new IsolatedStorageException("Unable to delete file.");
            }
            File.Delete(full);
            lock (CreationTimes)
            {
                CreationTimes.Remove(full);
            }
        }

        public void CopyFile(string source, string destination, bool overwrite)
        {
            File.Copy(GetFullPath(source), GetFullPath(destination), overwrite);
        }

        public void MoveFile(string source, string destination)
        {
            File.Move(GetFullPath(source), GetFullPath(destination));
        }

        public DateTimeOffset GetCreationTime(string path)
        {
            string full = GetFullPath(path);
            lock (CreationTimes)
            {
                DateTimeOffset time;
                if (CreationTimes.TryGetValue(full, out time))
                {
                    return time;
                }
            }
            return File.GetCreationTime(full);
        }

        public string[] GetFileNames(string searchPattern)
        {
            string full = GetFullPath(searchPattern);
            string folder = Path.GetDirectoryName(full);
            string pattern = Path.GetFileName(full);
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }
            string[] found = Directory.GetFiles(folder, pattern);
            for (int i = 0; i < found.Length; i++)
            {
                found[i] = Path.GetFileName(found[i]);
            }
            return found;
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return new IsolatedStorageFileStream(path, mode, this);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return new IsolatedStorageFileStream(path, mode, access, this);
        }

        public IsolatedStorageFileStream CreateFile(string path)
        {
            return new IsolatedStorageFileStream(path, FileMode.Create, this);
        }

        /// <summary>
        /// This does nothing, so the store stays usable after Dispose, while the platform's store
        /// throws ObjectDisposedException on calls made after it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        public IsolatedStorageFileStream(string path, FileMode mode, IsolatedStorageFile isf)
            : this(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite, isf)
        {
        }

        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, IsolatedStorageFile isf)
            : this(path, mode, access, access == FileAccess.Read ? FileShare.Read : FileShare.None, isf)
        {
        }

        /// <summary>
        /// The isf argument is ignored: every stream maps its path onto the static Root, whatever
        /// store it was opened from.
        /// </summary>
        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, FileShare share, IsolatedStorageFile isf)
            : base(Open(path, mode), mode, access, share)
        {
        }

        private static string Open(string path, FileMode mode)
        {
            string full = IsolatedStorageFile.GetFullPath(path);
            if (mode != FileMode.Open && mode != FileMode.Truncate ? !Directory.Exists(Path.GetDirectoryName(full)) : !File.Exists(full))
            {
                throw new IsolatedStorageException("Operation not permitted on IsolatedStorageFileStream.");
            }
            if (mode != FileMode.Open && mode != FileMode.Truncate && !File.Exists(full))
            {
                IsolatedStorageFile.NoteCreation(full);
            }
            return full;
        }
    }

    /// <summary>
    /// The application's settings: a dictionary kept in the file __ApplicationSettings of the store,
    /// each value with its type, written by Save.
    /// </summary>
    public sealed class IsolatedStorageSettings : IDictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";

        private static readonly object Sync = new object();

        private static IsolatedStorageSettings _applicationSettings;

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private readonly string _root;

        private IsolatedStorageSettings(string root)
        {
            _root = root;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (Sync)
                {
                    // The platform keeps one lasting instance. Here a new one is loaded from the
                    // settings file whenever Root has changed, so values not yet saved under the
                    // old root are dropped.
                    if (_applicationSettings == null || _applicationSettings._root != IsolatedStorageFile.Root)
                    {
                        _applicationSettings = Load();
                    }
                    return _applicationSettings;
                }
            }
        }

        private class Entry
        {
            public string Type;
            public string Value;
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings(IsolatedStorageFile.Root);
            string path = IsolatedStorageFile.GetFullPath(FileName);
            if (File.Exists(path))
            {
                var entries = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path));
                foreach (var pair in entries)
                {
                    Type type = Type.GetType(pair.Value.Type);
                    if (type != null)
                    {
                        settings._values[pair.Key] = JsonConvert.DeserializeObject(pair.Value.Value, type);
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Only this call writes the file. The platform also saves the settings when the
        /// application closes, which this stub never does.
        /// </summary>
        public void Save()
        {
            var entries = new Dictionary<string, Entry>();
            lock (Sync)
            {
                foreach (var pair in _values)
                {
                    entries[pair.Key] = pair.Value == null ? new Entry { Type = typeof(object).FullName, Value = "null" }
                        : new Entry { Type = pair.Value.GetType().AssemblyQualifiedName, Value = JsonConvert.SerializeObject(pair.Value) };
                }
            }
            Directory.CreateDirectory(_root);
            File.WriteAllText(Path.Combine(_root, FileName), JsonConvert.SerializeObject(entries, Formatting.Indented));
        }

        public object this[string key]
        {
            get { lock (Sync) return _values[key]; }
            set { lock (Sync) _values[key] = value; }
        }

        public bool Contains(string key)
        {
            lock (Sync) return _values.ContainsKey(key);
        }

        public bool ContainsKey(string key)
        {
            return Contains(key);
        }

        public void Add(string key, object value)
        {
            lock (Sync) _values.Add(key, value);
        }

        public bool Remove(string key)
        {
            lock (Sync) return _values.Remove(key);
        }

        public void Clear()
        {
            lock (Sync) _values.Clear();
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            lock (Sync)
            {
                object found;
                if (_values.TryGetValue(key, out found))
                {
                    value = (T)found;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        bool IDictionary<string, object>.TryGetValue(string key, out object value)
        {
            return TryGetValue(key, out value);
        }

        public int Count
        {
            get { lock (Sync) return _values.Count; }
        }

        public ICollection<string> Keys
        {
            get { lock (Sync) return new List<string>(_values.Keys); }
        }

        public ICollection<object> Values
        {
            get { lock (Sync) return new List<object>(_values.Values); }
        }

        bool ICollection<KeyValuePair<string, object>>.IsReadOnly
        {
            get { return false; }
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
        {
            lock (Sync) return ((ICollection<KeyValuePair<string, object>>)_values).Contains(item);
        }

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            lock (Sync) ((ICollection<KeyValuePair<string, object>>)_values).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
        {
            return Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            lock (Sync) return new List<KeyValuePair<string, object>>(_values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
