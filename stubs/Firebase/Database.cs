// Stand-in for the Firebase Realtime Database client (Firebase.Database): references, queries, snapshots
// and listener events over the in-memory server of FirebaseServer.cs. Writes apply at once; answers and
// events come on the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        private static readonly FirebaseDatabase instance = new FirebaseDatabase();

        private FirebaseDatabase() { }

        public static FirebaseDatabase DefaultInstance => instance;

        public DatabaseReference RootReference => new DatabaseReference(new string[0]);

        public DatabaseReference GetReference(string path) => new DatabaseReference(FirebaseServer.Split(path));
    }

    /// <summary>
    /// A location with an optional order, equality filter and limit. Listeners are kept by the server per
    /// location and query, so any Query object with the same location and query reaches the same ones.
    /// </summary>
    public class Query
    {
        internal readonly string[] segments;
        internal readonly string orderBy;
        internal readonly JToken equalTo;
        internal readonly int? limitToLast;

        internal Query(string[] segments, string orderBy, JToken equalTo, int? limitToLast)
        {
            this.segments = segments;
            this.orderBy = orderBy;
            this.equalTo = equalTo;
            this.limitToLast = limitToLast;
        }

        internal string PathText => string.Join("/", segments);
        internal bool Filtered => orderBy != null || equalTo != null || limitToLast.HasValue;
        internal string QueryText => (orderBy ?? "") + "|" + (equalTo?.ToString(Newtonsoft.Json.Formatting.None) ?? "") + "|" + limitToLast;

        public Query OrderByChild(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("OrderByChild needs a child path.");
            return new Query(segments, string.Join("/", FirebaseServer.Split(path)), equalTo, limitToLast);
        }

        public Query EqualTo(string value) => WithEqualTo(value == null ? null : new JValue(value));
        public Query EqualTo(double value) => WithEqualTo(FirebaseServer.Normalize(new JValue(value)));
        public Query EqualTo(bool value) => WithEqualTo(new JValue(value));

        public Query LimitToLast(int limit)
        {
            if (limit <= 0) throw new ArgumentException("The limit must be a positive number.");
            return new Query(segments, orderBy, equalTo, limit);
        }

        private Query WithEqualTo(JToken value) => new Query(segments, orderBy, value, limitToLast);

        public Task<DataSnapshot> GetValueAsync()
        {
            DataSnapshot snapshot = FirebaseServer.Snapshot(this);
            var answer = new TaskCompletionSource<DataSnapshot>();
            Engine.Post(() => answer.SetResult(snapshot));
            return answer.Task;
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add => FirebaseServer.AddListener(this, FirebaseServer.ListenerKind.Value, value);
            remove => FirebaseServer.RemoveListener(this, FirebaseServer.ListenerKind.Value, value);
        }

        public event EventHandler<ChildChangedEventArgs> ChildAdded
        {
            add => FirebaseServer.AddListener(this, FirebaseServer.ListenerKind.ChildAdded, value);
            remove => FirebaseServer.RemoveListener(this, FirebaseServer.ListenerKind.ChildAdded, value);
        }

        public event EventHandler<ChildChangedEventArgs> ChildRemoved
        {
            add => FirebaseServer.AddListener(this, FirebaseServer.ListenerKind.ChildRemoved, value);
            remove => FirebaseServer.RemoveListener(this, FirebaseServer.ListenerKind.ChildRemoved, value);
        }
    }

    public sealed class DatabaseReference : Query
    {
        internal DatabaseReference(string[] segments) : base(segments, null, null, null) { }

        public string Key => segments.Length == 0 ? null : segments[segments.Length - 1];

        public DatabaseReference Child(string path) => new DatabaseReference(segments.Concat(FirebaseServer.Split(path)).ToArray());

        /// <summary>A new child location whose key is unique and sorts after every key pushed before it.</summary>
        public DatabaseReference Push() => Child(FirebaseServer.PushKey());

        public Task SetValueAsync(object value) => Written(() => FirebaseServer.Set(segments, FirebaseServer.ToToken(value)));

        public Task SetRawJsonValueAsync(string json) => Written(() => FirebaseServer.Set(segments, FirebaseServer.Parse(json)));

        public Task UpdateChildrenAsync(IDictionary<string, object> update) => Written(() => FirebaseServer.Update(segments, update));

        public Task RemoveValueAsync() => Written(() => FirebaseServer.Set(segments, null));

        /// <summary>
        /// Runs the handler on the value stored when the answer is due and writes its result in the same
        /// step, so no other write comes between; a handler that throws writes nothing.
        /// </summary>
        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction)
        {
            var answer = new TaskCompletionSource<DataSnapshot>();
            Engine.Post(() =>
            {
                var data = new MutableData { Value = FirebaseServer.Snapshot(this).Value };
                try { transaction(data); }
                catch (Exception e) { answer.SetException(e); return; }
                FirebaseServer.Set(segments, FirebaseServer.ToToken(data.Value));
                answer.SetResult(FirebaseServer.Snapshot(this));
            });
            return answer.Task;
        }

        public override string ToString() => "/" + PathText;

        private static Task Written(Action write)
        {
            write();
            var answer = new TaskCompletionSource();
            Engine.Post(() => answer.SetResult());
            return answer.Task;
        }
    }

    public sealed class DataSnapshot
    {
        private readonly string[] segments;
        private readonly JToken token;
        private readonly bool queryOrder;

        internal DataSnapshot(string[] segments, JToken token, bool queryOrder = false)
        {
            this.segments = segments;
            this.token = token;
            this.queryOrder = queryOrder;
        }

        public string Key => segments.Length == 0 ? null : segments[segments.Length - 1];

        /// <summary>Null when absent; long, double, bool, string, Dictionary&lt;string, object&gt; or List&lt;object&gt;.</summary>
        public object Value => FirebaseServer.ToValue(token, queryOrder);

        /// <summary>In key order, or in the query's order for a snapshot of a query.</summary>
        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                if (!(token is JObject o)) return Enumerable.Empty<DataSnapshot>();
                IEnumerable<JProperty> props = queryOrder ? o.Properties() : o.Properties().OrderBy(p => p.Name, FirebaseServer.KeyOrder);
                return props.Select(p => new DataSnapshot(segments.Append(p.Name).ToArray(), p.Value)).ToList();
            }
        }

        /// <summary>The value as JSON, or null when absent.</summary>
        public string GetRawJsonValue() => FirebaseServer.Raw(token, queryOrder);

        public override string ToString() => "DataSnapshot { key = " + Key + ", value = " + GetRawJsonValue() + " }";
    }

    /// <summary>The in-memory database never fails, so events come without one.</summary>
    public sealed class DatabaseError
    {
        public string Message { get; }
    }

    public sealed class ValueChangedEventArgs : EventArgs
    {
        public DataSnapshot Snapshot { get; }
        public DatabaseError DatabaseError { get; }

        internal ValueChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }
    }

    public sealed class ChildChangedEventArgs : EventArgs
    {
        public DataSnapshot Snapshot { get; }
        public DatabaseError DatabaseError { get; }

        internal ChildChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }
    }

    public static class ServerValue
    {
        /// <summary>A placeholder the server replaces by its Unix time in milliseconds when it is written.</summary>
        public static readonly object Timestamp = new Dictionary<string, object> { { ".sv", "timestamp" } };
    }

    public sealed class MutableData
    {
        public object Value { get; set; }
    }

    public sealed class TransactionResult
    {
        public static TransactionResult Success(MutableData data) => new TransactionResult();
    }
}
