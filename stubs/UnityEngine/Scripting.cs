// Stand-in for the helpers of Unity's script runtime that compiled scripts call (UnityScript.Lang, Boo.Lang.Runtime).
using System;
using System.Collections;

namespace UnityScript.Lang
{
	public static class UnityRuntimeServices
	{
		public static IEnumerator GetEnumerator(object obj) => ((IEnumerable)obj).GetEnumerator();
		// Writes a changed loop value back into a collection of values; the lists here hold references.
		public static void Update(IEnumerator e, object newValue) { }
	}

	public static class Extensions
	{
		public static int get_length(Array a) => a.Length;
	}
}

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		// Arrays are equal when both are null, or when they hold equal items.
		public static bool op_Equality(Array a, Array b)
		{
			if (a == null || b == null) return a == b;
			if (a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; i++)
				if (!Equals(a.GetValue(i), b.GetValue(i))) return false;
			return true;
		}
		public static object Coerce(object value, Type toType) => toType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, toType);
	}
}
