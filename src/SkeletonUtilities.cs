/*
 * Converts name-to-id tables to and from a string array in which each name sits at its id. The
 * cursor i advances past each table, so several tables can share one array.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BelmeZa
{
	public static class SkeletonUtilities
	{
		public static void Pack(string[] lookup, IDictionary<string, byte> data, ref int i)
 		{
			foreach (var pair in data) {
				lookup[i + pair.Value] = pair.Key;
			}
			i += data.Count;
		}

		public static void Pack16(string[] lookup, IDictionary<string, ushort> data, ref int i)
 		{
			foreach (var pair in data) {
				lookup[i + pair.Value] = pair.Key;
			}
			i += data.Count;
		}

		public static void Unpack(string[] lookup, out IDictionary<string, byte> data, ref int i, int offset = 0)
		{
			data = new Dictionary<string, byte>();
			byte id = 0;
			while (i < lookup.Length) {
				string name = lookup[i++];
				if (string.IsNullOrEmpty(name))  {
					return;
				}
				// Ids come from position counted from offset, not from stored values. A null or
				// empty entry ends the table, and checked throws OverflowException once an id
				// passes 255.
				data[name] = checked((byte)(id + offset));
				++id;
			}
		}

		public static void Unpack16(string[] lookup, out IDictionary<string, ushort> data, ref int i, int offset = 0)
		{
			data = new Dictionary<string, ushort>();
			ushort id = 0;
			while (i < lookup.Length) {
				string name = lookup[i++];
				if (string.IsNullOrEmpty(name))  {
					return;
				}
				data[name] = checked((ushort)(id + offset));
				++id;
			}
		}
	}
}
