/*
 * Holds a list of ProXSection items, exposing its count and index access that returns null when
 * out of range.
 */
using System.Collections.Generic;

namespace Brimeto.SCS900.Data. ProData
{
	public class ProXSections
	{
		public List<ProXSection> XSections { get; private set; }
		
		public int NumberOfXSections
		{
			get { return XSections.Count;  }
		}

		public ProXSection GetXSection( int i )
		{
			// An index outside 0 to count minus one gives null, not an exception; with three
			// items, i = 3 returns null.
			if( i < 0 || i >= NumberOfXSections )
				return null;
			return XSections[ i ];
		}

		public ProXSections( List< ProXSection > xSections )
		{
			XSections = xSections;
		}
	}
}
