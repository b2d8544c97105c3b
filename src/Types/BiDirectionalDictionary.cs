using System.Collections.Generic;

namespace Shared.Client.Types
{
    /// <summary>
    /// A thread-safe one-to-one map between objects and string ids.
    /// </summary>
    public class BiDirectionalDictionary<T> where T : class
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, T> _objectsById = new Dictionary<string, T>();
        // Objects are matched by reference, so two equal but distinct objects keep their own ids.
        private readonly Dictionary<T, string> _idsByObject = new Dictionary<T, string>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Maps obj to id. An existing entry with the same id, and any earlier id of the same
        /// object, is replaced.
        /// </summary>
        public void AddObject(T obj, string id)
        {
            if (obj == null || id == null)
            {
                return;
            }

            lock (_lock)
            {
                if (_objectsById.TryGetValue(id, out var previousObject))
                {
                    _idsByObject.Remove(previousObject);
                }
                if (_idsByObject.TryGetValue(obj, out var previousId))
                {
                    _objectsById.Remove(previousId);
                }

                _objectsById[id] = obj;
                _idsByObject[obj] = id;
            }
        }

        public void DeleteObject(T obj)
        {
            if (obj == null)
            {
                return;
            }

            lock (_lock)
            {
                if (_idsByObject.TryGetValue(obj, out var id))
                {
                    _idsByObject.Remove(obj);
                    _objectsById.Remove(id);
                }
            }
        }

        /// <summary>
        /// Finds the object of an id; obj is null when the id is unknown.
        /// </summary>
        public bool GetObjectFromId(string id, out T obj)
        {
            obj = null;
            if (id == null)
            {
                return false;
            }

            lock (_lock)
            {
                return _objectsById.TryGetValue(id, out obj);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _objectsById.Clear();
                _idsByObject.Clear();
            }
        }
    }
}
