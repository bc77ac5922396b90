// Stand-in for the realtime database client (Firebase.Database), written for this project: references, snapshots and transactions over the shared tree kept by NetStore.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Database
{
	public sealed class FirebaseDatabase
	{
		static readonly FirebaseDatabase instance = new FirebaseDatabase();

		public static FirebaseDatabase DefaultInstance { get { return instance; } }

		public DatabaseReference RootReference { get { return new DatabaseReference(string.Empty); } }
	}

	// The file work is done at the call and the task returned completed (or faulted), so a
	// ContinueWith attached on the frame loop runs on the loop, at a repeatable frame.
	public sealed class DatabaseReference
	{
		internal readonly string Path;

		internal DatabaseReference(string path)
		{
			Path = path;
		}

		public DatabaseReference Child(string path)
		{
			return new DatabaseReference(string.Join("/", NetStore.Split(Path + "/" + path)));
		}

		public DatabaseReference Push()
		{
			return Child(NetStore.PushKey());
		}

		public Task SetValueAsync(object value)
		{
			try
			{
				NetStore.WriteValue(Path, value);
				return Task.CompletedTask;
			}
			catch (Exception e)
			{
				return Task.FromException(e);
			}
		}

		public Task RemoveValueAsync()
		{
			return SetValueAsync(null);
		}

		public Task<DataSnapshot> GetValueAsync()
		{
			try
			{
				return Task.FromResult(new DataSnapshot(Path, NetStore.Read(Path)));
			}
			catch (Exception e)
			{
				return Task.FromException<DataSnapshot>(e);
			}
		}

		// Atomic across programs; an aborted transaction (or a handler that throws) faults the task.
		public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> handler)
		{
			try
			{
				// The handler runs once, against the value stored at this moment, while Firebase
				// may call it several times, first with its locally cached value (often null) and
				// again after each conflicting write.
				return Task.FromResult(new DataSnapshot(Path, NetStore.Transact(Path, handler)));
			}
			catch (Exception e)
			{
				return Task.FromException<DataSnapshot>(e);
			}
		}

		public event EventHandler<ValueChangedEventArgs> ValueChanged
		{
			add { NetStore.Watch(this, value); }
			remove { NetStore.Unwatch(Path, value); }
		}
	}

	public sealed class DataSnapshot
	{
		readonly string path;
		readonly object node;

		internal DataSnapshot(string path, object node)
		{
			this.path = path;
			this.node = node;
		}

		public string Key
		{
			get
			{
				string[] segs = NetStore.Split(path);
				return segs.Length == 0 ? null : segs[segs.Length - 1];
			}
		}

		public object Value { get { return NetStore.ToPlain(node); } }

		public bool Exists { get { return node != null; } }

		public long ChildrenCount { get { Node n = node as Node; return n == null ? 0 : n.Count; } }

		public IEnumerable<DataSnapshot> Children
		{
			get
			{
				List<DataSnapshot> list = new List<DataSnapshot>();
				Node n = node as Node;
				if (n != null)
				{
					foreach (KeyValuePair<string, object> kv in n)
					{
						list.Add(new DataSnapshot(path + "/" + kv.Key, kv.Value));
					}
				}
				return list;
			}
		}

		public DataSnapshot Child(string childPath)
		{
			return new DataSnapshot(path + "/" + childPath, NetStore.Get(node, NetStore.Split(childPath)));
		}

		public bool HasChild(string childPath)
		{
			return NetStore.Get(node, NetStore.Split(childPath)) != null;
		}
	}

	public sealed class MutableData
	{
		internal MutableData(object value)
		{
			Value = value;
		}

		public object Value { get; set; }
	}

	public sealed class TransactionResult
	{
		internal MutableData data;

		public static TransactionResult Success(MutableData data)
		{
			return new TransactionResult { data = data };
		}

		public static TransactionResult Abort()
		{
			return new TransactionResult();
		}
	}

	public sealed class DatabaseError
	{
		public string Message { get; internal set; }
	}

	public sealed class ValueChangedEventArgs : EventArgs
	{
		public DataSnapshot Snapshot { get; private set; }
		public DatabaseError DatabaseError { get; private set; }

		internal ValueChangedEventArgs(DataSnapshot snapshot, DatabaseError error)
		{
			Snapshot = snapshot;
			DatabaseError = error;
		}
	}
}
