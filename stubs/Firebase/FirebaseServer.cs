// Stand-in for the Firebase Realtime Database server (Firebase.Database): the JSON tree, seeded from
// stubs-data/firebase.json, and the registry of listeners, which it tells of every change on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Database
{
    public static class FirebaseServer
    {
        internal enum ListenerKind { Value, ChildAdded, ChildRemoved }

        private sealed class Listener
        {
            public Query Query;
            public string PathText, QueryText;
            public ListenerKind Kind;
            public Delegate Handler;
            public bool Active = true;
            public JToken Last;
            public List<KeyValuePair<string, JToken>> LastChildren;
        }

        private static readonly List<Listener> listeners = new List<Listener>();
        private static long pushCount;
        private static JToken root;

        internal static readonly IComparer<string> KeyOrder = Comparer<string>.Create(CompareKeys);

        static FirebaseServer()
        {
            Engine.OnReset(Reset);
            root = LoadSeed();
        }

        #region Host-facing

        /// <summary>A write made by another user or by the server: the listeners hear of it. Null or "null" deletes.</summary>
        public static void Write(string path, string json) => Set(Split(path), Parse(json));

        /// <summary>The raw JSON at the path, or null when nothing is there.</summary>
        public static string Read(string path) => Raw(Get(root, Split(path)), false);

        #endregion

        #region Tree

        private static JToken LoadSeed()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "stubs-data", "firebase.json");
            if (!File.Exists(file))
            {
                Debug.LogWarning("Firebase stand-in: no seed data at " + file + "; the database starts empty");
                return null;
            }
            return Parse(File.ReadAllText(file));
        }

        private static void Reset()
        {
            foreach (Listener l in listeners) l.Active = false;
            listeners.Clear();
            pushCount = 0;
            root = LoadSeed();
        }

        internal static string[] Split(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in segments)
                if (s.IndexOfAny(new[] { '.', '#', '$', '[', ']' }) >= 0)
                    throw new ArgumentException("Invalid path '" + path + "': keys cannot contain '.', '#', '$', '[' or ']'.");
            return segments;
        }

        internal static JToken Get(JToken node, string[] segments)
        {
            foreach (string s in segments)
            {
                if (!(node is JObject o)) return null;
                node = o[s];
            }
            return node;
        }

        internal static void Set(string[] segments, JToken value)
        {
            Put(segments, Normalize(value));
            Notify();
        }

        internal static void Update(string[] segments, IDictionary<string, object> update)
        {
            if (update == null) throw new ArgumentNullException(nameof(update));
            var writes = update.Select(pair => (segments.Concat(Split(pair.Key)).ToArray(), Normalize(ToToken(pair.Value)))).ToList();
            foreach (var (path, value) in writes) Put(path, value);
            Notify();
        }

        /// <summary>Puts a normalized value (null deletes) and drops the parents left empty.</summary>
        private static void Put(string[] segments, JToken value)
        {
            if (segments.Length == 0)
            {
                root = value;
                return;
            }
            if (!(root is JObject))
            {
                if (value == null) return;
                root = new JObject();
            }
            var chain = new List<JObject> { (JObject)root };
            for (int i = 0; i < segments.Length - 1; i++)
            {
                JObject parent = chain[i];
                if (!(parent[segments[i]] is JObject next))
                {
                    if (value == null) return;
                    next = new JObject();
                    parent[segments[i]] = next;
                }
                chain.Add(next);
            }
            string key = segments[segments.Length - 1];
            if (value == null) chain[chain.Count - 1].Remove(key);
            else chain[chain.Count - 1][key] = value;
            for (int i = chain.Count - 1; i >= 1 && chain[i].Count == 0; i--)
                chain[i - 1].Remove(segments[i - 1]);
            if (((JObject)root).Count == 0) root = null;
        }

        internal static JToken Parse(string json)
        {
            if (json == null) return null;
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                return JToken.ReadFrom(reader);
        }

        /// <summary>What the database keeps: no nulls, no empty objects, arrays as objects keyed "0", "1", ..., whole numbers as integers.</summary>
        internal static JToken Normalize(JToken token)
        {
            switch (token?.Type)
            {
                case null:
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Object:
                case JTokenType.Array:
                    var result = new JObject();
                    IEnumerable<(string, JToken)> items = token is JObject o
                        ? o.Properties().Select(p => (p.Name, p.Value))
                        : ((JArray)token).Select((item, i) => (i.ToString(CultureInfo.InvariantCulture), item));
                    foreach (var (key, item) in items)
                    {
                        if (key.Length == 0 || key.IndexOfAny(new[] { '/', '.', '#', '$', '[', ']' }) >= 0)
                            throw new ArgumentException("Invalid key '" + key + "' in a database value.");
                        JToken child = Normalize(item);
                        if (child != null) result[key] = child;
                    }
                    return result.Count == 0 ? null : result;
                case JTokenType.Integer:
                    object big = ((JValue)token).Value;
                    return big is System.Numerics.BigInteger b ? Normalize(new JValue((double)b)) : new JValue(Convert.ToInt64(big, CultureInfo.InvariantCulture));
                case JTokenType.Float:
                    double d = Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                    if (Math.Floor(d) == d && Math.Abs(d) < 9.2e18) return new JValue((long)d);
                    return new JValue(d);
                case JTokenType.Boolean:
                    return new JValue((bool)token);
                default:
                    return new JValue(token.ToString());
            }
        }

        /// <summary>A value given to SetValueAsync or UpdateChildrenAsync, as a JSON token.</summary>
        internal static JToken ToToken(object value)
        {
            switch (value)
            {
                case null: return null;
                case JToken t: return t.DeepClone();
                case string s: return new JValue(s);
                case bool b: return new JValue(b);
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                case ulong _: case float _: case double _: case decimal _:
                    return new JValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                // The real server puts in its own clock when the write reaches it; here the
                // timestamp is the local clock at the time of the call.
                case IDictionary dictionary when dictionary.Count == 1 && Equals(dictionary[".sv"], "timestamp"):
                    return new JValue(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                case IDictionary dictionary:
                    var obj = new JObject();
                    foreach (DictionaryEntry entry in dictionary) obj[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToToken(entry.Value) ?? JValue.CreateNull();
                    return obj;
                default:
                    throw new ArgumentException("Invalid database value of type " + value.GetType().Name + ": use a string, number, bool or dictionary.");
            }
        }

        /// <summary>As the Unity SDK gives values: objects as Dictionary&lt;string, object&gt;, integers as long.</summary>
        internal static object ToValue(JToken token, bool keepOrder = false)
        {
            switch (token)
            {
                case null:
                    return null;
                // Every object comes back as a dictionary here, even one keyed "0", "1", ...; the
                // Unity SDK gives such array-like children as a List<object> when most indices
                // from zero up to the largest key are present.
                case JObject o:
                    var props = keepOrder ? o.Properties().ToList() : o.Properties().OrderBy(p => p.Name, KeyOrder).ToList();
                    var dictionary = new Dictionary<string, object>();
                    foreach (JProperty p in props) dictionary[p.Name] = ToValue(p.Value);
                    return dictionary;
                case JValue v when v.Type == JTokenType.Integer:
                    return Convert.ToInt64(v.Value, CultureInfo.InvariantCulture);
                case JValue v when v.Type == JTokenType.Float:
                    return Convert.ToDouble(v.Value, CultureInfo.InvariantCulture);
                case JValue v:
                    return v.Value;
                default:
                    return token.ToString();
            }
        }

        internal static string Raw(JToken token, bool keepOrder) =>
            token == null ? null : JsonConvert.SerializeObject(ToValue(token, keepOrder), Formatting.None);

        /// <summary>Unique, and sorting after every key pushed before it: the time, then a count.</summary>
        internal static string PushKey() =>
            "-" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString("D13", CultureInfo.InvariantCulture) + (++pushCount).ToString("D6", CultureInfo.InvariantCulture);

        #endregion

        #region Queries

        /// <summary>Integer keys first, in number order, then the others in ordinal order.</summary>
        private static int CompareKeys(string a, string b)
        {
            bool ai = int.TryParse(a, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int an) && an.ToString(CultureInfo.InvariantCulture) == a;
            bool bi = int.TryParse(b, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int bn) && bn.ToString(CultureInfo.InvariantCulture) == b;
            if (ai && bi) return an.CompareTo(bn);
            if (ai != bi) return ai ? -1 : 1;
            return string.CompareOrdinal(a, b);
        }

        private static int Rank(JToken v)
        {
            switch (v?.Type)
            {
                case null: return 0;
                case JTokenType.Boolean: return (bool)v ? 2 : 1;
                case JTokenType.Integer:
                case JTokenType.Float: return 3;
                case JTokenType.String: return 4;
                default: return 5;
            }
        }

        /// <summary>Absent first, then false, true, numbers, strings and objects.</summary>
        private static int CompareValues(JToken a, JToken b)
        {
            int ra = Rank(a), rb = Rank(b);
            if (ra != rb) return ra.CompareTo(rb);
            if (ra == 3) return ((double)a).CompareTo((double)b);
            if (ra == 4) return string.CompareOrdinal((string)a, (string)b);
            return 0;
        }

        private static List<KeyValuePair<string, JToken>> Matching(Query q, JToken node)
        {
            if (!(node is JObject o)) return new List<KeyValuePair<string, JToken>>();
            IEnumerable<KeyValuePair<string, JToken>> children = o.Properties().Select(p => new KeyValuePair<string, JToken>(p.Name, p.Value));
            if (q.orderBy != null)
            {
                string[] by = Split(q.orderBy);
                children = children.OrderBy(c => Get(c.Value, by), Comparer<JToken>.Create(CompareValues)).ThenBy(c => c.Key, KeyOrder);
                if (q.equalTo != null) children = children.Where(c => Rank(Get(c.Value, by)) == Rank(q.equalTo) && CompareValues(Get(c.Value, by), q.equalTo) == 0);
            }
            else
            {
                children = children.OrderBy(c => c.Key, KeyOrder);
                if (q.equalTo != null) children = children.Where(c => c.Key == q.equalTo.ToString());
            }
            var result = children.ToList();
            if (q.limitToLast.HasValue && result.Count > q.limitToLast.Value)
                result = result.Skip(result.Count - q.limitToLast.Value).ToList();
            return result;
        }

        /// <summary>What a query sees now: the node itself, or an object of its matching children in query order.</summary>
        private static JToken View(Query q)
        {
            JToken node = Get(root, q.segments);
            if (!q.Filtered) return node?.DeepClone();
            var view = new JObject();
            foreach (var c in Matching(q, node)) view[c.Key] = c.Value.DeepClone();
            return view.Count == 0 ? null : view;
        }

        internal static DataSnapshot Snapshot(Query q) => new DataSnapshot(q.segments, View(q), q.Filtered);

        #endregion

        #region Listeners

        internal static void AddListener(Query q, ListenerKind kind, Delegate handler)
        {
            if (handler == null) return;
            var l = new Listener { Query = q, PathText = q.PathText, QueryText = q.QueryText, Kind = kind, Handler = handler };
            listeners.Add(l);
            if (kind == ListenerKind.Value)
            {
                l.Last = View(q);
                RaiseValue(l, l.Last);
            }
            else
            {
                l.LastChildren = Children(q);
                if (kind == ListenerKind.ChildAdded)
                    foreach (var child in l.LastChildren) RaiseChild(l, child);
            }
        }

        internal static void RemoveListener(Query q, ListenerKind kind, Delegate handler)
        {
            if (handler == null) return;
            string path = q.PathText, query = q.QueryText;
            Listener l = listeners.LastOrDefault(x => x.Kind == kind && x.PathText == path && x.QueryText == query && x.Handler.Equals(handler));
            if (l == null) return;
            l.Active = false;
            listeners.Remove(l);
        }

        private static List<KeyValuePair<string, JToken>> Children(Query q) =>
            Matching(q, Get(root, q.segments)).Select(c => new KeyValuePair<string, JToken>(c.Key, c.Value.DeepClone())).ToList();

        /// <summary>After each write: tells every listener whose view the write altered.</summary>
        private static void Notify()
        {
            foreach (Listener l in listeners.ToList())
            {
                if (l.Kind == ListenerKind.Value)
                {
                    JToken now = View(l.Query);
                    if (JToken.DeepEquals(now, l.Last)) continue;
                    l.Last = now;
                    RaiseValue(l, now);
                    continue;
                }
                List<KeyValuePair<string, JToken>> current = Children(l.Query);
                if (l.Kind == ListenerKind.ChildAdded)
                {
                    foreach (var added in current.Where(c => !l.LastChildren.Any(n => n.Key == c.Key)))
                        RaiseChild(l, added);
                }
                else
                {
                    foreach (var gone in l.LastChildren.Where(c => !current.Any(n => n.Key == c.Key)))
                        RaiseChild(l, gone);
                }
                l.LastChildren = current;
            }
        }

        private static void RaiseValue(Listener l, JToken value)
        {
            var args = new ValueChangedEventArgs(new DataSnapshot(l.Query.segments, value?.DeepClone(), l.Query.Filtered));
            Engine.Post(() =>
            {
                if (l.Active) ((EventHandler<ValueChangedEventArgs>)l.Handler)(l.Query, args);
            });
        }

        private static void RaiseChild(Listener l, KeyValuePair<string, JToken> child)
        {
            var snapshot = new DataSnapshot(l.Query.segments.Append(child.Key).ToArray(), child.Value.DeepClone());
            var args = new ChildChangedEventArgs(snapshot);
            Engine.Post(() =>
            {
                if (l.Active) ((EventHandler<ChildChangedEventArgs>)l.Handler)(l.Query, args);
            });
        }

        #endregion
    }
}
