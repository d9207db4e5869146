using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using SCS900DxfUnmanaged;

/// <summary>
/// Base for DXF shapes. The Scale factor multiplies every location converted from the native file.
/// </summary>
internal class DxfGeometryBase : SCS900Polyline
{
	readonly private double	m_dFactor;

	protected double	Scale		{ get { return m_dFactor; } }

	public	DxfGeometryBase(double dFactor)
	{
		m_dFactor = dFactor;
	}

	/// <summary>
	/// Converts a NativeDxfLocation to a Notelib NLLocation, replacing a zero or missing
	/// elevation with the Notelib missing value.
	/// </summary>
	public static NLLocation  ToNlLocation(NativeDxfLocation nativeLocIn)
	{
		double dX;
		double dY;
		double dZ;
		nativeLocIn.GetPosition(out dX, out dY, out dZ);
		// A real elevation of exactly 0 or -999 is also turned into the missing value, so such a
		// vertex loses its height.
		if (dZ == 0 || dZ == -999d || NLConstants.IsMissingValue(dZ)) 
		{
			dZ = NLConstants.MissingValue;
		}
		return (new NLLocation(dX, dY, dZ));
	}

}

internal class PolylineShape : DxfGeometryBase
{
	readonly private NativeDxfPLine	mDxfPLine;
	private bool				mDbBuilt = false;
	private bool				mChanged = false;

	public PolylineShape(NativeDxfPLine dxfPLine, double dFactor) : base (dFactor)
	{
		mDxfPLine = dxfPLine;
		SetName(mDxfPLine.GetName());
	}

	private void	BuildDB()
	{
		// The first vertex becomes the point of beginning, so at least one vertex is required.
		NLLocation loc = DxfGeometryBase.ToNlLocation(mDxfPLine.GetVertexWcsLoc(0)) * Scale;
		SetPOB(loc);

		int nVertices = mDxfPLine.GetVertexCount();
		int i;
		// A closed polyline gets a segment from the last vertex back to the first through the
		// modulo. With 4 vertices it has segments 0-1, 1-2, 2-3 and 3-0, and open it has only the
		// first three.
		for (i = 0; i < nVertices; i++) 
		{
			NLLocation loc1 = DxfGeometryBase.ToNlLocation(mDxfPLine.GetVertexWcsLoc(i)) * Scale;		
			int nNext;
		
			if ( ! mDxfPLine.IsClosed() ) 
				// open polyline - do not add the next segment for the last node
			{
				if ((i + 1) >= nVertices)
					break;
				nNext = i + 1;
			}
			else 
				nNext = (i + 1) % nVertices;
			NLLocation loc2 = DxfGeometryBase.ToNlLocation(mDxfPLine.GetVertexWcsLoc(nNext)) * Scale;

			// Check to see if it is a line or an arc.
			if (mDxfPLine.HasBulge(i))
			{
				// If the bulge cannot be converted into an arc, no segment is added for this
				// vertex.
				NativeDxfArc dxfArc = new NativeDxfArc();
				// Convert to an OCS arc and take its center as a Notelib NLLocation.
				if (mDxfPLine.GetBulgeAsOcsArc(i, dxfArc))
				{
				    NLLocation center = DxfGeometryBase.ToNlLocation( dxfArc.GetWcsCenter()) * Scale;
					NLLocation c;
					NLLocation s;
					NLLocation e;

					// Convert to notelib coords
					c = center;			// New Center
					s = loc1;			// New Start								
					e = loc2;			// New End

					// The sign of the bulge gives the arc direction.
					double dBulge = 0;
					mDxfPLine.GetBulge(out dBulge, i);

					// Make the segment.
					NLArcSegment dxfNLArc = new NLArcSegment(s, c, e, dBulge >= 0, false, 0 ,0);
					AddSegment(dxfNLArc);
				}
			}
			else	// Add a line.
			{
				// Can't have duplicate uncurved vertexes.
				if (loc1.IsEqual(loc2))
					continue;
				NLLineSegment dxfNLLine = new NLLineSegment(loc1, loc2, false, 0, 0);
				AddSegment(dxfNLLine);
			}
		}
		// Stations are assigned only once all segments exist.
		ReStation();
		mDbBuilt = true;
	}

	/// <summary>
	/// Segments are built lazily on the first read of _data or Boundary. mDbBuilt becomes true only
	/// when BuildDB finishes.
	/// </summary>
	private void	CheckChanged()
	{
		// Build the segments on first use; mChanged guards against re-entry while building
		if (!mDbBuilt && !mChanged)
		{
			mChanged = true;
			BuildDB();
			mChanged = false;
		}
	}

	override protected PolyRecordData _data
	{
		get 
		{
			CheckChanged();
			return base._data;
		}
	}

	public override NLBoundary Boundary
	{
		get
		{
			CheckChanged();
			return base.Boundary;
		}
	}

	public override bool IsSameObjectForSelection(IGCPolyline other)
	{
		PolylineShape pl = other as PolylineShape;

		// Two wrappers of the same native polyline, compared by its native pointer, count as one
		// object for selection.
		if (pl != null && NativeDxfPLine.getCPtr(((PolylineShape)other).mDxfPLine) == NativeDxfPLine.getCPtr(mDxfPLine))
			{
		    		return true;
			}
		return base.IsSameObjectForSelection(other);
	}
}

internal class ArcShape : DxfGeometryBase
{
	public	ArcShape(NativeDxfArc dxfArc, double dFactor) : base (dFactor)
	{
		NLLocation locCenter	= DxfGeometryBase.ToNlLocation( dxfArc.GetWcsCenter()) * Scale;
		NLLocation locStart		= DxfGeometryBase.ToNlLocation( dxfArc.GetWcsStartLocation()) * Scale;
		NLLocation locEnd		= DxfGeometryBase.ToNlLocation( dxfArc.GetWcsEndLocation()) * Scale;
		// DXF arcs run counter-clockwise from start to end, so ccw is always true here.
		NLArcSegment dxfNLArc = new NLArcSegment(locStart, locCenter, locEnd, true, false, 0 ,0);
	
		SetPOB(locStart); 
		SetName(dxfArc.GetName());
		AddSegment(dxfNLArc);
		ReStation();
	}
}

internal class CircleShape : DxfGeometryBase
{
	public CircleShape(NativeDxfCircle dxfCircle, double dFactor) : base (dFactor)
	{
		NLLocation locCenter	= DxfGeometryBase.ToNlLocation(dxfCircle.GetWcsCenter()) * Scale;
		double dRadius;
		dxfCircle.GetRadius(out dRadius);
		// The centre is already scaled, but the raw radius is not, so it is scaled here. The start
		// lies at angle 0 from the centre.
		NLLocation locStart		= locCenter.Traverse2D(0, dRadius * Scale);
		SetPOB(locStart);
		SetName(dxfCircle.GetName());
		// Start and end are the same point, which NLArcSegment.Sweep turns into a whole turn of
		// 2π.
		AddSegment(new NLArcSegment(locStart, locCenter, locStart, true, false, 0, 0));
		ReStation();
	}
}
