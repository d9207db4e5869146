/*
 * Keeps a fixed number of cross sections keyed by hal, segment and station, ordered most recently
 * used first. A hit in Find moves that entry to slot zero, while Insert fills the first empty slot
 * and, once all slots are full, shifts everything back by one, dropping the last entry and placing
 * the new one in front.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Data.ProData;

internal class SectionCache
{
	private class Entry
	{
		public ProXSection Section;
		public int Hal;
		public double Station;
		public int Segment;
		public Entry(ProXSection section, int hal, double station, int segment)
		{
			this.Section = section;
			this.Hal = hal;
			this.Station = station;
			this.Segment = segment;
		}
	}

	private Entry[] _entries;

	public SectionCache(int length)
	{
		_entries = new Entry[length]; // defaults to nulls
	}

	public ProXSection Find(int hal, double station, int segment)
	{
		Entry value = null;
		for (int ii = 0; ii < _entries.Length; ++ii)
		{
			Entry entry = _entries[ii];
			if (
				entry != null &&
				entry.Segment == segment &&
				entry.Hal == hal &&
				NLMath.IsSameDistance(entry.Station, station)
			)
			{
				value = entry;
				// With entries [A,B,C], a hit on C gives [C,A,B].
				for (int jj = ii; jj > 0; --jj)
				{
					_entries[jj] = _entries[jj - 1];
				}
				_entries[0] = value;
				return value.Section;
			}
		}
		return null;
	}

	public void Clear()
	{
		for (int ii = 0; ii < _entries.Length; ++ii)
		{
			_entries[ii] = null;
		}
	}

	/// <summary>
	/// No check is made for an existing key, so a repeated insert leaves two entries with the same
	/// key.
	/// </summary>
	public void Insert(ProXSection xSection, int hal, double station, int segment)
	{
		Entry value = new Entry(xSection, hal, station, segment);
		for (int ii = 0; ii < _entries.Length; ++ii)
		{
			if (_entries[ii] == null)
			{
				_entries[ii] = value;
				return;
			}
		}

		for (int ii = _entries.Length - 1; ii > 0; --ii)
		{
			_entries[ii] = _entries[ii - 1];
		}
		_entries[0] = value;
	}
}
