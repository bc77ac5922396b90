// Stand-in for the realtime database's server (Firebase), written for this project: one JSON tree in a file of the shared network folder, locked across programs, with ordered push keys and a frame-driven change watcher.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using UnityEngine;

namespace Firebase.Database
{
	// Firebase's key order: keys that are 32-bit integers first (by value), then the rest by ordinal.
	internal sealed class KeyOrder : IComparer<string>
	{
		public static readonly KeyOrder Instance = new KeyOrder();

		public int Compare(string a, string b)
		{
			int x, y;
			bool ia = AsInt(a, out x), ib = AsInt(b, out y);
			if (ia && ib)
			{
				return x.CompareTo(y);
			}
			if (ia != ib)
			{
				return ia ? -1 : 1;
			}
			return string.CompareOrdinal(a, b);
		}

		static bool AsInt(string s, out int v)
		{
			return int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v) && v.ToString(CultureInfo.InvariantCulture) == s;
		}
	}

	// A node of the tree is null (absent), long, double, bool, string or a Node.
	internal sealed class Node : SortedDictionary<string, object>
	{
		public Node() : base(KeyOrder.Instance) { }
	}

	internal static class NetStore
	{
		internal const string DbFile = "database.json";
		internal const string AccountsFile = "accounts.json";
		static readonly object gate = new object();

		static string PathOf(string name)
		{
			return Path.Combine(HostSettings.NetPath, name);
		}

		// Runs work while holding the lock file of the network folder (exclusive across programs).
		internal static T Locked<T>(Func<T> work)
		{
			lock (gate)
			{
				Directory.CreateDirectory(HostSettings.NetPath);
				while (true)
				{
					FileStream lockFile;
					try
					{
						lockFile = new FileStream(PathOf("firebase.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
					}
					catch (IOException)
					{
						Thread.Sleep(2);
						continue;
					}
					using (lockFile)
					{
						return work();
					}
				}
			}
		}

		static byte[] ReadBytes(string name)
		{
			string path = PathOf(name);
			return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
		}

		internal static object Load(string name)
		{
			return Parse(ReadBytes(name));
		}

		// Written beside and renamed over, so a reader never sees half a file.
		internal static void Save(string name, object root)
		{
			string tmp = PathOf(name + "." + Environment.ProcessId + ".tmp");
			File.WriteAllBytes(tmp, Serialize(root, true));
			File.Move(tmp, PathOf(name), true);
		}

		static object Parse(byte[] bytes)
		{
			if (bytes.Length == 0)
			{
				return null;
			}
			using (JsonDocument doc = JsonDocument.Parse(bytes))
			{
				return FromJson(doc.RootElement);
			}
		}

		static object FromJson(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : Whole(e.GetDouble());
				case JsonValueKind.Object:
				case JsonValueKind.Array:
					Node node = new Node();
					int index = 0;
					if (e.ValueKind == JsonValueKind.Object)
					{
						foreach (JsonProperty p in e.EnumerateObject())
						{
							Put(node, p.Name, FromJson(p.Value));
						}
					}
					else
					{
						foreach (JsonElement item in e.EnumerateArray())
						{
							Put(node, (index++).ToString(CultureInfo.InvariantCulture), FromJson(item));
						}
					}
					return node.Count == 0 ? null : node;
				default: return null;
			}
		}

		static void Put(Node node, string key, object value)
		{
			if (value != null)
			{
				node[key] = value;
			}
		}

		static object Whole(double d)
		{
			return d == Math.Floor(d) && Math.Abs(d) < 9e18 ? (object)(long)d : d;
		}

		internal static byte[] Serialize(object node, bool indented)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(w, node);
				}
				return ms.ToArray();
			}
		}

		static void Write(Utf8JsonWriter w, object node)
		{
			if (node == null) w.WriteNullValue();
			else if (node is string) w.WriteStringValue((string)node);
			else if (node is bool) w.WriteBooleanValue((bool)node);
			else if (node is long) w.WriteNumberValue((long)node);
			else if (node is double) w.WriteNumberValue((double)node);
			else
			{
				w.WriteStartObject();
				foreach (KeyValuePair<string, object> kv in (Node)node)
				{
					w.WritePropertyName(kv.Key);
					Write(w, kv.Value);
				}
				w.WriteEndObject();
			}
		}

		// What a client hands in, as the tree keeps it; nulls and empty objects vanish.
		internal static object Normalize(object v)
		{
			if (v == null || v is string || v is bool)
			{
				return v;
			}
			if (v is int || v is long || v is short || v is sbyte || v is byte || v is uint || v is ushort || v is ulong)
			{
				return Convert.ToInt64(v, CultureInfo.InvariantCulture);
			}
			if (v is float || v is double || v is decimal)
			{
				return Whole(Convert.ToDouble(v, CultureInfo.InvariantCulture));
			}
			Node node = new Node();
			if (v is System.Collections.IDictionary)
			{
				foreach (System.Collections.DictionaryEntry de in (System.Collections.IDictionary)v)
				{
					Put(node, Convert.ToString(de.Key, CultureInfo.InvariantCulture), Normalize(de.Value));
				}
			}
			else if (v is System.Collections.IEnumerable)
			{
				int index = 0;
				foreach (object item in (System.Collections.IEnumerable)v)
				{
					Put(node, (index++).ToString(CultureInfo.InvariantCulture), Normalize(item));
				}
			}
			else
			{
				throw new ArgumentException("Invalid type for the database: " + v.GetType().FullName);
			}
			return node.Count == 0 ? null : node;
		}

		// What a client reads: a fresh Dictionary<string, object> per object, in key order.
		internal static object ToPlain(object node)
		{
			Node n = node as Node;
			if (n == null)
			{
				return node;
			}
			// Objects always come back as dictionaries, whereas Firebase turns an object whose
			// keys are all integers, covering over half of 0 up to the largest, into a
			// List<object>.
			Dictionary<string, object> d = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> kv in n)
			{
				d[kv.Key] = ToPlain(kv.Value);
			}
			return d;
		}

		internal static string[] Split(string path)
		{
			return path.Split('/', StringSplitOptions.RemoveEmptyEntries);
		}

		internal static object Get(object node, string[] segs)
		{
			foreach (string seg in segs)
			{
				Node n = node as Node;
				if (n == null || !n.TryGetValue(seg, out node))
				{
					return null;
				}
			}
			return node;
		}

		// Returns the new node at segs[from..]; empty parents are removed.
		static object Set(object node, string[] segs, int from, object value)
		{
			if (from == segs.Length)
			{
				return value;
			}
			Node n = node as Node ?? new Node();
			object child;
			n.TryGetValue(segs[from], out child);
			child = Set(child, segs, from + 1, value);
			if (child == null)
			{
				n.Remove(segs[from]);
			}
			else
			{
				n[segs[from]] = child;
			}
			return n.Count == 0 ? null : n;
		}

		internal static object Read(string path)
		{
			string[] segs = Split(path);
			if (segs.Length > 0 && segs[0] == ".info")
			{
				// Only serverTimeOffset is answered, and always with 0; every other .info path
				// reads as absent, whereas Firebase reports its measured clock skew and values
				// such as .info/connected.
				return segs.Length == 2 && segs[1] == "serverTimeOffset" ? (object)0L : null;
			}
			return Get(Load(DbFile), segs);
		}

		internal static void WriteValue(string path, object value)
		{
			object node = Normalize(value);
			Locked(() =>
			{
				Save(DbFile, Set(Load(DbFile), Split(path), 0, node));
				return true;
			});
			// Watchers see this write only at the next frame's poll, whereas Firebase raises
			// ValueChanged for a local write without waiting for the server.
			dirty = true;
		}

		internal static object Transact(string path, Func<MutableData, TransactionResult> handler)
		{
			string[] segs = Split(path);
			object committed = Locked(() =>
			{
				object root = Load(DbFile);
				MutableData data = new MutableData(ToPlain(Get(root, segs)));
				TransactionResult result = handler(data);
				if (result == null || result.data == null)
				{
					throw new InvalidOperationException("The transaction was aborted by its handler.");
				}
				object node = Normalize(result.data.Value);
				Save(DbFile, Set(root, segs, 0, node));
				return node;
			});
			dirty = true;
			return committed;
		}

		// Push keys: 8 chars of milliseconds, 4 of a counter within the same millisecond, 8 random.
		const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
		static long lastPushTime;
		static int pushCounter;

		internal static string PushKey()
		{
			long time;
			int counter;
			lock (gate)
			{
				time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				if (time <= lastPushTime)
				{
					time = lastPushTime;
					pushCounter++;
				}
				else
				{
					lastPushTime = time;
					pushCounter = 0;
				}
				counter = pushCounter;
			}
			char[] key = new char[20];
			for (int i = 7; i >= 0; i--, time >>= 6)
			{
				key[i] = PushChars[(int)(time & 63)];
			}
			// Firebase fills the last 12 characters randomly and increments them within one
			// millisecond; here 4 of them carry a counter and only 8 are random.
			for (int i = 11; i >= 8; i--, counter >>= 6)
			{
				key[i] = PushChars[counter & 63];
			}
			for (int i = 12; i < 20; i++)
			{
				key[i] = PushChars[System.Random.Shared.Next(64)];
			}
			return new string(key);
		}

		// ValueChanged: each handler gets the current value at the first poll after it was added,
		// then whenever the JSON under its path differs from what it was last given.
		sealed class Watcher
		{
			public DatabaseReference Ref;
			public EventHandler<ValueChangedEventArgs> Handler;
			public string Last;
		}

		static readonly List<Watcher> watchers = new List<Watcher>();
		static volatile bool dirty;
		static bool hooked;
		static int frame;
		static byte[] seen = new byte[0];

		internal static void Watch(DatabaseReference r, EventHandler<ValueChangedEventArgs> handler)
		{
			lock (watchers)
			{
				watchers.Add(new Watcher { Ref = r, Handler = handler });
				dirty = true;
				if (!hooked)
				{
					hooked = true;
					EngineLoop.FrameUpdate += Poll;
				}
			}
		}

		internal static void Unwatch(string path, EventHandler<ValueChangedEventArgs> handler)
		{
			lock (watchers)
			{
				int i = watchers.FindIndex(w => w.Ref.Path == path && w.Handler == handler);
				if (i >= 0)
				{
					watchers.RemoveAt(i);
				}
			}
		}

		// Every frame after a write or a new handler from this program, else every third frame.
		static void Poll()
		{
			Watcher[] list;
			lock (watchers)
			{
				list = watchers.ToArray();
			}
			frame++;
			if (list.Length == 0 || (!dirty && frame % 3 != 0))
			{
				return;
			}
			dirty = false;
			byte[] bytes = ReadBytes(DbFile);
			bool pending = Array.Exists(list, w => w.Last == null);
			if (!pending && bytes.AsSpan().SequenceEqual(seen))
			{
				return;
			}
			seen = bytes;
			object root = Parse(bytes);
			foreach (Watcher w in list)
			{
				lock (watchers)
				{
					if (!watchers.Contains(w))
					{
						continue;
					}
				}
				object node = Get(root, Split(w.Ref.Path));
				string json = Encoding.UTF8.GetString(Serialize(node, false));
				if (json == w.Last)
				{
					continue;
				}
				w.Last = json;
				try
				{
					w.Handler(w.Ref, new ValueChangedEventArgs(new DataSnapshot(w.Ref.Path, node), null));
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
			}
		}
	}
}
