using System;
using System.Collections.Generic;
using System.Linq;

using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.Data.ProData
{
    /// <summary>
    /// A polyline that represents a roadway in a pro file.
    /// </summary>
    public class ProRoadwayPolyline : ProPolyline
    {
        /// <summary>
        /// Locations of tangent points in the pro file
        /// </summary>
        private Dictionary<StationPoint, AlignmentPointType> m_tangentPoints;

        /// <summary>
        /// Locations of tangent points computed from template attributes. These
        /// will not be included in the output files if the corresponding template
        /// is not visible.
        /// </summary>
        private Dictionary<StationPoint, AlignmentPointType> m_tangentPointsFromTemplates;

        /// <summary>
        /// Which road polyline are we?
        /// </summary>
        public int RoadIndex { get { return m_nRoadIndex; } }

        /// <summary>
        /// Which road are we?
        /// </summary>
        private readonly int m_nRoadIndex;

        /// <summary>
        /// The name of the road from the docuement.
        /// </summary>
        private readonly string m_roadName;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ownerDocument"></param>
        public ProRoadwayPolyline(ProDocument ownerDocument, int nRoadIndex, string roadName) : base(ownerDocument)
        {
            m_nRoadIndex = nRoadIndex;
            m_tangentPoints = new Dictionary<StationPoint, AlignmentPointType>();
            m_tangentPointsFromTemplates = new Dictionary<StationPoint, AlignmentPointType>();
            m_roadName = roadName;
        }

        public override object this[ShapeAttribute attribute]
        {
            get
            {
                // The Description attribute is answered with the road name; all others fall
                // through to the base polyline.
                if (attribute == PolylineAttributes.Description)
                {
                    return m_roadName;
                }
                else
                {
                    return base[attribute];
                }
            }
        }

        /// <summary>
        /// Name of the roadway.
        /// </summary>
        public override string ToString()
        {
            return m_roadName;
        }

        /// <summary>
        /// Dictionary.Add throws if an equal StationPoint key is already present; no station
        /// tolerance is applied here, unlike AddTangentPtFromTemplates.
        /// </summary>
        public void AddTangentPt(NLLocation loc, double station, AlignmentPointType type)
        {
            m_tangentPoints.Add(new StationPoint(loc, station), type);
        }

        /// <summary>
        /// Sorts the tangent points in the roadway by station
        /// </summary>
        public void SortTangentPoints()
        {
            // Rebuilds the map so that enumeration runs in ascending station; a freshly filled
            // Dictionary with no removals enumerates in insertion order. A caller still holding
            // the previous instance from GetTangentStations keeps the unsorted map.
            Dictionary<StationPoint, AlignmentPointType> sorted = new Dictionary<StationPoint, AlignmentPointType>();

            foreach (KeyValuePair<StationPoint, AlignmentPointType> kvp in m_tangentPoints.OrderBy(pair => pair.Key.Station))
            {
                sorted.Add(kvp.Key, kvp.Value);
            }

            m_tangentPoints = sorted;
 
        }

        /// <summary>
        /// Strips only the points added through AddTangentPtFromTemplates, looked up by the same
        /// keys, so points read from the pro file stay.
        /// </summary>
        public void RemoveTangentPtsFromTemplates()
        {
            foreach (KeyValuePair<StationPoint, AlignmentPointType> kvp in m_tangentPointsFromTemplates)
            {
                m_tangentPoints.Remove(kvp.Key);
            }

            m_tangentPointsFromTemplates.Clear();
        }

        public void AddTangentPtFromTemplates(NLLocation loc, double station, AlignmentPointType type)
        {
            // first check whether we have a tangent point at this station from the xml
            foreach (KeyValuePair<StationPoint, AlignmentPointType> kvp in m_tangentPoints)
            {
                // a tangent point at (nearly) the same station already exists
                if (NLMath.IsZeroStationDistance(Math.Abs(station - kvp.Key.Station)))
                {
                    // we have one, so don't add another one
                    return;
                }
            }            

            // Only PC, PT and RoadAlignment are kept; the same key goes into both maps so
            // RemoveTangentPtsFromTemplates can find it later.
            StationPoint p = new StationPoint(loc, station);
            switch (type)
            {
                case AlignmentPointType.PC: m_tangentPoints.Add(p, AlignmentPointType.PC); m_tangentPointsFromTemplates.Add(p, AlignmentPointType.PC); break;
                case AlignmentPointType.PT: m_tangentPoints.Add(p, AlignmentPointType.PT); m_tangentPointsFromTemplates.Add(p, AlignmentPointType.PT); break;
                case AlignmentPointType.RoadAlignment: m_tangentPoints.Add(p, type); m_tangentPointsFromTemplates.Add(p, type); break;
                default: return;
            }
            // Re-sorted after every add, so the map stays in station order between calls.
            SortTangentPoints();
        }

        /// <summary>
        /// Returns the live map, not a copy; changes made by callers affect this roadway.
        /// </summary>
        public Dictionary<StationPoint, AlignmentPointType> GetTangentStations()
        {
            return m_tangentPoints;
        }

        /// <summary>
        /// Update the station origin of the polyline.
        /// </summary>
        public override void UpdateStationOrigin()
        {
            ProDocument document = (ProDocument)OwnerDocument;
            // Only the road the document currently selects takes the road store's start station;
            // other roads keep their origin.
            if (document.GetRoadId() == m_nRoadIndex)
            {
                m_dStationOrigin = document.RoadStore.GetStartStation();
            }
        }
    }
}
