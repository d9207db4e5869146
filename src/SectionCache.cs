using Brimeto.Notelib;
using Brimeto.SCS900.Data.ProData;

internal class SectionCache
{
	private class Entry
	{
		public ProXSection Section;
		public int Station;
		public double Offset;
		public int Kind;
		public Entry(ProXSection section, int station, double offset, int kind)
		{
			this.Section = section;
			this.Station = station;
			this.Offset = offset;
			this.Kind = kind;
		}
	}

	private Entry[] _entries;

	public SectionCache(int length)
	{
		_entries = new Entry[length]; // defaults to nulls
	}

	public ProXSection Find(int station, double offset, int kind)
	{
		Entry value = null;
		for (int ii = 0; ii < _entries.Length; ++ii)
		{
			Entry entry = _entries[ii];
			if (
				entry != null &&
				entry.Kind == kind &&
				entry.Station == station &&
				NLMath.IsSameDistance(entry.Offset, offset)
			)
			{
				value = entry;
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

	public void Insert(ProXSection xSection, int station, double offset, int kind)
	{
		Entry value = new Entry(xSection, station, offset, kind);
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
