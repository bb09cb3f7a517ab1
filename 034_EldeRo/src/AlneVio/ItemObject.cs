/*
 * Pairs a string key with any value. ToString and the hash code come from the key alone.
 */
using System;

namespace AlneVio
{
	public class ItemObject
	{
		private string key;
		private Object valueOfKey;

		public ItemObject(string key, Object valueOfKey)
		{
			this.key = key;
			this.valueOfKey = valueOfKey;
		}

		/// <summary>
		/// Sets both key and value to empty strings, so neither is null.
		/// </summary>
		public ItemObject()
		{
			this.key = string.Empty;
			this.valueOfKey = string.Empty;
		}

		public override string ToString()
		{
			return this.key;
		}

		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		public string Key
		{
			get { return key; }
			set { key = value; }
		}

		public Object ValueOfKey
		{
			get { return valueOfKey; }
			set { valueOfKey = value; }
		}
	}
}
