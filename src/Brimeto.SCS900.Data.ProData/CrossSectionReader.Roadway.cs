using System.Collections.Generic;
using ProDataIPC = Brimeto.SCS900.ProData.IPC.Shared;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
namespace Brimeto.SCS900.Data.ProData;

internal partial class CrossSectionReader
{
    #region Open ProData
	/// <summary>
	/// Adds every node of a copy of the polyseg as a radius point, then each secant point. The loop
	/// ends at a node whose successor is 0.
	/// </summary>
	private void LoadTangentPoints(int polysegId, List<StationPoint> secant, ref ProRoadwayPolyline polyline)
	{    
        // convert from TM units to metres
        // add all the PI points:
		int polysegCopy = 0;
		P3EngVcAPI.TM_CopyPolyseg(polysegId, ref polysegCopy);
		int headNode = 0;
		int type = 0;
		P3EngVcAPI.TM_PolysegHead(polysegCopy, ref headNode, ref type);
		int previousNode = 0;
		int currentNode = headNode;
		while (currentNode != 0)
		{
			int nextPointIndex = 0;
			int xDes = 0, yDes = 0, xFil = 0, yFil = 0, type2 = 0, nextNode = 0;
			double nodeX = 0, nodeY = 0, nodeZ = 0, nodeStation = 0;

			P3EngVcAPI.TM_PolysegNode(currentNode, ref nextPointIndex, ref xDes, ref yDes, ref xFil,
				ref yFil, ref type2, ref previousNode, ref nextNode, ref nodeX,
				ref nodeY, ref nodeZ, ref nodeStation);

			nodeX = Document.TMUnitsToMeters(nodeX);
			nodeY = Document.TMUnitsToMeters(nodeY);
			nodeZ = Document.TMUnitsToMeters(nodeZ);
			polyline.AddTangentPt(new NLLocation(nodeX, nodeY, nodeZ),
				Document.TMUnitsToMeters(nodeStation),
				AlignmentPointType.ALIGNMENT_POINT_TYPE_RADIUS);
			previousNode = currentNode;
			currentNode = nextNode;
		}
		double x;
		double y;	
		double z;
		// Secant x and y are already in metres from the station lookup; their elevation and
		// station are still TM units and are converted here.
		foreach (StationPoint currentPoint in secant)
		{
			x = currentPoint.Point.x;
			y = currentPoint.Point.y;
			z = Document.TMUnitsToMeters(currentPoint.Point.z);
			polyline.AddTangentPt(new NLLocation(x, y, z),
				Document.TMUnitsToMeters(currentPoint.Station),
				AlignmentPointType.ALIGNMENT_POINT_TYPE_SECANT);
		}

		// The two sources are appended in separate runs, so the points are put in order only here.
		polyline.SortTangentPoints();
		P3EngVcAPI.TM_DeletePolyseg(polysegCopy);
	}

	/// <summary>
    /// Gets a RoadwayPolyline's polyline data from ProData using the file's 
	/// name and polyline id.
    /// </summary>
	public bool TryGetPolyline(int roadIndex, string roadName, int alignmentPolyseg, 
		int unusedPolyseg, double startStation, double endStation, 
		List<StationPoint> secant, out ProRoadwayPolyline polyline)
    {
		// Always returns true. Segments are added only when TMO_GetPolyline reports all were
		// retrieved, but tangent points are loaded either way.
		polyline = new ProRoadwayPolyline(Document, roadIndex, roadName);
		ProDataIPC.PRO_SEGMENT[] proSegs;    // Segments from the P3E API
	    bool allRetrieved = false;   // True if we have got all the data we want

		proSegs = new ProDataIPC.PRO_SEGMENT[] { new ProDataIPC.PRO_SEGMENT() };
														 
        P3EngVcAPI.TMO_GetPolyline((TMFormatUnits.LinearType)GlobalData.RoadContext.GetTMFormatUnitInt(),
			alignmentPolyseg, startStation, endStation, ref allRetrieved, ref proSegs);
        if (allRetrieved)
        {
			foreach(ProDataIPC.PRO_SEGMENT proSeg in proSegs)
            {
                // Adds the segment to the polyline being built
				polyline.AddSegment(new ProLineSegment(new ProPoint(Document, 
					new NLLocation(proSeg.Point1.X, proSeg.Point1.Y, proSeg.Point1.Z), 
					null, proSeg.Point1.Station), 
					new ProPoint(Document, new NLLocation(proSeg.Point2.X, proSeg.Point2.Y, 
						proSeg.Point2.Z), null, proSeg.Point2.Station)));
			} // of looping thru ProData Sub-Segments
        } // of we successfully got the individual segments

		LoadTangentPoints(alignmentPolyseg, secant, ref polyline);

		// Kept exactly as passed, with no unit conversion.
		polyline.StationOrigin = startStation;

		// Done
        return true;
    } // of CrossSectionReader.TryGetPolyline

