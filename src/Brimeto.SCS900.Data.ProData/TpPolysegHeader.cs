/*
 * Wraps a native polyseg header pointer together with a managed copy of the header marshaled from
 * it. The copy is a snapshot, so SyncHeader must be called after native changes to see them.
 */
using System;

namespace Brimeto.SCS900.Data.ProData;

public class TpPolysegHeader
{
	protected IntPtr m_HeaderPtr;

	protected PolysegAPIConstants.POLYSEG_HEADER m_Header;

	public TpPolysegHeader()
	{
		m_Header = new PolysegAPIConstants.POLYSEG_HEADER();
	}

	public TpPolysegHeader(IntPtr headerPtr)
	{
		m_Header = new PolysegAPIConstants.POLYSEG_HEADER();
		P3EngVcAPI.TMO_MarshalPolysegHeader((int)headerPtr, out m_Header);
		m_HeaderPtr = headerPtr;
	}

	public void SyncHeader()
	{
		// A header made with the default constructor has a zero pointer, so syncing leaves its
		// empty copy as it is.
		if (m_HeaderPtr != IntPtr.Zero)
		{
			if (m_Header == null)
			{
				m_Header = new PolysegAPIConstants.POLYSEG_HEADER();
			}
			P3EngVcAPI.TMO_MarshalPolysegHeader((int)m_HeaderPtr, out m_Header);
		}
	}

	public static implicit operator IntPtr(TpPolysegHeader polysegHeader)
	{
		return polysegHeader.m_HeaderPtr;
	}

	public static implicit operator PolysegAPIConstants.POLYSEG_HEADER(TpPolysegHeader polysegHeader)
	{
		return polysegHeader.m_Header;
	}

	public PolysegAPIConstants.POLYSEG_HEADER GetHeader()
	{
		return m_Header;
	}
}
