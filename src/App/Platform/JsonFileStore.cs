/*
 * Holds one JSON object in memory and mirrors it to a file. The constructor loads it, and each Set
 * or Clear rewrites the whole file under the same lock that guards reads. Set splits a key at its
 * first dot into section and property, while Get reads the key as a JSON path.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Shared.Client.App.Platform {
    /// <summary>
    /// A JSON object kept in one file; every change is written back at once. Only the owner may
    /// read the file.
    /// </summary>
    public class JsonFileStore {
        private readonly string _path;
        private readonly object _lock = new object();
        private JObject _values;

        public JsonFileStore(string path) {
            _path = path;
            // A missing file starts as an empty object, and text that is not a JSON object makes
            // JObject.Parse throw here.
            _values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public T Get<T>(string key, T defaultValue = default) {
            lock (_lock) {
                // As a JSON path, "a.b" finds b inside a, so a property whose own name holds a dot
                // can only be reached through Section.
                var value = _values.SelectToken(key);
                return value == null || value.Type == JTokenType.Null ? defaultValue : value.ToObject<T>();
            }
        }

        /// <summary>
        /// Sets a value; a key "section.name" sets name inside the object section. Null removes it.
        /// </summary>
        public void Set(string key, object value) {
            lock (_lock) {
                // The key "caCertificates.a.b" targets property "a.b" in section "caCertificates".
                var parts = key.Split(new[] { '.' }, 2);
                var target = _values;
                // A missing or non-object section is replaced by an empty object, even when the
                // call only removes.
                if (parts.Length == 2 && !(_values[parts[0]] is JObject)) {
                    _values[parts[0]] = new JObject();
                }
                if (parts.Length == 2) {
                    target = (JObject) _values[parts[0]];
                }
                if (value == null) {
                    target.Remove(parts[parts.Length - 1]);
                } else {
                    target[parts[parts.Length - 1]] = JToken.FromObject(value);
                }
                Save();
            }
        }

        public JObject Section(string name) {
            lock (_lock) {
                // Returns a deep copy, so callers may iterate it while the store changes. A
                // missing or non-object section gives an empty object.
                return (JObject) (_values[name] as JObject ?? new JObject()).DeepClone();
            }
        }

        public void Clear() {
            lock (_lock) {
                _values = new JObject();
                Save();
            }
        }

        private void Save() {
            // The folder may not exist yet on the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, _values.ToString());
            if (!OperatingSystem.IsWindows()) {
                // Restricts the file to owner read and write on non-Windows systems.
                File.SetUnixFileMode(_path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
        }
    }
}
