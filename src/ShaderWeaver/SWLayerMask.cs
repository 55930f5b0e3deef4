/*
 * Stores on/off flags as bits of one int. The string subclass maps each key's position in its list
 * to the bit at that position, so bit i belongs to strs[i].
 */
using System;
using System.Collections.Generic;

namespace ShaderWeaver
{
	[Serializable]
	public class SWLayerMask
	{
		public int mask;
		
		public SWLayerMask()
		{
			
		}
		
		protected bool Has(int digit)
		{
			return Get(digit) == 1;
		}

		protected int Get(int digit)
		{
			return (mask >> digit) & 1;
		}
		
		protected void Set(int digit, bool on)
		{
			//
			// 00101100101
			//          |
			// 10000000000
			//         &
			// 10101100101
			//
			
			if (on) mask = mask | (1 << digit); else mask = mask & ~(1 << digit);
		}
		
		protected void Remove(int digit)
		{
			// Removing a bit shifts every higher bit down one place and keeps the lower bits. For
			// example, mask 1011 with digit 1 gives A = 0101 & ...1110 = 0100 and B = 1011 & 0001
			// = 0001, so the result is 0101.
			int A = (mask >> 1) & (-1 << (digit));
			int B = mask & ((1 << digit) - 1);
			mask = A | B; 
		}
	}
	
	[Serializable]
	public class SWLayerMaskString : SWLayerMask
	{
		public List<string> strs = new List<string>();
		
		public SWLayerMaskString()
		{
			
		}
		
		public void AddKey(string key)
		{
			// Duplicate keys are ignored, so each key owns exactly one index and one bit.
			if (!strs.Contains(key)) strs.Add(key);
		}

		public void RemoveKey(string key)
		{
			int index = strs.IndexOf(key);
			// The bit is removed before the key, so the bits of later keys shift down in step with
			// their list indices.
			Remove(index);
			
			strs.Remove(key);
		}
		
		public bool Has(string key)
		{
			int index = strs.IndexOf(key);
			return Has(index);
		}
		
		public void Set(string key, bool on)
		{
			int index = strs.IndexOf(key);			
			Set(index, on);
		}
		
		public void Clear()
		{
			strs.Clear();
			mask = 0;
		}
	}
}
