// Stands in for Firebase Realtime Database (Firebase.Database): a small working replacement that keeps
// the whole tree as JSON in a file in the app data folder. References, SetValue/RemoveValue, snapshots,
// and value and child listeners that fire when they are added and on each change, on the UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseDatabase : Java.Lang.Object
    {
        static readonly object gate = new object();
        static FirebaseDatabase instance;

        readonly string file;
        readonly JObject root;
        readonly List<Registration> registrations = new List<Registration>();

        FirebaseDatabase(string file)
        {
            this.file = file;
            root = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        public static FirebaseDatabase Instance
        {
            get
            {
                lock (gate)
                {
                    return instance ?? (instance = new FirebaseDatabase(DeviceServices.DataFile("firebase-database.json")));
                }
            }
        }

        /// <summary>
        /// Paths are only split on slashes and never checked here, whereas Firebase throws for a
        /// path containing ".", "#", "$", "[" or "]".
        /// </summary>
        public DatabaseReference GetReference(string path) => new DatabaseReference(this, Split(path));

        internal static string[] Split(string path) =>
            (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        JToken Find(string[] path)
        {
            JToken node = root;
            foreach (var key in path)
            {
                node = (node as JObject)?[key];
                if (node == null) return null;
            }
            return node;
        }

        internal void Write(string[] path, JToken value)
        {
            lock (gate)
            {
                if (path.Length == 0)
                {
                    root.RemoveAll();
                    if (value is JObject whole) foreach (var p in whole.Properties()) root[p.Name] = p.Value.DeepClone();
                }
                else if (value == null)
                {
                    var parent = Find(path.Take(path.Length - 1).ToArray()) as JObject;
                    parent?.Remove(path[path.Length - 1]);
                    // Firebase keeps no empty nodes: parents left without children go too.
                    for (int n = path.Length - 1; n > 0; n--)
                    {
                        var node = Find(path.Take(n).ToArray()) as JObject;
                        if (node == null || node.HasValues) break;
                        (Find(path.Take(n - 1).ToArray()) as JObject)?.Remove(path[n - 1]);
                    }
                }
                else
                {
                    JObject node = root;
                    for (int n = 0; n < path.Length - 1; n++)
                    {
                        if (!(node[path[n]] is JObject next))
                        {
                            next = new JObject();
                            node[path[n]] = next;
                        }
                        node = next;
                    }
                    node[path[path.Length - 1]] = value;
                }
                AndroidStandIn.Host.WriteFile(file, root.ToString(Formatting.Indented));
                foreach (var registration in registrations.ToList())
                    if (Related(registration.Path, path))
                        registration.Update(Find(registration.Path)?.DeepClone());
            }
        }

        static bool Related(string[] a, string[] b)
        {
            int n = Math.Min(a.Length, b.Length);
            for (int i = 0; i < n; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        internal void Add(Registration registration)
        {
            lock (gate)
            {
                registrations.Add(registration);
                registration.Start(Find(registration.Path)?.DeepClone());
            }
        }

        internal void Remove(string[] path, Java.Lang.Object listener)
        {
            lock (gate)
            {
                registrations.RemoveAll(r => r.Listener == listener && r.Path.SequenceEqual(path));
            }
        }

        /// A listener on one path, with the last state it was told of.
        internal class Registration
        {
            public string[] Path;
            public Java.Lang.Object Listener;
            JToken last;
            bool started;

            public void Start(JToken current)
            {
                started = true;
                last = current;
                var path = Path;
                if (Listener is IValueEventListener value)
                    PostValue(value, current);
                else if (Listener is IChildEventListener child)
                {
                    string previous = null;
                    foreach (var c in new DataSnapshot(path, current).ChildList())
                    {
                        var before = previous;
                        DeviceServices.Post(() => child.OnChildAdded(c, before));
                        previous = c.Key;
                    }
                }
            }

            public void Update(JToken current)
            {
                if (!started || JToken.DeepEquals(last, current)) return;
                var old = last;
                last = current;
                var path = Path;
                if (Listener is IValueEventListener value)
                    PostValue(value, current);
                else if (Listener is IChildEventListener child)
                {
                    var before = new DataSnapshot(path, old).ChildList().ToDictionary(c => c.Key);
                    string previous = null;
                    foreach (var c in new DataSnapshot(path, current).ChildList())
                    {
                        var prior = previous;
                        if (!before.TryGetValue(c.Key, out var was))
                            DeviceServices.Post(() => child.OnChildAdded(c, prior));
                        else if (!JToken.DeepEquals(was.Token, c.Token))
                            DeviceServices.Post(() => child.OnChildChanged(c, prior));
                        before.Remove(c.Key);
                        previous = c.Key;
                    }
                    foreach (var gone in before.Values)
                        DeviceServices.Post(() => child.OnChildRemoved(gone));
                }
            }

            void PostValue(IValueEventListener value, JToken current)
            {
                var snapshot = new DataSnapshot(Path, current);
                DeviceServices.Post(() => value.OnDataChange(snapshot));
            }
        }
    }

    public class DatabaseReference : Java.Lang.Object
    {
        readonly FirebaseDatabase database;
        readonly string[] path;

        internal DatabaseReference(FirebaseDatabase database, string[] path)
        {
            this.database = database;
            this.path = path;
        }

        public DatabaseReference Child(string pathString) =>
            new DatabaseReference(database, path.Concat(FirebaseDatabase.Split(pathString)).ToArray());

        public void SetValue(Java.Lang.Object value) => database.Write(path, DataSnapshot.ToJson(value));

        public void RemoveValue() => database.Write(path, null);

        public void AddValueEventListener(IValueEventListener listener) =>
            database.Add(new FirebaseDatabase.Registration { Path = path, Listener = (Java.Lang.Object)listener });

        public void AddChildEventListener(IChildEventListener listener) =>
            database.Add(new FirebaseDatabase.Registration { Path = path, Listener = (Java.Lang.Object)listener });

        public void RemoveEventListener(IValueEventListener listener) => database.Remove(path, listener as Java.Lang.Object);

        public void RemoveEventListener(IChildEventListener listener) => database.Remove(path, listener as Java.Lang.Object);

        /// <summary>
        /// This gives only the path, for example "/ticker/1", whereas Firebase's DatabaseReference
        /// gives the full database URL.
        /// </summary>
        public override string ToString() => "/" + string.Join("/", path);
    }

    public class DataSnapshot : Java.Lang.Object
    {
        readonly string[] path;
        internal readonly JToken Token;

        internal DataSnapshot(string[] path, JToken token)
        {
            this.path = path;
            Token = token;
        }

        public string Key => path.Length == 0 ? null : path[path.Length - 1];

        public long ChildrenCount => Token is JObject o ? o.Count : 0;

        /// Children in Firebase's key order: keys that are integers first, by value, then the rest by ordinal order.
        public Java.Lang.IIterable Children => new SnapshotIterable(ChildList().ToList());

        public Java.Lang.Object Value => ToJava(Token);

        /// <summary>
        /// The argument is ignored and the same value as Value is returned; in Firebase, true
        /// yields the export format, which carries priority information.
        /// </summary>
        public Java.Lang.Object GetValue(bool useExportFormat) => ToJava(Token);

        internal IEnumerable<DataSnapshot> ChildList()
        {
            if (!(Token is JObject o)) return Enumerable.Empty<DataSnapshot>();
            return o.Properties()
                .OrderBy(p => int.TryParse(p.Name, out _) ? 0 : 1)
                .ThenBy(p => int.TryParse(p.Name, out var i) ? i : 0)
                .ThenBy(p => p.Name, StringComparer.Ordinal)
                .Select(p => new DataSnapshot(path.Concat(new[] { p.Name }).ToArray(), p.Value))
                .ToList();
        }

        internal static JToken ToJson(Java.Lang.Object value)
        {
            switch (value)
            {
                case null: return null;
                case Java.Lang.Boolean b: return new JValue(b.BooleanValue());
                case Java.Lang.Integer i: return new JValue((long)i.IntValue());
                case Java.Lang.Long l: return new JValue(l.LongValue());
                case Java.Lang.Double d: return new JValue(d.DoubleValue());
                // Any other object, a Map or a plain Java object among them, is stored as its
                // ToString text, whereas Firebase SetValue writes a Map or an object's properties
                // as child nodes.
                default: return new JValue(value.ToString());
            }
        }

        static Java.Lang.Object ToJava(JToken token)
        {
            if (token == null) return null;
            switch (token.Type)
            {
                case JTokenType.Boolean: return new Java.Lang.Boolean((bool)token);
                // Firebase's GetValue gives every whole number as a Long, but this gives an
                // Integer when the value fits in 32 bits, for example 5 becomes Integer and
                // 5000000000 becomes Long.
                case JTokenType.Integer:
                    var whole = (long)token;
                    if (whole >= int.MinValue && whole <= int.MaxValue) return new Java.Lang.Integer((int)whole);
                    return new Java.Lang.Long(whole);
                case JTokenType.Float: return new Java.Lang.Double((double)token);
                case JTokenType.String: return new Java.Lang.String((string)token);
                // An object node comes back as its compact JSON text here, whereas Firebase gives
                // a Map of its children (or a List for array-like keys).
                default: return new Java.Lang.String(token.ToString(Formatting.None));
            }
        }

        public override string ToString() =>
            "DataSnapshot { key = " + Key + ", value = " + (Token?.ToString(Formatting.None) ?? "null") + " }";

        class SnapshotIterable : Java.Lang.Object, Java.Lang.IIterable
        {
            readonly List<DataSnapshot> items;
            public SnapshotIterable(List<DataSnapshot> items) { this.items = items; }
            public Java.Util.IIterator Iterator() => new SnapshotIterator(items);
        }

        class SnapshotIterator : Java.Lang.Object, Java.Util.IIterator
        {
            readonly List<DataSnapshot> items;
            int next;
            public SnapshotIterator(List<DataSnapshot> items) { this.items = items; }
            public bool HasNext => next < items.Count;
            public Java.Lang.Object Next() => items[next++];
        }
    }

    public interface IValueEventListener
    {
        void OnCancelled(DatabaseError error);
        void OnDataChange(DataSnapshot snapshot);
    }

    public interface IChildEventListener
    {
        void OnCancelled(DatabaseError error);
        void OnChildAdded(DataSnapshot snapshot, string previousChildName);
        void OnChildChanged(DataSnapshot snapshot, string previousChildName);
        void OnChildMoved(DataSnapshot snapshot, string previousChildName);
        void OnChildRemoved(DataSnapshot snapshot);
    }

    public class DatabaseError : Java.Lang.Object
    {
        public DatabaseError(int code, string message, string details)
        {
            Code = code;
            Message = message;
            Details = details;
        }

        public int Code { get; }
        public string Message { get; }
        public string Details { get; }
    }
}
