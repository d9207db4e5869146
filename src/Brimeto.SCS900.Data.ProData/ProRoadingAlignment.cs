/*
 * Wraps one road held by the owning document's RoadStore as an alignment. OpenRoadAlignment binds
 * a roadway polyline and fetches or activates its road info, and CloseRoadAlignment, also reached
 * from Dispose and the finalizer, deactivates that road and clears the cached fields. Most queries
 * pass the road ID, Hal value and polyline segment held in roadInfo on to RoadStore, so they need
 * the alignment to be open first. Station stepping merges tangent-point stations, filtered by the
 * stakeout tangent-point setting, with regular stations at multiples of StationInterval counted
 * inside station-equation segments. Points off the centreline come from cross-sections with
 * slopes, and station text takes the form station:segment when the Hal has station segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimeto.Notelib;
using Brimeto.Notelib.Units;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Data.ProData.Interface;
using Brimeto.SCS900.Framework.Converter.Formatters;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.VisualControl;

namespace Brimeto.SCS900.Data.ProData
{
    /// <summary>
    /// Represents a road alignment.
    /// </summary>
    public class ProRoadingAlignment : ProBaseShapeObject, IDisposable, IGCAlignment, INLFormattableSmartString, ICustomDoubleFormatter
	{
        /// <summary>
        /// Sentinel meaning "not set" or "failed". It is used for stationInterval, for out
        /// parameters and for failed numeric results. Every check compares with == exactly, so only
        /// this exact value counts as unset.
        /// </summary>
        private const double InvalidValue = -9.99e+27;

        /// <summary>
        /// Spacing between regular stations used by GetNextStation and GetPreviousStation. It is
        /// reset to InvalidValue on every open and close, so callers must set StationInterval again
        /// after reopening.
        /// </summary>
        private double              stationInterval;
        /// <summary>
        /// Assigned null on every open and close; Boundary returns it as it stands.
        /// </summary>
        private NLBoundary          boundary;
		/// <summary>
		/// Road record obtained from RoadStore. Null means closed. Many members dereference it
		/// without a check, so they throw NullReferenceException on a closed alignment.
		/// </summary>
		private ProRoadInfo	    roadInfo;
        private ProRoadwayPolyline  roadwayPolyline;
        /// <summary>
        /// Cross-section cache, filled lazily through CreateXSectionLines and dropped on every open
        /// and close.
        /// </summary>
        private ProXSections        xSections;
        /// <summary>
        /// Gate for CreateXSectionLines. While false, no cross-sections are loaded, so
        /// XSectionLinesNum stays 0 and GetXSectionLines returns null.
        /// </summary>
        private bool                shouldShowRoadXSections;
        /// <summary>
        /// Reads and writes go straight to the roadway polyline, which is null before opening and
        /// after CloseRoadAlignment.
        /// </summary>
        public int LoadTimePoint
        {
            get { return roadwayPolyline.LoadTimePoint; }
            set { roadwayPolyline.LoadTimePoint = value; }
        }

        
        public string Name
        {
            get { return roadInfo.ActiveRoadName; }
        }
        /// <summary>
        /// Stricter than IsOpened: roadInfo must exist and also carry a nonzero AlignmentPolySeg,
        /// so IsOpen can be false while IsOpened is true.
        /// </summary>
        public bool IsOpen
        {
            get { return roadInfo != null && roadInfo.AlignmentPolySeg != 0; }
        }
        /// <summary>
        /// RoadID and HalID expose the identifiers that the RoadStore and template-station calls
        /// receive; both need roadInfo to be set.
        /// </summary>
        public int RoadID
        {
            get { return roadInfo.RoadID; }
        }
        public int HalID
        {
            get { return roadInfo.Hal; }
        }
        
        // Not supported.
        public IGCAlignment OffsetPolyline
        {
            get { return null; }
        }
        /// <summary>
        /// Intentionally has no effect on the roadway polyline.
        /// </summary>
        public void ReversePolyline()
        {
        }

        public bool ShouldShowRoadXSections
        {
            get { return shouldShowRoadXSections; }

            set { shouldShowRoadXSections = value; }
        }

        /// <summary>
        /// Joins the active road name and HalName with a single space, for example "Main" and "CL"
        /// give "Main CL".
        /// </summary>
        public string FullName
        {
            get { return roadInfo.ActiveRoadName + " " + roadInfo.HalName; }
        }

        public IGCPolyline PolyLine
        {
            get { return roadwayPolyline; }
        }

        /// <summary>
        /// Depends only on the global ShowRoadway map option, not on whether this alignment is
        /// open.
        /// </summary>
        public override bool IsVisible()
        {
            return MapOptionArgs.ShowRoadway.BoolValue;
        }

        /// <summary>
        /// Drops both the success flag and the cross-section angle, so callers can only judge
        /// failure from the returned location.
        /// </summary>
        public NLLocation GetOffsetLocToOriginal(double dStation, double dOffset)
        {
            NLLocation offsetLocInOriginal = null;
            double dXSectionAngle;
            GetOffsetLoc(dStation, dOffset, out offsetLocInOriginal, out dXSectionAngle);

            return offsetLocInOriginal;
        }
        
        public override NLBoundary Boundary
        {
            get { return boundary; }
        }

        /// <summary>
        /// A missing polyline yields double.MaxValue, so a closed alignment compares as farther
        /// away than any real distance.
        /// </summary>
        public override double DistanceFrom(NLLocation loc)
        {
            double dDist = double.MaxValue;
            if (roadwayPolyline != null)
                dDist = roadwayPolyline.DistanceFrom(loc);
            return dDist;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public override object this[ShapeAttribute attribute]
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public override IShapeAttributeMap this[params ShapeAttribute[] atttributes]
        {
            get
            {
                return null;
            }
        }
        #region	Unmanaged Methods

		/// <summary>
		/// Starts closed: roadInfo keeps its default null until OpenRoadAlignment succeeds.
		/// </summary>
		public ProRoadingAlignment(ProDocument ownerDocument) : base(ownerDocument)
		{
			this.roadwayPolyline = null;
			this.xSections = null;
			this.ShouldShowRoadXSections = false;
		}

        /// <summary>
        /// CloseRoadAlignment returns at once when roadInfo is already null, so Dispose followed by
        /// finalization deactivates the road in the store only once.
        /// </summary>
        public void Dispose()
        {
            CloseRoadAlignment();
        }

        /// <summary>
        /// If the object is collected while still open, this still deactivates its road in
        /// RoadStore.
        /// </summary>
        ~ProRoadingAlignment()
        {
            CloseRoadAlignment();
        }
        
        /// <summary>
        /// This function opens the road of the given roadway polyline.
        /// </summary>
        /// <param name="proPolyline">(input) contains polyline of the road to open up.</param>
        /// <param name="bShouldShowXSections">(input) contains whether cross-sections of the road are shown.</param>
        /// <returns>Return true if successful. Otherwise, false is returned.</returns>
        public bool OpenRoadAlignment(ProRoadwayPolyline proPolyline, bool bShouldShowXSections)
        {
            // Every cached value tied to a road is reset before the lookup, so a failed lookup
            // leaves no stale interval, boundary or cross-sections behind.
            this.roadwayPolyline = proPolyline;
            this.boundary = null;
            this.stationInterval = InvalidValue;
            this.xSections = null;
            this.ShouldShowRoadXSections = bShouldShowXSections;

            // The road is found by the polyline's RoadIndex. The return value is the store's
            // success flag, and roadInfo is whatever the store wrote to its out parameter.
            return OwnerProDocument.RoadStore.TryGetRoadInfo(this.roadwayPolyline.RoadIndex, out roadInfo);
        }
        
        /// <summary>
        /// This function opens the road of the given roadway polyline.
        /// </summary>
        /// <param name="proPolyline">(input) contains polyline of the road to open up.</param>
        /// <param name="proActiveAlignment">(input) contains the active alignment, if any.</param>
        /// <returns>Return true if successful. Otherwise, false is returned.</returns>
        public bool OpenRoadAlignment(ProRoadwayPolyline proPolyline, ProRoadingAlignment proActiveAlignment)
        {
            // Unlike the other overload, this one always starts with cross-section display
            // switched off.
            this.roadwayPolyline = proPolyline;
            this.boundary = null;
            this.stationInterval = InvalidValue;
            this.xSections = null;
            this.ShouldShowRoadXSections = false;

            // Hands the currently active alignment's road info, or null when there is none, to
            // TryActivateRoad along with the road index.
            ProRoadInfo activeAlignmentInfo = (proActiveAlignment != null) ? proActiveAlignment.roadInfo : null;
            return OwnerProDocument.RoadStore.TryActivateRoad(this.roadwayPolyline.RoadIndex, activeAlignmentInfo, out roadInfo);
        }

        /// <summary>
        /// This function closes the alignment.
        /// </summary>
        /// <returns>Return true if successful. Otherwise, false is returned.</returns>
        public bool CloseRoadAlignment()
        {
            // Closing an already closed alignment is a no-op that still reports success.
            if (roadInfo == null)
                return true;

            // Deactivation must come before the fields are cleared, because it needs the roadInfo
            // reference.
            OwnerProDocument.RoadStore.DeactivateRoad(roadInfo);
            this.roadInfo = null;
            this.boundary = null;
            this.stationInterval = InvalidValue;
            this.xSections = null;
            this.roadwayPolyline = null;
            this.ShouldShowRoadXSections = false;

            return true;
        }

        /// <summary>
        /// This method returns true if road alignment is open. Otherwise, false is returned.
        /// </summary>
        /// <returns></returns>
        public bool IsOpened()
        {
            return roadInfo != null;
        }

        /// <summary>
        /// Returns false without touching the cache when the alignment is closed or cross-sections
        /// are not to be shown. Otherwise the store fills xSections by reference. eventProcessor is
        /// passed through unchanged, and the lazy loaders pass null.
        /// </summary>
        public bool CreateXSectionLines(System.Action eventProcessor)
        {
            if (roadInfo == null)
                return false;

            if (ShouldShowRoadXSections == false)
                return false;

            return OwnerProDocument.RoadStore.TryGetRoadXSections(this.roadInfo, eventProcessor, ref this.xSections);
        }

		#endregion	Unmanaged Methods
        #region Specific Implementation

        /// <summary>
        /// This function returns starting station of alignment.
        /// </summary>
        public StationPoint StartStationPoint
        {
            // The four station properties below read roadInfo directly and therefore need an open
            // alignment.
            get { return roadInfo.StartStation; }
        }
        
        /// <summary>
        /// This function returns ending station of alignment.
        /// </summary>
        public StationPoint EndStationPoint
        {
            get { return roadInfo.EndStation; }
        }

		/// <summary>
		/// This function returns starting station of selected horizontal alignment.
		/// </summary>
		public StationPoint HalStartStationPoint
		{
			get { return roadInfo.HalStartStation; }
		}

		/// <summary>
		/// This function returns ending station of selected horizontal alignment.
		/// </summary>
        public StationPoint HalEndStationPoint
		{
			get { return roadInfo.HalEndStation; }
		}

        /// <summary>
        /// Setting InvalidValue, or a value that NLMath treats as zero distance, makes
        /// GetNextStation and GetPreviousStation return StationPoint.InvalidStationPoint.
        /// </summary>
        public double StationInterval
        {
            get { return stationInterval; }
            set { stationInterval = value; }
        }

		/// <summary>
		/// This function checks whether station interval is already defined.
		/// </summary>
		/// <returns>Returns true if station interval is already defined. Otherwise, false is returned.</returns>
		public bool StationIntervalSet
		{
			// Exact comparison, so any value other than the sentinel, including 0, counts as
			// defined.
			get { return stationInterval != InvalidValue; }
		}

        /// <summary>
        /// This function finds next station, based upon station you pass as parameter.
        /// </summary>
        /// <param name="currentStationPt">(input) contains station that is used as "preceeding station" while finding next station.</param>
        /// <returns>Return next station if successful. Otherwise, an invalid station or null is returned.</returns>
        public StationPoint GetNextStation(StationPoint currentStationPt, bool bUseOffsetPointForInCorner)
        {
            // Without a usable interval, the result is StationPoint.InvalidStationPoint. A failed
            // location lookup further down returns null instead, so callers must handle both.
            StationPoint nextStationPt = StationPoint.InvalidStationPoint;
            if (this.stationInterval == InvalidValue)
                return nextStationPt;

            if (Brimeto.Notelib.NLMath.IsZeroDistance(this.stationInterval))
                return nextStationPt;

            // The nearer of the next corner and the next regular station wins, and the corner wins
            // a tie. Example: current 100, interval 20, corner at 110 and regular at 120 gives
            // 110.
            double dNextCornerStation = GetNextCornerStation(currentStationPt.Station);
            double dNextStation = GetNextRegularStation(currentStationPt.Station);
            if (dNextCornerStation != InvalidValue && dNextCornerStation <= dNextStation)
                dNextStation = dNextCornerStation;
            // Clamps to the end station when the candidate passes it or lies within station
            // tolerance of it. Example: end 115 and candidate 120 give 115, so repeated stepping
            // stops on the end.
            if (dNextStation > this.EndStationPoint.Station || Brimeto.Notelib.NLMath.IsZeroStationDistance(dNextStation - this.EndStationPoint.Station))
                dNextStation = this.EndStationPoint.Station;

            NLLocation loc;
            double dXSectionAngle;
            // The centreline point at offset 0 supplies the location of the returned station.
            if (this.GetOffsetLoc(new StationPoint(null, dNextStation), 0.0, out loc, out dXSectionAngle) == false)
                return null;

            return new StationPoint(loc, dNextStation);
        }

        /// <summary>
        /// TangentPointMethod 3 disables corner stops. Method 0 skips PC points and method 1 skips
        /// PT points; any other value keeps both kinds.
        /// </summary>
        private double GetNextCornerStation(double currentStation)
        {
            if (StakeoutSettingArgs.TangentPointMethod.IntValue == 3)
                return InvalidValue;

            Dictionary<StationPoint, Brimeto.SCS900.Framework.Data.AlignmentPointType> tangentStations = this.roadwayPolyline.GetTangentStations();
            // The key list is built from the same unmodified dictionary that the loop enumerates,
            // so the same index names the same key as stationPair.
            List<StationPoint> tangentStationPointList = new List<StationPoint>(tangentStations.Keys);

            int stationIndex = 0;
            double nextCornerStation = InvalidValue;
            foreach (KeyValuePair<StationPoint, Brimeto.SCS900.Framework.Data.AlignmentPointType> stationPair in tangentStations)
            {
                double tStation = tangentStationPointList[stationIndex].Station;
                stationIndex++;
                if (StakeoutSettingArgs.TangentPointMethod.IntValue == 0 && stationPair.Value == AlignmentPointType.PC)
                    continue;
                if (StakeoutSettingArgs.TangentPointMethod.IntValue == 1 && stationPair.Value == AlignmentPointType.PT)
                    continue;
                // Takes the first tangent station that lies ahead of currentStation by more than
                // station tolerance. That is the nearest one only if GetTangentStations yields
                // stations in ascending order.
                if (currentStation < tStation && (Brimeto.Notelib.NLMath.IsZeroStationDistance(tStation - currentStation) == false))
                {
                    nextCornerStation = tStation;
                    break;
                }
            }

            return nextCornerStation;
        }

        /// <summary>
        /// GetSegmentStation turns the overall station into a station inside its station-equation
        /// segment (dRemaining) plus a segment ID. The next multiple of the interval is computed
        /// there and mapped back to an overall station. Every failure path returns currentStation,
        /// so GetNextStation then lands on a corner, the end station or the current station itself.
        /// </summary>
        private double GetNextRegularStation(double currentStation)
        {
            double dRemaining = InvalidValue;
            int iSegmentID = -1;
            bool isSegmentStation = OwnerProDocument.RoadStore.GetSegmentStation(this.roadInfo, currentStation, out dRemaining, out iSegmentID);

            if (isSegmentStation == false)
                return currentStation;

            // Calculate the next mod interval
            double nextModStationInterval = Math.Floor(dRemaining / this.stationInterval);

            // Keep accumulating next mod interval
            double dIntervalStation = (++nextModStationInterval) * this.stationInterval;
            // Guards against a multiple that equals r within tolerance. Example: r 39.9999 gives
            // floor 1, then 40, which equals r within tolerance, so the step moves on to 60.
            if (Brimeto.Notelib.NLMath.IsZeroStationDistance(dIntervalStation - dRemaining))
                dIntervalStation = (++nextModStationInterval) * this.stationInterval;

            double newStation = currentStation;
            bool bStationFound = OwnerProDocument.RoadStore.GetStationFromSegment(this.roadInfo, dIntervalStation, iSegmentID, out newStation);
            // Accepts the mapped station only if it actually moves away from currentStation;
            // otherwise the search crosses into the next segment.
            if (bStationFound && Brimeto.Notelib.NLMath.IsZeroDistance(newStation - currentStation) == false)
                return newStation;

            // Segment IDs start at 1, and equation k joins segment k+1 to segment k+2. So segment
            // 2 uses equation index 1, and the last segment has no equation ahead of it.
            int stationEquationIndex = iSegmentID - 1;
            if (stationEquationIndex >= this.GetNumberOfStationEquations())
                return currentStation;

            double leftStationEq = InvalidValue;
            double rightStationEq = InvalidValue;
            if (GetStationEquation(stationEquationIndex, ref leftStationEq, ref rightStationEq) == false)
                return currentStation;

            double dAheadStation = InvalidValue;
            // The equation's ahead station is expressed in the following segment, which gives the
            // overall station where that segment starts.
            if (OwnerProDocument.RoadStore.GetStationFromSegment(this.roadInfo, rightStationEq, iSegmentID + 1, out dAheadStation) == false)
                return currentStation;

            // The 0.01 nudge puts the recursive lookup just inside the next segment. The recursion
            // stops once a segment yields a station or no equation is left.
            return GetNextRegularStation(dAheadStation + 0.01);
        }

        /// <summary>
        /// Mirrors GetNextStation: the corner wins a tie through &gt;=. The clamp to the start
        /// station uses IsZeroDistance rather than the station tolerance used at the end.
        /// </summary>
        public StationPoint GetPreviousStation(StationPoint currentStationPt, bool bUseOffsetPointForInCorner)
        {
            StationPoint prevStationPt = StationPoint.InvalidStationPoint;
            if (this.stationInterval == InvalidValue)
                return prevStationPt;

            if (Brimeto.Notelib.NLMath.IsZeroDistance(this.stationInterval))
                return prevStationPt;

            double dPrevCornerStation = GetPrevCornerStation(currentStationPt.Station);
            double dPrevStation = GetPrevRegularStation(currentStationPt.Station);
            if (dPrevCornerStation != InvalidValue && dPrevCornerStation >= dPrevStation)
                dPrevStation = dPrevCornerStation;
            if (dPrevStation < this.StartStationPoint.Station || Brimeto.Notelib.NLMath.IsZeroDistance(dPrevStation - this.StartStationPoint.Station))
                dPrevStation = this.StartStationPoint.Station;

            NLLocation loc;
            double dXSectionAngle;
            if (this.GetOffsetLoc(new StationPoint(null, dPrevStation), 0.0, out loc, out dXSectionAngle) == false)
                return null;

            return new StationPoint(loc, dPrevStation);
        }

        /// <summary>
        /// The same TangentPointMethod rules as GetNextCornerStation apply, but the search walks
        /// backwards from the highest stations.
        /// </summary>
        private double GetPrevCornerStation(double currentStation)
        {
            if (StakeoutSettingArgs.TangentPointMethod.IntValue == 3)
                return InvalidValue;

            Dictionary<StationPoint, Brimeto.SCS900.Framework.Data.AlignmentPointType> tangentStations = this.roadwayPolyline.GetTangentStations();
            List<StationPoint> tangentStationPointList = new List<StationPoint>(tangentStations.Keys);

            Dictionary<StationPoint, Brimeto.SCS900.Framework.Data.AlignmentPointType> newStations = new Dictionary<StationPoint, Brimeto.SCS900.Framework.Data.AlignmentPointType> ();
            // newStations receives the tangent pairs added in descending station order.
            IOrderedEnumerable<KeyValuePair<StationPoint, Brimeto.SCS900.Framework.Data.AlignmentPointType>> sortedDict = from entry in tangentStations orderby entry.Key.Station descending select entry;
            foreach (KeyValuePair<StationPoint, Brimeto.SCS900.Framework.Data.AlignmentPointType> pair in sortedDict)
            {
                newStations.Add(pair.Key, pair.Value);
            }

            int stationIndex = tangentStationPointList.Count - 1;
            double prevCornerStation = InvalidValue;
            foreach (KeyValuePair<StationPoint, Brimeto.SCS900.Framework.Data.AlignmentPointType> stationPair in newStations)
            {
                // The PC/PT type tested below comes from the descending copy, while the station
                // compared comes from the original key list read from its last entry backwards.
                double tStation = tangentStationPointList[stationIndex].Station;
                stationIndex--;
                if (StakeoutSettingArgs.TangentPointMethod.IntValue == 0 && stationPair.Value == AlignmentPointType.PC)
                    continue;
                if (StakeoutSettingArgs.TangentPointMethod.IntValue == 1 && stationPair.Value == AlignmentPointType.PT)
                    continue;
                // Takes the first tangent station behind currentStation by more than station
                // tolerance.
                if (currentStation > tStation && (Brimeto.Notelib.NLMath.IsZeroStationDistance(tStation - currentStation) == false))
                {
                    prevCornerStation = tStation;
                    break;
                }
            }

            return prevCornerStation;
        }

        /// <summary>
        /// Works like GetNextRegularStation in reverse, and it also returns currentStation on every
        /// failure path.
        /// </summary>
        private double GetPrevRegularStation(double currentStation)
        {
            double dRemaining = InvalidValue;
            int iSegmentID = -1;
            bool isSegmentStation = OwnerProDocument.RoadStore.GetSegmentStation(this.roadInfo, currentStation, out dRemaining, out iSegmentID);

            if (isSegmentStation == false)
                return currentStation;

            // Calculate the previous mod interval
            double prevModStationInterval = Math.Ceiling(dRemaining / this.stationInterval);

            double dIntervalStation = (--prevModStationInterval) * this.stationInterval;
            // Example: r 40.00001 gives ceil 3, then 2, so 40, which equals r within tolerance, so
            // the step moves back to 20.
            if (Brimeto.Notelib.NLMath.IsZeroStationDistance(dIntervalStation - dRemaining))
                dIntervalStation = (--prevModStationInterval) * this.stationInterval;

            double newStation = currentStation;
            bool bStationFound = OwnerProDocument.RoadStore.GetStationFromSegment(this.roadInfo, dIntervalStation, iSegmentID, out newStation);
            if (bStationFound && Brimeto.Notelib.NLMath.IsZeroDistance(newStation - currentStation) == false)
                return newStation;

            // Equation iSegmentID-2 joins the previous segment to this one. Segment 1 gives index
            // -1, so nothing lies behind it.
            int stationEquationIndex = iSegmentID - 2;
            if (stationEquationIndex < 0)
                return currentStation;

            double leftStationEq = InvalidValue;
            double rightStationEq = InvalidValue;
            if (GetStationEquation(stationEquationIndex, ref leftStationEq, ref rightStationEq) == false)
                return currentStation;

            double dBackStation = InvalidValue;
            // The equation's back station, expressed in the previous segment, gives where that
            // segment ends. The recursion at the next step starts 0.01 before it, so the lookup
            // falls inside that segment.
            if (OwnerProDocument.RoadStore.GetStationFromSegment(this.roadInfo, leftStationEq, iSegmentID - 1, out dBackStation) == false)
                return currentStation;

            return GetPrevRegularStation(dBackStation - 0.01);
        }

        /// <summary>
        /// This function finds template station that comes before the station you pass as parameter.
        /// </summary>
        /// <param name="currentStationPt">(input) contains station you want to find a preceding template station for.</param>
        /// <param name="prevTemplateStationPt">(input/output) contains a preceding template station.</param>
        /// <param name="prevTemplateName">(input/output) contains a preceding template name.</param>
        /// <returns>Returns true if a preceding template station exist. Otherwise, false is returned.</returns>
        public bool GetPrevTemplateStation(StationPoint currentStationPt, ref StationPoint prevTemplateStationPt, ref string prevTemplateName)
        {
            // Asks the engine for the template station before currentStationPt using the road ID,
            // the Hal value and two format-unit codes. The cast to TpContext throws if
            // GlobalData.RoadContext is another type. The name is set to null when the engine
            // finds nothing, but it keeps its incoming value when only the location lookup fails.
            double dPrevStation;
            string sPrevTemplate = "";

            prevTemplateStationPt = StationPoint.InvalidStationPoint;
            if (P3EngVcAPI.TE_GetPreviousTemplateStation(roadInfo.RoadID, roadInfo.Hal, currentStationPt.Station, out dPrevStation, ref sPrevTemplate, (int)((TpContext)GlobalData.RoadContext).GetTMFormatUnit(), (int)((TpContext)GlobalData.RoadContext).GetUserTMFormatUnit()) == false)
            {
                prevTemplateName = null;
                return false;
            }

            NLLocation loc;
            double dXSectionAngle;
            if (this.GetOffsetLoc(new StationPoint(null, dPrevStation), 0.0, out loc, out dXSectionAngle) == false)
                return false;

            prevTemplateStationPt = new StationPoint(loc, dPrevStation);
            prevTemplateName = sPrevTemplate;

            return true;
        }

        /// <summary>
        /// This function finds first template station.
        /// </summary>
        /// <param name="firstTemplateStationPt">(output) contains first template station.</param>
        /// <param name="firstTemplateName">(output) contains first template</param>
        /// <returns>Returns true if there exists the first template station. Otherwise, false is returned.</returns>
        public bool GetFirstTemplateStation(ref StationPoint firstTemplateStationPt, ref string firstTemplateName)
        {
            // Same pattern as GetPrevTemplateStation, but without a reference station: the engine
            // returns the road's first template station.
            double dFirstStation;
            string sFirstTemplate = "";

            firstTemplateStationPt = StationPoint.InvalidStationPoint;
            if (P3EngVcAPI.TE_GetFirstTemplateStation(roadInfo.RoadID, roadInfo.Hal, out dFirstStation, ref sFirstTemplate, (int)((TpContext)GlobalData.RoadContext).GetTMFormatUnit(), (int)((TpContext)GlobalData.RoadContext).GetUserTMFormatUnit()) == false)
            {
                firstTemplateName = null;
                return false;
            }

            NLLocation loc;
            double dXSectionAngle;
            if (this.GetOffsetLoc(new StationPoint(null, dFirstStation), 0.0, out loc, out dXSectionAngle) == false)
                return false;

            firstTemplateStationPt = new StationPoint(loc, dFirstStation);
            firstTemplateName = sFirstTemplate;

            return true;
        }

        /// <summary>
        /// This function finds template station that comes after the station you pass as parameter.
        /// </summary>
        /// <param name="currentStationPt">(input) contains station you want to find a next template station for.</param>
        /// <param name="nextTemplateStationPt">(input/output) contains a next template station.</param>
        /// <param name="nextTemplateName">(input/output) contains a next template name.</param>
        /// <returns>Returns true if a next template station exist. Otherwise, false is returned.</returns>
        public bool GetNextTemplateStation(StationPoint currentStationPt, ref StationPoint nextTemplateStationPt, ref string nextTemplateName)
        {
            // Same pattern as GetPrevTemplateStation for the template station after
            // currentStationPt. The out point is reset to invalid before the engine call.
            double dNextStation;
            string sNextTemplate = "";

            nextTemplateStationPt = StationPoint.InvalidStationPoint;
            if (P3EngVcAPI.TE_GetNextTemplateStation(roadInfo.RoadID, roadInfo.Hal, currentStationPt.Station, out dNextStation, ref sNextTemplate, (int)((TpContext)GlobalData.RoadContext).GetTMFormatUnit(), (int)((TpContext)GlobalData.RoadContext).GetUserTMFormatUnit()) == false)
            {
                nextTemplateName = null;
                return false;
            }

            NLLocation loc;
            double dXSectionAngle;
            if (this.GetOffsetLoc(new StationPoint(null, dNextStation), 0.0, out loc, out dXSectionAngle) == false)
                return false;

            nextTemplateStationPt = new StationPoint(loc, dNextStation);
            nextTemplateName = sNextTemplate;

            return true;
        }
        #endregion Specific Implementation

        #region Interface IGCAlignment Implementations

        /// <summary>
        /// A cross-section plane is built at the centreline point of dStation, with the
        /// cross-section angle from GetOffsetLoc as its bearing, and the plan point is projected
        /// into it. The result is null if either step fails.
        /// </summary>
        public NLLocation ConvertPlanCoordsToXS(double dStation, NLLocation mapLoc)
        {
            NLLocation xsLoc = NLLocation.GetInvalidLoc();
            NLLocation offsetLocation;
            double dBearing;
            if (GetOffsetLoc(new StationPoint(null, dStation), 0.0, out offsetLocation, out dBearing) == false)
                return null;

            // Get delta value between station point's location and loc.
            IXSectionPlane XPlane = new CPBasedXSectionPlane(offsetLocation, dBearing, false);
            if (XPlane.MapPointOntoXSection(mapLoc, out xsLoc) == false)
                return null;

            return xsLoc;
        }

        /// <summary>
        /// Inverse of ConvertPlanCoordsToXS, using the same plane construction at dStation.
        /// </summary>
        public NLLocation ConvertXSCoordsToPlan(double dStation, NLLocation xLoc)
        {
            NLLocation offsetLocation;
            NLLocation planLoc = NLLocation.GetInvalidLoc();
            double dBearing;
            if (GetOffsetLoc(new StationPoint(null, dStation), 0.0, out offsetLocation, out dBearing) == false)
                return null;

            // Get delta value between station point's location and loc.
            IXSectionPlane XPlane = new CPBasedXSectionPlane(offsetLocation, dBearing, false);
            if (XPlane.MapXSectionPtOntoMap(xLoc, out planLoc) == false)
                return null;

            return planLoc;
        }
        
        /// <summary>
        /// IsTangentPointStation and both IsCorner overloads always report false; their out values
        /// are InCorner and InvalidValue azimuths.
        /// </summary>
        public bool IsTangentPointStation(StationPoint stationPt)
        {
            return false;
        }

        public bool IsCorner(StationPoint stationPt, out CornerType eCornerType)
        {
            eCornerType = CornerType.InCorner;
            return false;
        }

        public bool IsCorner(double dStation, out double dAzimuth1, out double dAzimuth2, out CornerType eCornerType)
        {
            dAzimuth1 = InvalidValue;
            dAzimuth2 = InvalidValue;
            eCornerType = CornerType.InCorner;
            return false;
        }
        // Not Supported
        public bool IsSlopeCorner(StationPoint stationPt, SlopeDirectionType slopeDirection, out SlopeCorner slopeCorner)
        {
            slopeCorner = null;
            return false;
        }

        /// <summary>
        /// The angle is InvalidValue until the store writes it; the result is the store's own flag.
        /// </summary>
        public bool GetStationAzimuth(double dStation, out double dXSectionAngle)
        {
            dXSectionAngle = InvalidValue;
            return OwnerProDocument.RoadStore.GetStationAzimuth(roadInfo.RoadID, roadInfo.Hal, roadInfo.AlignmentPolySeg, dStation, out dXSectionAngle);
        }
        
        /// <summary>
        /// Only the station number of stationPt is used; any location it carries is ignored.
        /// </summary>
        public bool GetOffsetLoc(StationPoint stationPt, double dOffset, out NLLocation offsetStationPt, out double dXSectionAngle)
        {
            return GetOffsetLoc(stationPt.Station, dOffset, out offsetStationPt, out dXSectionAngle);
        }
        
        /// <summary>
        /// Both out values start as invalid, so a failed cross-section lookup returns an invalid
        /// location and InvalidValue angle.
        /// </summary>
        private bool GetOffsetLoc(double dStation, double dOffset, out NLLocation offsetStationPt, out double dXSectionAngle)
        {
            offsetStationPt = NLLocation.GetInvalidLoc();
            dXSectionAngle = InvalidValue;

            // The direct alignment lookup is taken only for a road without cross-sections and an
            // offset of exactly 0.0. Any nonzero offset, or any road with cross-sections, goes
            // through GetXSectionWithSlopes.
            if (roadInfo.HasXSection == false && dOffset == 0.0)
            {
                return OwnerProDocument.RoadStore.TryLocateStationPoint(roadInfo.RoadID, roadInfo.Hal, roadInfo.AlignmentPolySeg, dStation, out offsetStationPt, out dXSectionAngle);
            }

            ProXSection xSec;
            if (OwnerProDocument.RoadStore.GetXSectionWithSlopes(roadInfo, new StationPoint(null, dStation), out xSec))
            {
                offsetStationPt = xSec.GetOffsetLoc(dOffset);
                // The angle returned here is the cross-section's plan azimuth, which
                // ConvertPlanCoordsToXS and ConvertXSCoordsToPlan use as their bearing.
                dXSectionAngle = xSec.PlanAzimuth;
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns false on a closed alignment rather than throwing. On success, dOffset keeps the
        /// value the store computed.
        /// </summary>
        public bool GetStationOffsetOfPoint(NLLocation loc, out StationPoint stationPt, out double dOffset, bool bAllowPastLineEnds)
        {
            stationPt = StationPoint.InvalidStationPoint;
            dOffset = InvalidValue;

            if (this.roadInfo == null)
                return false;
            
            double dStation;
            if (OwnerProDocument.RoadStore.GetStationOffset(roadInfo, loc, out dStation, out dOffset, bAllowPastLineEnds) == false)
                return false;
            
            // Rejects stations outside the start and end stations and resets the offset to
            // InvalidValue. For example, with start 0 and end 500, station 520 fails unless
            // bAllowPastLineEnds is true.
            if (bAllowPastLineEnds == false)
            {
                if (dStation < this.StartStationPoint.Station || dStation > this.EndStationPoint.Station)
                {
                    dOffset = InvalidValue;
                    return false;
                }
            }
            
            // The centreline point comes from the cross-section at offset 0 when one exists.
            // Otherwise, or if that lookup fails, it comes from the direct alignment lookup.
            if (roadInfo.HasXSection)
            {
                ProXSection xSec = null;
                if (OwnerProDocument.RoadStore.GetXSectionWithSlopes(roadInfo, new StationPoint(null, dStation), out xSec))
                {
                    stationPt = new StationPoint(xSec.GetOffsetLoc(0.0), dStation);
                    return true;
                }
            }
            
            NLLocation offsetStationPt;
            double dXSectionAngle;
            if (OwnerProDocument.RoadStore.TryLocateStationPoint(roadInfo.RoadID, roadInfo.Hal, roadInfo.AlignmentPolySeg, dStation, out offsetStationPt, out dXSectionAngle) == false)
                return false;
            
            stationPt = new StationPoint(offsetStationPt, dStation);
            return true;
        }
        
        /// <summary>
        /// Returns InvalidValue when the point falls outside the road's station range, because
        /// past-ends is not allowed here, or when no cross-section loads.
        /// </summary>
        public double GetSurfaceGradeFromXSection(NLLocation loc, double roadSubgrade, ShapeOffsetType subgradeType)
        {
            double dResElev = InvalidValue;
            
            double dStation;
            double dOffset;
            if (OwnerProDocument.RoadStore.GetStationOffset(roadInfo, loc, out dStation, out dOffset, false) == false)
                return InvalidValue;
            
            ProXSection    xSec = null;
            StationPoint stationPt;
            // With cross-sections the station point carries no location. Without them, its
            // centreline location is looked up first and passed to TryLoadXSection.
            if (roadInfo.HasXSection)
            {
                stationPt = new StationPoint(null, dStation);
            }
            else
            {
                NLLocation offsetStationPt;
                double dXSectionAngle;
                if (OwnerProDocument.RoadStore.TryLocateStationPoint(roadInfo.RoadID, roadInfo.Hal, roadInfo.AlignmentPolySeg, dStation, out offsetStationPt, out dXSectionAngle) == false)
                    return InvalidValue;
                
                stationPt = new StationPoint(offsetStationPt, dStation);
            }

            if (OwnerProDocument.RoadStore.TryLoadXSection(roadInfo, stationPt, out xSec) == false || xSec == null)
                return InvalidValue;
            
            // Exact zero test: any nonzero subgrade, however small, builds a derived cross-section
            // before the elevation is read.
            if (roadSubgrade == 0.0)
            {
                // Get surface grade by using offset location along a cross-section.
                dResElev = xSec.GetOffsetLoc(dOffset).z;
            }
            else
            {
                // Get surface grade by using offset location along a cross-section that
                // is generated based upon road subgrade value.
                IGCXSection tempXSec = xSec.CreateGradeOffsetXSection(roadSubgrade, subgradeType);
                dResElev = tempXSec.GetOffsetLoc(dOffset).z;
            }
            
            return dResElev;
        }
        
        /// <summary>
        /// The plain section from TryGetXSection; the overload below can include slopes instead.
        /// </summary>
        public IGCXSection GetXSection(StationPoint stationPt)
        {
            ProXSection xSec;
            if (OwnerProDocument.RoadStore.TryGetXSection(roadInfo, stationPt, out xSec) == false)
                return null;

            return xSec;
        }
        
        public IGCXSection GetXSection(StationPoint stationPt, bool bIncludeSlopes)
        {
            if (bIncludeSlopes == false)
                return GetXSection(stationPt);

            ProXSection xSec;
            if (OwnerProDocument.RoadStore.GetXSectionWithSlopes(roadInfo, stationPt, out xSec) == false)
                return null;

            return xSec;
        }
        
        /// <summary>
        /// Falls back to plain station text when the alignment is closed, the Hal has no station
        /// segments, the station is the sentinel, or the segment lookup fails. Otherwise it appends
        /// the segment ID to the station within its segment. For example, station 300 inside
        /// segment 2 gives the formatted 300 followed by ":2", which FromCustomString parses back.
        /// </summary>
        public NLSmartString ToCustomString(double dStation, bool forEdit, bool appendUnits, object formatUnit)
        {
            if (this.roadInfo == null || OwnerProDocument.RoadStore.HasStationSegments(roadInfo.Hal) == false ||
                dStation == InvalidValue)
            {
                return FormatX.FormatPlainStation(dStation, forEdit, (StationFormats)formatUnit);
            }

            double dTransStation;
            int iSegmentID;
            if (OwnerProDocument.RoadStore.GetSegmentStation(roadInfo, dStation, out dTransStation, out iSegmentID) == false)
            {
                return FormatX.FormatPlainStation(dStation, forEdit, (StationFormats)formatUnit);
            }

            string sTransStation = FormatX.FormatPlainStation(dTransStation, forEdit, (StationFormats)formatUnit).ToString();
            return NLSmartString.FromFixedText(sTransStation + ":" + iSegmentID);
        }

        /// <summary>
        /// Produces the same text as the overload above.
        /// </summary>
        public NLSmartString ToCustomString(double dStation, bool forEdit, bool appendUnits, int precision, object formatUnit)
        {
            if (this.roadInfo == null || OwnerProDocument.RoadStore.HasStationSegments(roadInfo.Hal) == false ||
                dStation == InvalidValue)
            {
                return FormatX.FormatPlainStation(dStation, forEdit, (StationFormats)formatUnit);
            }

            double dTransStation;
            int iSegmentID;
            if (OwnerProDocument.RoadStore.GetSegmentStation(roadInfo, dStation, out dTransStation, out iSegmentID) == false)
            {
                return FormatX.FormatPlainStation(dStation, forEdit, (StationFormats)formatUnit);
            }

            string sTransStation = FormatX.FormatPlainStation(dTransStation, forEdit, (StationFormats)formatUnit).ToString();
            return NLSmartString.FromFixedText(sTransStation + ":" + iSegmentID);
        }
        
        /// <summary>
        /// Closed alignments give InvalidValue even for plain text. Text without a colon is treated
        /// as segment 1.
        /// </summary>
        public double FromCustomString(string sFrom, object formatUnit)
        {
            int iSegmentID = 1;
            double dStation;
            if (this.roadInfo == null)
                return InvalidValue;

            int indexOfColon = sFrom.IndexOf(':');
            if (indexOfColon >= 0)
            {
                // Everything after the first colon must parse as an integer, so "300:2" yields
                // segment 2, while "300:x" or a second colon fails.
                string sSegmentID = sFrom.Substring(indexOfColon + 1);
                if (int.TryParse(sSegmentID, out iSegmentID) == false)
                    return InvalidValue;
                // Removes the colon and the ID from the end, leaving the station text, for example
                // "300".
                sFrom = sFrom.Substring(0, sFrom.Length - (sSegmentID.Length + 1));
            }

            if (iSegmentID == 0)
                return InvalidValue;

            if (FormatX.ParsePlainStation(sFrom, (StationFormats)formatUnit, out dStation) == false)
                return InvalidValue;

            // Segment 1 needs no mapping, so a plain number round-trips without any
            // station-segment lookup.
            if (iSegmentID == 1)
                return dStation;

            if (OwnerProDocument.RoadStore.HasStationSegments(roadInfo.Hal) == false)
                return InvalidValue;

            // Maps the station within segment iSegmentID back to the overall station, overwriting
            // dStation.
            if (OwnerProDocument.RoadStore.GetStationFromSegment(roadInfo, dStation, iSegmentID, out dStation) == false)
                return InvalidValue;

            return dStation;
        }

        #endregion Interface IGCAlignment Implementations

        public int GetNumberOfStationEquations()
        {
            return this.OwnerProDocument.RoadStore.GetEquationCount(this.roadInfo);
        }
        
        /// <summary>
        /// The ref parameters are passed as out, so their incoming values are ignored and
        /// overwritten.
        /// </summary>
        public bool GetStationEquation(int ndx, ref double backStation, ref double aheadStation)
        {
            return this.OwnerProDocument.RoadStore.TryGetStationEquation(this.roadInfo, ndx, out backStation, out aheadStation);
        }
		
        /// <summary>
        /// Null-safe, unlike IsElevationDefined below, which throws on a closed alignment.
        /// </summary>
        public bool IsXSectionDefined
        {
            get {
                if (this.roadInfo == null)
                    return false;
                
                return this.roadInfo.HasXSection;
            }
        }

        /// <summary>
        /// Elevations are available either from cross-sections or from a roadway that the store
        /// reports for this road ID.
        /// </summary>
        public bool IsElevationDefined
        {
            get {
                if (this.roadInfo.HasXSection)
                    return true;

                return this.OwnerProDocument.RoadStore.HasRoadway(this.roadInfo.RoadID);
            }
        }

        /// <summary>
        /// Loads cross-sections on first use. The load does nothing while ShouldShowRoadXSections
        /// is false, so the count is then 0.
        /// </summary>
        public long XSectionLinesNum
        {
            get {
                if (this.IsXSectionDefined == false)
                    return 0L;
                
                if (this.xSections == null)
                    this.CreateXSectionLines(null);
                
                if (this.xSections == null ||
                    this.xSections.NumberOfXSections <= 0)
                    return 0L;
                
                return this.xSections.NumberOfXSections;
            }
        }

        /// <summary>
        /// Uses the same lazy load as XSectionLinesNum and returns null when nothing is available.
        /// </summary>
        public List<SCS900Polyline> GetXSectionLines()
        {
            if (this.IsXSectionDefined == false)
                return null;
            
            if (this.xSections == null)
                this.CreateXSectionLines(null);
            
            if (this.xSections == null ||
                this.xSections.NumberOfXSections <= 0)
                return null;
            
            List<SCS900Polyline> l_XSectionLines = new List<SCS900Polyline>();
            SCS900Polyline l_XSectionLine = null;
            int l_iSegment = 0;
            IGCSegment l_XSSegment = null;
            for (int i = 0; i < this.xSections.NumberOfXSections; i++)
            {
                // Each polyline of each cross-section becomes one SCS900Polyline in the result.
                foreach (IGCPolyline l_XSPolyline in this.xSections.GetXSection(i).GetPolylines(uint.MaxValue))
                {
                    l_XSectionLine = new SCS900Polyline();
                    l_iSegment = 0;
                    while (l_iSegment < l_XSPolyline.SegmentCount)
                    {
                        l_XSSegment = l_XSPolyline.GetSegment(l_iSegment);
                        // Only segments whose two end points are both visible are copied. A
                        // polyline with no visible segments still adds an empty line, so the list
                        // keeps one entry per polyline.
                        if (l_XSSegment.Point1.IsVisible() && l_XSSegment.Point2.IsVisible())
                            l_XSectionLine.AddSegment(new NLLineSegment(l_XSSegment.Point1.Location, l_XSSegment.Point2.Location, false, 0.0, 0.0));

                        ++l_iSegment;
                    }

                    l_XSectionLines.Add(l_XSectionLine);
                }
            }
            return l_XSectionLines;
        }
        #region Specail implementation for 900 only...

        /// <summary>
        /// Get Tangent points from Alignment polyline.
        /// </summary>
        /// <returns></returns>
        public Dictionary<StationPoint, AlignmentPointType> GetTangentStations()
        {
            // Passes through to the roadway polyline, so it needs an open alignment.
            return this.roadwayPolyline.GetTangentStations();
        }

        /// <summary>
        /// Returns the live record, not a copy, and null when the alignment is closed.
        /// </summary>
        public ProRoadInfo GetProRoadInfo()
        {
            return this.roadInfo;
        }
        #endregion Specail implementation for 900 only...
    }
}
