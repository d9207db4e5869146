using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Data.ProData
{
/// <summary>
/// Wraps an engine polyseg through m_PolysegHeader; null means no polyseg. m_lRecord is the
/// database record written by StoreAsHAL and is unrelated to the header.
/// </summary>
public class TpPolyseg : TpObject
{
  // Member Variables
  protected TpPolysegHeader m_PolysegHeader = null;
  protected int m_lRecord = -1;
  
  // These are the supported constructors
  
  public TpPolyseg()
  {
    m_lRecord = -1;
  }
  
  public TpPolyseg(TpPolysegHeader header)
  {
    m_PolysegHeader = header;
    m_lRecord = -1;
  }

  // Get a header structure

  public TpPolysegHeader GetHeader()
  {
    // The empty header is not stored, so m_PolysegHeader stays null.
    return m_PolysegHeader ?? new TpPolysegHeader();
  }
  

  /// <summary>
  /// Initializes this instance.
  /// </summary>
  public void Init()
  {
    // Within this class Init runs only when m_PolysegHeader is null, directly or right after
    // Reset.
    IntPtr p = IntPtr.Zero;

    if (m_PolysegHeader != null)
      p = (IntPtr)m_PolysegHeader;

    // The explicit IntPtr-to-int conversion throws OverflowException if the pointer does not fit
    // in 32 bits.
    int nPolyseg = (int)p;
    P3EngVcAPI.TM_NewPolyseg(ref nPolyseg);
    p = (IntPtr)nPolyseg;
    m_PolysegHeader = new TpPolysegHeader(p);
  }

  /// <summary>
  /// Clears this instance.
  /// </summary>
  public void Clear()
  {
    Reset();
  }

  /// <summary>
  /// Gets the RDS record of the polyseg.
  /// </summary>
  /// <returns></returns>
  public int GetRecord()
  {
    return m_lRecord;
  }

  /// <summary>
  /// Gets the total number of nodes in the polyseg
  /// </summary>
  /// <returns></returns>
  public int NumberOfNodes()
  {
    // 0 when no polyseg exists.
    return m_PolysegHeader != null ? m_PolysegHeader.GetHeader().n : 0;
  }

  /// <summary>
  /// Sets the beginning station.
  /// </summary>
  /// <param name="dBegStation">The dBeg station.</param>
  public bool SetBeginStation(double dBegStation)
  {
    // Check to make sure the polyseg exists
    if (m_PolysegHeader == null)
      return false;
    else
    {
      double nStationFirst = NLConstants.MissingValue;
      // The station is passed in engine units. A MissingValue result counts as failure even on a
      // normal return; on success the engine has changed the header, hence the resync below.
      int nRet = P3EngVcAPI.TM_StationPolyseg(TpAPI.MetersToTpUnits(dBegStation), (int)(IntPtr)m_PolysegHeader, ref nStationFirst);
      if (nRet != (int)ReturnCode.NormalReturn)
        return false;

      if (nStationFirst == NLConstants.MissingValue)
        return false;

      // Cause a resync of the polyseg header structure
      m_PolysegHeader.SyncHeader();
      return true;
    }
  }

  /// <summary>
  /// Gets the end station.
  /// </summary>
  /// <returns></returns>
  public double GetEndStation()
  {
    // Check to make sure the polyseg exists
    if (m_PolysegHeader != null && m_PolysegHeader.GetHeader().last != 0)
    {
      PolysegAPIConstants.POLYSEG_NODE polysegNode = new PolysegAPIConstants.POLYSEG_NODE();

      // Get the end station from the last header of the polyseg
      P3EngVcAPI.TMO_MarshalPolysegNode(m_PolysegHeader.GetHeader().last, out polysegNode);
      return TpAPI.TpUnitsToMeters(polysegNode.station);
    }
    else
      // Return invalid station because there is no polyseg
      return NLConstants.MissingValue;
  }

	/// <summary>
	/// Gets the last node.
	/// </summary>
	/// <param name="pt">The pt.</param>
	/// <returns></returns>
	public bool GetLastNode(ref TpPoint pt)
  {
    // Check to make sure the polyseg exists
    if (m_PolysegHeader == null || m_PolysegHeader.GetHeader().last == 0)
      return false;

		PolysegAPIConstants.POLYSEG_NODE polysegNode = new PolysegAPIConstants.POLYSEG_NODE();

		// Get the last node from the last header of the polyseg
		P3EngVcAPI.TMO_MarshalPolysegNode(m_PolysegHeader.GetHeader().last, out polysegNode);
		
		GeoAPI.DPT3D point = polysegNode.point;
		
		pt = new TpPoint();
		pt.SetX(TpAPI.TpUnitsToMeters(point.x));
		pt.SetY(TpAPI.TpUnitsToMeters(point.y));
		pt.SetZ(TpAPI.TpUnitsToMeters(point.z));
		return true;
	}

	/// <summary>
	/// Gets the last azimuth.
	/// </summary>
	/// <param name="begPt">The beg pt.</param>
	/// <returns></returns>
	public double GetLastAzimuth(GeoAPI.DPT2D begPt)
	{
	  // Calling this creates the polyseg if needed and, if it is empty, seeds it with begPt at z
	  // 0.
	  if (m_PolysegHeader == null)
	    Init();

	  double azimuth=NLConstants.MissingValue, gradient=0.0, lgstation=0.0;
	  GeoAPI.DPT3D p3D;
	  PolysegAPIConstants.POLYSEG_HEADER header;
	  int ip, rc;
	  
	  // If the polyseg has no nodes yet, insert the beginning point
	  if (m_PolysegHeader.GetHeader().last == 0)
	  {
		  // Insert new node
		  p3D = new GeoAPI.DPT3D();
		  p3D.x = TpAPI.MetersToTpUnits(begPt.x);
		  p3D.y = TpAPI.MetersToTpUnits(begPt.y);
		  p3D.z = 0.0;
		  rc = 0;
		  header = m_PolysegHeader.GetHeader();
		  P3EngVcAPI.PSEG_InsertPointPolyseg((int)(IntPtr)m_PolysegHeader, header.last, ref p3D, 1, 22, 0, 0, 0, "", ref rc);
		  
		  // Synch header
		  m_PolysegHeader.SyncHeader();
	  }

	  PolysegAPIConstants.POLYSEG_NODE polysegNode = new PolysegAPIConstants.POLYSEG_NODE();
	  P3EngVcAPI.TMO_MarshalPolysegNode(m_PolysegHeader.GetHeader().last, out polysegNode);

	  // With a single node there is no previous node and MissingValue is returned.
	  if (polysegNode.prev != 0)
	  {
		  header = m_PolysegHeader.GetHeader();
		  ip = header.last;
		  
		  // Get the azimuth at the last node looking backwards
		  P3EngVcAPI.PSEG_AzimuthRateOfPolyseg((int)(IntPtr)m_PolysegHeader, ip, -1, ref azimuth, ref gradient, ref lgstation);
		  
		  // Reverse the azimuth
		  azimuth = Notelib.NLMath.Mod360(azimuth + 180.0);
	  }

    // Return the current azimuth already computed
    return azimuth;   
	}

  /// <summary>
  /// Appends the point list.
  /// </summary>
  /// <param name="pointList">The point list.</param>
  public TpPolyseg Append(List<GeoAPI.DPT3D> pointList)
  {
    //
    // This function appends to the current polyseg
    //
    if (m_PolysegHeader == null)
      Init();

    // Appends after the current last node without resetting.
    CreatePolyseg(pointList, true);

    return this;
  }

  /// <summary>
  /// Creates the polyseg.
  /// </summary>
  /// <param name="pointList">The point list.</param>
  /// <param name="bAppendToExisting">if set to <c>true</c> [b append to existing].</param>
  public void CreatePolyseg(List<GeoAPI.DPT3D> pointList, bool bAppendToExisting)
  {
    // If we are not appending to a polyseg then we need 
    // to delete the polyseg and start over again
    if (bAppendToExisting == false)
    {
      Reset();
      Init();
    }

    foreach (GeoAPI.DPT3D point in pointList)
    {
      GeoAPI.DPT3D nextPoint = new GeoAPI.DPT3D();
      int rc = 0;

      // Synch the header
      PolysegAPIConstants.POLYSEG_HEADER header = m_PolysegHeader.GetHeader();

      // Set up next point
      nextPoint = point;

      // Insert next Point
      P3EngVcAPI.PSEG_InsertNodePolyseg((int)(IntPtr)m_PolysegHeader, header.last, 1, ref nextPoint, ref rc);

      // Update the header information since we modified it
      m_PolysegHeader = new TpPolysegHeader((IntPtr)m_PolysegHeader);
    }
  }

  /// <summary>
  /// Appends the specified point.
  /// </summary>
  /// <param name="point">The point.</param>
public TpPolyseg Append(TpPoint point)
  {
    if (m_PolysegHeader == null)
      Init();

    point.Append(m_PolysegHeader);

    return this;
  }

  /// <summary>
  /// Appends the specified line.
  /// </summary>
  /// <param name="line">The line.</param>
  public TpPolyseg Append(TpLine line)
  {
    if (m_PolysegHeader == null)
      Init();

    line.Append(m_PolysegHeader);

    return this;
  }

  /// <summary>
  /// Appends the specified curve.
  /// </summary>
  /// <param name="curve">The curve.</param>
  public TpPolyseg Append(TpCurve curve)
  {
    if (m_PolysegHeader == null)
      Init();

    curve.Append(m_PolysegHeader);

    return this;
  }

  /// <summary>
  /// Appends the specified spiral.
  /// </summary>
  /// <param name="spiral">The spiral.</param>
  public TpPolyseg Append(TpSpiral spiral)
  {
    if (m_PolysegHeader == null)
      Init();

    spiral.Append(m_PolysegHeader);

    return this;
  }

  public bool AddLineSegment(NLLocation loc1, NLLocation loc2)
  {
    return false;
  }

  /// <summary>
  /// Performs an implicit conversion from <see cref="TpPolyseg"/> to <see cref="System.Int32"/>.
  /// </summary>
  /// <param name="polyseg">The polyseg.</param>
  /// <returns>
  /// The result of the conversion.
  /// </returns>
  public static implicit operator int(TpPolyseg polyseg)
  {
    return polyseg.m_lRecord;
  }

  /// <summary>
  /// Performs an implicit conversion from <see cref="TpPolyseg"/> to <see cref="PolysegAPIConstants.POLYSEG_HEADER"/>.
  /// </summary>
  /// <param name="polyseg">The polyseg.</param>
  /// <returns>
  /// The result of the conversion.
  /// </returns>
  public static implicit operator PolysegAPIConstants.POLYSEG_HEADER(TpPolyseg polyseg)
  {
    return (PolysegAPIConstants.POLYSEG_HEADER)polyseg.m_PolysegHeader;
  }

  #region TpPolyseg Operators - implicit operator bool

  /// <summary>
  /// Performs an implicit conversion from <see cref="TpPolyseg"/> to <see cref="System.Boolean"/>.
  /// </summary>
  /// <param name="polyseg">The polyseg.</param>
  /// <returns>
  /// The result of the conversion.
  /// </returns>
  public static implicit operator Boolean(TpPolyseg polyseg)
  {
    // Polyseg exists, return true
    return polyseg.m_PolysegHeader != null;
  }

  #endregion TpPolyseg Operators

  #region Create


  /// <summary>
  /// Creates the polyseg from polyline.
  /// </summary>
  /// <param name="pLine">The polyline.</param>
  /// <returns></returns>
  public bool CreateFromPline(TpPolyline pLine)
  {
	  double nLength=0.0, nStartingStation=0.0;
	  int pHeader=0;
	  int nRecord=pLine.GetRecord();
	  
	  // Check polyline record
	  if (nRecord <= 0 || P3EngVcAPI.TM_ValidRec(nRecord, 0) != 0)
	  {
		  m_nError = TPOBJECT_NOTVALIDEREC;
		  return false;
	  }
	  
	  // Create the polyseg from the polyline
	  Reset();
	  Init();
	  
	  // Compute the polyseg of the polyline record
	  if (P3EngVcAPI.TM_ComputePolysegRec(nRecord, 1, 0.0, ref nLength, ref nStartingStation, ref pHeader) != 0)
	  {
		  m_nError = TPOBJECT_FAILEDCREATESEGMENT; 
		  return false;
	  }
	  
	  // Copy polyseg
	  Reset();
	  m_PolysegHeader = new TpPolysegHeader((IntPtr)pHeader);
	  
	  return true;
  }

  #endregion Create

  #region Convert

  /// <summary>
  /// Converts the polyseg to a SCS900Polyline
  /// </summary>
  /// <param name="polyline">The SCS900Polyline to convert to.</param>
  /// <param name="nCurveSegment">The number of points kept on the curves.</param>
  /// <param name="dStartStation">The start station.</param>
  /// <param name="tangentPoints">Receives the tangent points of the polyseg.</param>
  /// <returns>true for success, false for failure</returns>
  public bool ConvertPolysegToPolyline(ref SCS900Polyline polyline, int nCurveSegment, double dStartStation, ref Dictionary<StationPoint, AlignmentPointType> tangentPoints)
  {
    double nLength=0.0, nStartingStation=0.0, nPolysegTotalLen=0.0, nPolysegBegStation=0.0, nPolysegEndStation=0.0;
    int nTotalLengthRecords=0, iQCFlag1=0, iQCFlag2=0, iNodeType=0, iNextElevPassword=0, nDateState=0;
    int nPolyseg = 0;

    polyline = null;

    // Get the header and its info
    if (P3EngVcAPI.TM_GetHeaderPolyseg((int)(IntPtr)m_PolysegHeader, ref nLength, ref nStartingStation, ref nPolysegTotalLen, ref nPolysegBegStation, ref nPolysegEndStation, ref nTotalLengthRecords, ref iQCFlag1, ref iQCFlag2, ref iNodeType, ref iNextElevPassword, ref nDateState) != 0)
    {
      // Return failure on failed GetHeaderPolyseg call
      return false;
    }

    // Make sure our polyseg has at least 2 nodes in it
    if (iQCFlag1 < 2)
    {
      m_nError = TPOBJECT_NEEDMOREPOINTS;
      return false;
    }

    // Work on a copy of the current polyseg
    if (P3EngVcAPI.TM_CopyPolyseg((int)(IntPtr)m_PolysegHeader, ref nPolyseg) != 0)
    {
      return false;
    }

    // Collect the tangent points of the polyseg
    if (nPolyseg != 0)
    {
      int nFirstNode = 0, nLastNode = 0;

      P3EngVcAPI.TM_PolysegHead(nPolyseg, ref nFirstNode, ref nLastNode);
      int nPrevNode = 0;
      int nNode = nFirstNode;

      while (nNode != 0)
      {
        int nSurveyRecord=0, nNextSameNameRecord=0, nPreviousSameNameRecord=0, nNextPassword=0, nSwingPolysegMode=0, nFlags=0, nNextNode=0;
        double dLong=0.0, dLat=0.0, dElev=0.0, nStation=0.0;

        P3EngVcAPI.TM_PolysegNode(nNode, ref nSurveyRecord, ref nNextSameNameRecord, ref nPreviousSameNameRecord, ref nNextPassword, ref nSwingPolysegMode, ref nFlags,
          ref nPrevNode, ref nNextNode, ref dLong, ref dLat, ref dElev, ref nStation);

        dLong = TpAPI.TpUnitsToMeters(dLong);
        dLat = TpAPI.TpUnitsToMeters(dLat);
        dElev = TpAPI.TpUnitsToMeters(dElev);
        nStation = TpAPI.TpUnitsToMeters(nStation);

        StationPoint stationPoint = new StationPoint(new NLLocation(dLong, dLat, dElev), nStation);
        // Dictionary.Add throws ArgumentException on a duplicate key, so tangentPoints must not
        // already hold these points.
        tangentPoints.Add(stationPoint, AlignmentPointType.Point);

        nPrevNode = nNode;
        nNode = nNextNode;
      }
    }

    // Linearize the polyseg keeping the nCurveSegment points on the curves
    int[] linearizeOptions = new int[16];

    // Set up the linearize options
    linearizeOptions[0] = 0;
    linearizeOptions[1] = 0;
    linearizeOptions[2] = 1;
    linearizeOptions[3] = nCurveSegment;
    linearizeOptions[4] = nCurveSegment;
    linearizeOptions[5] = nCurveSegment;
    linearizeOptions[6] = nCurveSegment;
    linearizeOptions[7] = nCurveSegment;

    // Perform the linearization
    bool bLinearized = (P3EngVcAPI.TM_LinearizePolyseg(linearizeOptions, 100, nPolyseg) == 0);
    if (bLinearized)
    {
      int nFirstHeader=0, nLastHeader=0;

      // Get new header info
      P3EngVcAPI.TM_PolysegHead(nPolyseg, ref nFirstHeader, ref nLastHeader);

      polyline = new SCS900Polyline();

      // Set up for the loop
      int nPrevNode = 0;
      int nCurrentHeader = nFirstHeader;
      double dPrevX=0.0, dPrevY=0.0, dPrevZ=0.0;

      while (nCurrentHeader != 0)
      {
        int nSurveyRecord=0, nNextSameNameRecord=0, nPreviousSameNameRecord=0, nNextPassword=0, nSwingPolysegMode=0, nFlags=0, nNextNode=0;
        double dX=0.0, dY=0.0, dZ=0.0, nStation=0.0;

        // Get the data
        P3EngVcAPI.TM_PolysegNode(nCurrentHeader, ref nSurveyRecord, ref nNextSameNameRecord, ref nPreviousSameNameRecord, ref nNextPassword, ref nSwingPolysegMode, ref nFlags,
          ref nPrevNode, ref nNextNode, ref dX, ref dY, ref dZ, ref nStation);

        // Convert to meters
        dX = TpAPI.TpUnitsToMeters(dX);
        dY = TpAPI.TpUnitsToMeters(dY);
        dZ = TpAPI.TpUnitsToMeters(dZ);

        // If there is a previous node, add a line from it to the polyline
        if (nPrevNode != 0)
        {
          // Construct a new segment of a straight line
          NLLineSegment line = new NLLineSegment(new NLLocation(dPrevX, dPrevY, dPrevZ), new NLLocation(dX, dY, dZ), false, 0.0, 0.0);
          if (polyline.GetHSegmentCount() == 0)
          {
            // Only the first segment sets the start point and the station origin, using
            // dStartStation.
            polyline.SetPOB(((INLPointLocation)line.Point1).Location);
            polyline.SetStationOrigin(dStartStation, false);
          }
          polyline.AddSegment(line);
        }

        // Set up for next
        nPrevNode = nCurrentHeader;
        nCurrentHeader = nNextNode;
        dPrevX = dX;
        dPrevY = dY;
        dPrevZ = dZ;
      }

      // Don't return the polyline if it has no points in it
      if (polyline.GetHSegmentCount() == 0)
      {
        polyline = null;
      }
      else
      {
        // Make the polyline segments all fly happily next to each other
        polyline.ReStation();
      }
    }

    // Free the polyseg
    P3EngVcAPI.TM_DeletePolyseg(nPolyseg);

    // Return the status of our linearize
    return bLinearized;
  }
  #endregion Convert

  /// <summary>
  /// Returns all the tangent points as stations in a dictionary of stations vs AlignmentPointTypes(all points which are type Point)
  /// </summary>
  /// <returns></returns>
  public bool GetPolysegTangentPoints(Dictionary<StationPoint, AlignmentPointType> points)
  {
    int nFirstNode = 0, nLastNode=0, nNode=0, nPrevNode=0;
    int nPolyseg = 0;

    // Work on a copy of the current polyseg
    if (P3EngVcAPI.TM_CopyPolyseg((int)(IntPtr)m_PolysegHeader, ref nPolyseg) != 0)
    {
      // Failed to copy polyseg
      return false;
    }
    else
    {
      P3EngVcAPI.TM_PolysegHead(nPolyseg, ref nFirstNode, ref nLastNode);
      nNode = nFirstNode;

      while (nNode != 0)
      {
        int nSurveyRecord=0, nNextSameNameRecord=0, nPreviousSameNameRecord=0, nNextPassword=0, nSwingPolysegMode=0, nFlags=0, nNextNode=0;
        double dX=0.0, dY=0.0, dZ=0.0, nStation=0;
        
        P3EngVcAPI.TM_PolysegNode(nNode, ref nSurveyRecord, ref nNextSameNameRecord, ref nPreviousSameNameRecord, ref nNextPassword, ref nSwingPolysegMode,
          ref nFlags, ref nPrevNode, ref nNextNode, ref dX, ref dY, ref dZ, ref nStation);

        dX = TpAPI.TpUnitsToMeters(dX);
        dY = TpAPI.TpUnitsToMeters(dY);
        dZ = TpAPI.TpUnitsToMeters(dZ);
        nStation = TpAPI.TpUnitsToMeters(nStation);

        StationPoint stationPoint = new StationPoint(new NLLocation(dX,dY,dZ), nStation);

        points.Add(stationPoint, AlignmentPointType.Point);

        nPrevNode = nNode;
        nNode = nNextNode;
      }

      // Free the polyseg
      P3EngVcAPI.TM_DeletePolyseg(nPolyseg);
    }

    return true;
  }

  #region Store as HAL

  /// <summary>
  /// Stores as HAL.
  /// </summary>
  /// <param name="recName">Name of the record.</param>
  /// <param name="bOverwrite">The b overwrite.</param>
  /// <returns></returns>
  public bool StoreAsHAL(string recName, bool bOverwrite)
  {
    int nLayerIndex;
    int nColor;
    int nExistingHAL;
    byte[] szTmpLayer;
    double dStartStation;

    // Error codes depend on bOverwrite, not on whether a HAL of that name exists.
    if (m_PolysegHeader == null)
    {
      m_nError = bOverwrite ? TPOBJECT_FAILEDUPDATEHAL : TPOBJECT_FAILEDSAVEHAL;
      return false;
    }

    nLayerIndex = 0;
    szTmpLayer = new byte[18];

    // Get current layer
    if (P3EngVcAPI.TM_GetCurrentLayer(szTmpLayer) == 0)
    {
      // Get current layer index
      P3EngVcAPI.TM_GetLayerIndex(szTmpLayer, ref nLayerIndex);
    }

    byte[] recNameArray = ((TpContext)GlobalData.RoadContext).StringToTpText(recName);

    nColor = 0;
    nExistingHAL = 0;
    int halRecord = -1;

    // halRecord stays -1 unless bOverwrite is set and the name is found, in which case a new HAL
    // is saved; an existing HAL's color is reused and the write is marked as existing.
    if (bOverwrite)
    {
      // Search for an existing HAL recname in RDS
      if (P3EngVcAPI.TM_GetHalIndex(recNameArray, ref halRecord) == 0 && halRecord >= 0)
      {
        double anchorStation = 0.0;
        int nDefaultColor = 0;
        int nNbAnchor = 0;
        byte[] halStyle = new byte[17];

        // Get the information of the existing HAL record
        P3EngVcAPI.TM_GetHal(halRecord, ref anchorStation, ref nDefaultColor, ref nNbAnchor, ref nColor, halStyle);

        // Mark as an existing HAL record
        nExistingHAL = 1;
      }
    }

    PolysegAPIConstants.POLYSEG_NODE polysegNode = new PolysegAPIConstants.POLYSEG_NODE();
    PolysegAPIConstants.POLYSEG_HEADER polysegHeader = (PolysegAPIConstants.POLYSEG_HEADER)m_PolysegHeader;

    // Get the first and second node of the polyseg
    P3EngVcAPI.TMO_MarshalPolysegNode(polysegHeader.first, out polysegNode);
    P3EngVcAPI.TMO_MarshalPolysegNode(polysegNode.next, out polysegNode);

    // Write the HAL record
    if (P3EngVcAPI.TM_PolysegToRec((int)(IntPtr)m_PolysegHeader, 0, 0, 0, nColor, nExistingHAL,
      3, 0, nLayerIndex, 0, 0, ref m_lRecord) != 0)
    {
      m_nError = bOverwrite ? TPOBJECT_FAILEDUPDATEHAL : TPOBJECT_FAILEDSAVEHAL;
      return false;
    }

    // Ensure valid record
    if (m_lRecord <= 0)
    {
      m_nError = bOverwrite ? TPOBJECT_FAILEDUPDATEHAL : TPOBJECT_FAILEDSAVEHAL;
      return false;
    }

    // Set the record name
    P3EngVcAPI.TM_PutRecName(m_lRecord, (int)P3EngVcAPIContants.tmREC.REC_HAL, recNameArray);

    // Get the station of the first node
    PolysegAPIConstants.POLYSEG_NODE firstNode = new PolysegAPIConstants.POLYSEG_NODE();
    polysegHeader = (PolysegAPIConstants.POLYSEG_HEADER)m_PolysegHeader;
    P3EngVcAPI.TMO_MarshalPolysegNode(polysegHeader.first, out firstNode);
    // Kept in engine units, as TM_SaveHal and TM_EditHal receive it.
    dStartStation = firstNode.station;

    // Save a new HAL record
    if (halRecord == -1)
    {
      int nEditRecord = 0;
      int rc = 0;
      if (P3EngVcAPI.TM_SaveHal(dStartStation, m_lRecord, recNameArray, ref nEditRecord, ref rc) == 0)
      {
        // Exit on NormalReturn
        return true;
      }

      m_nError = TPOBJECT_FAILEDSAVEHAL;

      // Return failure
      return false;
    }

    // Edit the existing HAL record
    int nEditRec = 0;
    // A nonzero edit record number counts as failure as well.
    if (P3EngVcAPI.TM_EditHal(dStartStation, halRecord, m_lRecord, recNameArray, ref nEditRec) == 0 && nEditRec == 0)
    {
      return true;
    }

    m_nError = TPOBJECT_FAILEDUPDATEHAL;
    return false;
  }

  #endregion Store as HAL

  #region Cleanup

  /// <summary>
  /// Resets this instance.
  /// </summary>
  public void Reset()
  {
    // This is now done here internally instead of externally from the ProData Engine
    if (m_PolysegHeader != null)
    {
      P3EngVcAPI.TM_DeletePolyseg((int)(IntPtr)m_PolysegHeader);
      m_PolysegHeader = null;
    }
  }
  #endregion Cleanup
}
}
