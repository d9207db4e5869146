/*
 * Holds a 3D point in meters with a point number, using -9.99E+29 as the marker for an undefined
 * coordinate. It can append itself as a node to a native polyseg after converting to engine units.
 */
#nullable disable
using System;
using static GeoAPI;

namespace Brimeto.SCS900.Data.ProData;

public class TpPoint : TpObject
{
	protected P3EngVcAPIContants.tmPOINT3D m_Point;

	protected int m_lPointNumber;

	protected string m_sPointNumber;

	/// <summary>
	/// All three coordinates start undefined, so IsValid is false until X and Y are set.
	/// </summary>
	public TpPoint()
	{
		m_Point.x = -9.99E+29;
		m_Point.y = -9.99E+29;
		m_Point.z = -9.99E+29;
		m_sPointNumber = string.Empty;
	}

	public TpPoint(TpPoint point)
	{
		m_Point = default(P3EngVcAPIContants.tmPOINT3D);
		m_Point.x = point.m_Point.x;
		m_Point.y = point.m_Point.y;
		m_Point.z = point.m_Point.z;
		m_lPointNumber = point.m_lPointNumber;
		m_sPointNumber = point.m_sPointNumber;
	}

	public TpPoint(DPT3D pt)
	{
		m_Point = default(P3EngVcAPIContants.tmPOINT3D);
		m_Point.x = pt.x;
		m_Point.y = pt.y;
		m_Point.z = pt.z;
		m_sPointNumber = string.Empty;
	}

	public TpPoint(double x, double y, double z)
	{
		m_Point = default(P3EngVcAPIContants.tmPOINT3D);
		m_Point.x = x;
		m_Point.y = y;
		m_Point.z = z;
		m_sPointNumber = string.Empty;
	}

	public TpPoint(double x, double y)
	{
		m_Point = default(P3EngVcAPIContants.tmPOINT3D);
		m_Point.x = x;
		m_Point.y = y;
		// z is marked undefined, so Is3D stays false for a point built from two coordinates.
		m_Point.z = -9.99E+29;
		m_sPointNumber = string.Empty;
	}

	public void SetX(double x)
	{
		m_Point.x = x;
	}

	public void SetY(double y)
	{
		m_Point.y = y;
	}

	public void SetZ(double z)
	{
		m_Point.z = z;
	}

	public double X()
	{
		return m_Point.x;
	}

	public double Y()
	{
		return m_Point.y;
	}

	public double Z()
	{
		return m_Point.z;
	}

	/// <summary>
	/// A point is valid once both X and Y differ from the undefined marker; Z is not checked here.
	/// </summary>
	public bool IsValid()
	{
		if (m_Point.x != -9.99E+29)
		{
			return m_Point.y != -9.99E+29;
		}
		return false;
	}

	public bool Is3D()
	{
		if (IsValid())
		{
			return m_Point.z != -9.99E+29;
		}
		return false;
	}

	/// <summary>
	/// Only X and Y are converted and passed, and the node is inserted after the header's last
	/// node. SyncHeader then re-reads the header so its last field reflects the new node. A null
	/// header does nothing.
	/// </summary>
	public void Append(TpPolysegHeader polySeg)
	{
		if (polySeg != null)
		{
			int rc = 0;
			DPT3D dptPoint = default(DPT3D);
			dptPoint.x = TpAPI.MetersToTpUnits(m_Point.x);
			dptPoint.y = TpAPI.MetersToTpUnits(m_Point.y);
			P3EngVcAPI.PSEG_InsertNodePolyseg((int)(nint)polySeg, ((PolysegAPIConstants.POLYSEG_HEADER)polySeg).last, 1, ref dptPoint, ref rc);
			polySeg.SyncHeader();
		}
	}

	/// <summary>
	/// Returns the stored meter values unconverted, unlike Append.
	/// </summary>
	public DPT2D ToDPT2D()
	{
		DPT2D result = default(DPT2D);
		result.x = m_Point.x;
		result.y = m_Point.y;
		return result;
	}

	public DPT3D ToDPT3D()
	{
		DPT3D result = default(DPT3D);
		result.x = m_Point.x;
		result.y = m_Point.y;
		result.z = m_Point.z;
		return result;
	}
}