	/// <summary>
    /// Scans back from the template's header index (horizontal or vertical, by the direction)
    /// for the first shape of the given type and returns its index.
    /// </summary>
	private bool TryFindShapeIndex(int shapeType, int designIndex, int nPage, int designStation,
		int nStation, int designDirection, byte[] pName, out int shapeIndex)
	{
		double elevation = 0;    // Elevation of this shape... unused
		int alignmentId = 0;     // Not used
		int nHorIndex = 0, nVerIndex = 0;    // For indexing into the template
		shapeIndex = 0;
        if (0 != P3EngVcAPI.TM_GetHeaderTemplate(designIndex,
			nPage, designStation, nStation,
			ref elevation, ref alignmentId, ref nHorIndex, ref nVerIndex, pName))
		// We were not able to get this one
		{
			return false;
		}

		// Direction 0 selects the horizontal shape count. A header count of 0 skips the search and
		// returns false. Shapes that cannot be read are passed over.
		int nIndex = (0 == designDirection) ? nHorIndex : nVerIndex;

		// Move the index back one to account for P3E indexing from 1
		// and us from 0
		for (nIndex -= 1; nIndex >= 0; nIndex--)
		{
			int templateId = 0;
			int shapeId = 0;
			int unused = -1;
			double value = 0;
			if (0 == P3EngVcAPI.TM_GetShapeinTemplate(designIndex, nPage, designStation, nStation,
				designDirection, nIndex, ref value, ref value, ref value, ref templateId, ref shapeId,
				ref unused, ref unused, ref unused, ref unused, ref unused,
				ref unused, ref unused, ref unused, ref unused, ref unused,
				ref unused, ref unused, ref unused, ref unused, ref unused))
			{
				// A shapeType of 0 also matches inactive or single-point shapes, since
				// GetShapeType returns 0 for them.
				if (GetShapeType(shapeId, templateId, ref pName) == shapeType)
				{
					shapeIndex = nIndex;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
    /// Returns the type of the shape at the index of the template
    /// </summary>
	private bool TryLoadShapeIndex(int designIndex, int nPage, int designStation, int nStation,
		int designDirection, int nIndex, ref byte[] pName, out int shapeType)
	{
		double elevation = 0;  // Elevation of this shape
		double offset = 0;     // Offset of this shape
		double station = 0;    // Station of this shape
		int unused = -1;
		int shapeId = 0;
		int templateId = 0;
		shapeType = 0;
		if (0 != P3EngVcAPI.TM_GetShapeinTemplate(designIndex, nPage, designStation, nStation,
			designDirection, nIndex, ref elevation, ref offset, ref station, ref templateId, ref shapeId,
			ref unused, ref unused, ref unused, ref unused, ref unused,
			ref unused, ref unused, ref unused, ref unused, ref unused,
			ref unused, ref unused, ref unused, ref unused, ref unused))
		{
			// We were not able to get this one
			return false;
		}

		// Can be -1 while still returning true, when the shape header cannot be read.
		shapeType = GetShapeType(shapeId, templateId, ref pName);
		return true;
	}

	/// <summary>
    /// Looks up the template position of a sit index and reads its header and shape.
    /// </summary>
	private bool TryGetSitIndex(int sitDesign, int sitIndex, int sitSide, ref byte[] pName,
		out int designIndex, out int nPage, out int designDirection, out int designStation,
		out int nStation, out int nIndex, out int shapeId, out int templateId, out int headerIndex)
	{
		// On failure every out value stays -1 except headerIndex, which stays 0. Failures after
		// the first call can leave the rest partly filled.
		designIndex = nPage = designDirection = designStation = nStation = nIndex = shapeId = templateId = -1;
		headerIndex = 0;
		if (sitDesign < 0 || sitIndex < 0)
		{
			return false;
		}

		if (0 != P3EngVcAPI.TM_GetSitIndexXdesign(sitDesign, sitIndex, sitSide, ref designIndex,
			ref nPage, ref designStation, ref nStation, ref designDirection, ref nIndex))
		{
			return false;
		}

		double elevation = 0;    // Not used
		int alignmentId = 0;     // Not used
		int nHorIndex = 0, nVerIndex = 0;
		if (0 != P3EngVcAPI.TM_GetHeaderTemplate(designIndex, nPage, designStation, nStation,
			ref elevation, ref alignmentId, ref nHorIndex, ref nVerIndex, pName))
		{
			// We were not able to get this one
			return false;
		}

		// Direction 0 takes the horizontal count, any other value the vertical one.
		headerIndex = (0 == designDirection) ? nHorIndex : nVerIndex;

		double shapeElevation = 0;
		double offset = 0;
		double station = 0;
		int unused = -1;
		if (0 != P3EngVcAPI.TM_GetShapeinTemplate(designIndex, nPage, designStation, nStation,
			designDirection, nIndex, ref shapeElevation, ref offset, ref station, ref templateId, ref shapeId,
			ref unused, ref unused, ref unused, ref unused, ref unused,
			ref unused, ref unused, ref unused, ref unused, ref unused,
			ref unused, ref unused, ref unused, ref unused, ref unused))
		{
			// We were not able to get this shape
			return false;
		}

		return true;
	}

	/// <summary>
    /// Returns the type (1 to 3) of an active shape with at least two points, 0 for
    /// any other shape, or -1 if the shape header could not be read.
    /// </summary>
	private int GetShapeType(int shapeId, int templateId, ref byte[] pName)
	{
		double offset = 0;    // Offset of this shape (not used)
		int unused = 0;
		int shapeType = 0;
		int active = 0;
		int pointCount = 0;
		int lastValue = 0;    // Not used
		if (0 != P3EngVcAPI.TM_GetShapeHeader(templateId, shapeId, ref offset,
			ref unused, ref unused, ref shapeType, ref unused, ref unused, ref unused,
			ref active, ref unused, ref unused, ref unused, ref unused,
			ref pointCount, ref lastValue, pName))
		{
			return -1;
		}

		if (0 == active || pointCount < 2)
		{
			return 0;
		}

		if (shapeType == 1 || shapeType == 2 || shapeType == 3)
		{
			return shapeType;
		}

		return 0;
	}
	#endregion
}
