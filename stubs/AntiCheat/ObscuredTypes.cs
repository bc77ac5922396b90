// Replacement of the anti-cheat library's obscured value types (CodeStage.AntiCheat.ObscuredTypes), written for this project: plain values, no disguise.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		/// <summary>
		/// Unity does not serialize this private field (nor the matching fields of the other
		/// structs here), so a value set in the inspector or saved with a scene or prefab is lost
		/// here, unlike the library's types, which serialize their stored fields. No change to the
		/// value is reported to a cheat detector either, as the library's types do.
		/// </summary>
		int value;
		ObscuredInt(int v) { value = v; }
		public static implicit operator ObscuredInt(int v) { return new ObscuredInt(v); }
		public static implicit operator int(ObscuredInt o) { return o.value; }
		public static explicit operator uint(ObscuredInt o) { return (uint)o.value; }
		public static ObscuredInt operator ++(ObscuredInt o) { return o.value + 1; }
		public static ObscuredInt operator --(ObscuredInt o) { return o.value - 1; }
		public static bool operator ==(ObscuredInt a, ObscuredInt b) { return a.value == b.value; }
		public static bool operator !=(ObscuredInt a, ObscuredInt b) { return a.value != b.value; }
		public bool Equals(ObscuredInt o) { return value == o.value; }
		public override bool Equals(object o) { return o is ObscuredInt && Equals((ObscuredInt)o); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	[Serializable]
	public struct ObscuredLong : IEquatable<ObscuredLong>
	{
		long value;
		ObscuredLong(long v) { value = v; }
		public static implicit operator ObscuredLong(long v) { return new ObscuredLong(v); }
		public static implicit operator long(ObscuredLong o) { return o.value; }
		public static bool operator ==(ObscuredLong a, ObscuredLong b) { return a.value == b.value; }
		public static bool operator !=(ObscuredLong a, ObscuredLong b) { return a.value != b.value; }
		public bool Equals(ObscuredLong o) { return value == o.value; }
		public override bool Equals(object o) { return o is ObscuredLong && Equals((ObscuredLong)o); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	[Serializable]
	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		bool value;
		ObscuredBool(bool v) { value = v; }
		public static implicit operator ObscuredBool(bool v) { return new ObscuredBool(v); }
		public static implicit operator bool(ObscuredBool o) { return o.value; }
		public static bool operator ==(ObscuredBool a, ObscuredBool b) { return a.value == b.value; }
		public static bool operator !=(ObscuredBool a, ObscuredBool b) { return a.value != b.value; }
		public bool Equals(ObscuredBool o) { return value == o.value; }
		public override bool Equals(object o) { return o is ObscuredBool && Equals((ObscuredBool)o); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	// The library's string is a reference type; here a value holding the string (default is null, as an unset field).
	[Serializable]
	public struct ObscuredString : IEquatable<ObscuredString>
	{
		string value;
		ObscuredString(string v) { value = v; }
		public static implicit operator ObscuredString(string v) { return new ObscuredString(v); }
		public static implicit operator string(ObscuredString o) { return o.value; }
		public static bool operator ==(ObscuredString a, ObscuredString b) { return a.value == b.value; }
		public static bool operator !=(ObscuredString a, ObscuredString b) { return a.value != b.value; }
		public bool Equals(ObscuredString o) { return value == o.value; }
		public override bool Equals(object o) { return o is ObscuredString && Equals((ObscuredString)o); }
		public override int GetHashCode() { return value == null ? 0 : value.GetHashCode(); }
		public override string ToString() { return value; }
	}
}
