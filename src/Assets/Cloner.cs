/*
 * Clone walks an object graph through Copy, carrying one map from each original to its copy, so a
 * reference reached twice, or in a cycle, gets a single copy and the recursion ends. Arrays are
 * shallow-cloned and then refilled element by element. Dictionaries are rebuilt by inserting their
 * entries. Every other object is shallow-copied with MemberwiseClone and then has its fields
 * replaced in place by copies. Values of a type that IsShared accepts are returned as they are.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

// Deep copy of configs: the copy shares nothing mutable with the original (lists, dictionaries,
// arrays and nested objects are copied; engine objects, delegates and strings are shared).
public static class Cloner
{
	/// <summary>
	/// DeclaredOnly because Copy visits each level of the type hierarchy itself, which reaches
	/// private fields of base classes without visiting any field twice.
	/// </summary>
	private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	/// <summary>
	/// MemberwiseClone is protected, so it is fetched by reflection to shallow-copy any object,
	/// boxed structs included.
	/// </summary>
	private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

	public static T Clone<T>(T original)
	{
		// The map compares by reference, so two distinct objects that count as Equal still get a
		// copy each.
		return (T)Copy(original, new Dictionary<object, object>(new ReferenceComparer()));
	}

	private static bool IsShared(Type type)
	{
		return type.IsPrimitive || type.IsEnum || type.IsPointer || type == typeof(string) || type == typeof(decimal)
			|| typeof(Type).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type)
			|| typeof(UnityEngine.Object).IsAssignableFrom(type);
	}

	private static object Copy(object original, Dictionary<object, object> copies)
	{
		if (original == null)
			return null;
		Type type = original.GetType();
		if (IsShared(type))
			return original;

		object copy;
		// Boxed structs skip the map: each box is a fresh object, so a lookup by reference would
		// not find it.
		if (!type.IsValueType && copies.TryGetValue(original, out copy))
			return copy;

		Array array = original as Array;
		if (array != null)
		{
			Array arrayCopy = (Array)array.Clone();
			// Registered before the elements are copied, so an element that refers back to the
			// array gets this copy.
			copies[original] = arrayCopy;
			if (!IsShared(type.GetElementType()))
			{
				int[] index = new int[array.Rank];
				// Turns the flat index i into one index per dimension, the last varying fastest:
				// in a 2x3 array with zero bounds, i = 4 gives index[1] = 4 % 3 = 1, then rest = 1
				// and index[0] = 1, so element [1,1].
				for (int i = 0; i < array.Length; i++)
				{
					int rest = i;
					for (int d = array.Rank - 1; d >= 0; d--)
					{
						int length = array.GetLength(d);
						index[d] = array.GetLowerBound(d) + rest % length;
						rest /= length;
					}
					arrayCopy.SetValue(Copy(array.GetValue(index), copies), index);
				}
			}
			return arrayCopy;
		}

		IDictionary dictionary = original as IDictionary;
		if (dictionary != null)
		{
			// Rebuilt entry by entry (keys kept as they are, so their hashes stay valid); fields added by subclasses are copied too.
			IDictionary dictionaryCopy = (IDictionary)Activator.CreateInstance(type, true);
			// Registered before the entries are copied, for cycles through the dictionary.
			copies[original] = dictionaryCopy;
			// Fields of framework types, including the dictionary's own storage, are skipped
			// because the entries are re-added below; only fields added by subclasses are copied.
			for (Type t = type; t != null && !IsFrameworkType(t); t = t.BaseType)
				CopyFields(t, original, dictionaryCopy, copies);
			foreach (DictionaryEntry entry in dictionary)
				dictionaryCopy[entry.Key] = Copy(entry.Value, copies);
			return dictionaryCopy;
		}

		copy = memberwiseClone.Invoke(original, null);
		// Struct copies are not registered, for the same reason they are not looked up.
		if (!type.IsValueType)
			copies[original] = copy;
		// from and to are the same shallow copy, so each field still holds the original's value,
		// which is swapped for its copy.
		for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			CopyFields(t, copy, copy, copies);
		return copy;
	}

	private static void CopyFields(Type declaring, object from, object to, Dictionary<object, object> copies)
	{
		foreach (FieldInfo field in declaring.GetFields(InstanceFields))
		{
			// After MemberwiseClone, shared fields already hold the right value. For a rebuilt
			// dictionary, where from differs from to, they must still be set.
			if (IsShared(field.FieldType) && from == to)
				continue;
			field.SetValue(to, Copy(field.GetValue(from), copies));
		}
	}

	private static bool IsFrameworkType(Type type)
	{
		return type.Assembly == typeof(object).Assembly || type.Assembly == typeof(Dictionary<,>).Assembly;
	}

	private class ReferenceComparer : IEqualityComparer<object>
	{
		public new bool Equals(object x, object y)
		{
			return ReferenceEquals(x, y);
		}

		public int GetHashCode(object obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
	}
}
