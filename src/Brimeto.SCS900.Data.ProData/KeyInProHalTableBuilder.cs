/*
 * Collects horizontal alignment elements in order and turns them into one of two geometry records,
 * chosen by the IsPIBased flag. In segment mode it builds a TpPolyseg from a point of beginning
 * followed by lines, arcs and spirals; in PI mode it builds a TpPolyline from PI nodes. Callers
 * add elements, call CreateRecord, and then read stations or tangent points, convert the result to
 * an SCS900Polyline, or store it as a HAL table. In segment mode each solved segment writes its
 * computed end coordinates, and any azimuth taken from the previous segment, back onto the element
 * object. Most queries first check that the record for the current mode exists and return false,
 * kOffScreenValue or nothing when it does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Resources;
using Brimeto.Notelib;
using System.Diagnostics.CodeAnalysis;

namespace Brimeto.SCS900.Data.ProData
{
    /// <summary>
    /// This class provides a way to create a HAL record in KeyPro by specifying individual HAL elements.
    /// It internally uses TpPolyseg to create a polyseq and TpPolyline to create a polyline
    /// </summary>
    public class KeyInProHalTableBuilder
    {
        /// <summary>
        /// Value used when a station or azimuth is not available.
        /// </summary>
        private const double kOffScreenValue = -9.99e+27;

        /// <summary>
        /// Elements added to the builder.
        /// </summary>
        private List<IHalElement> m_elements;

        /// <summary>
        /// In case of PI based input, use polyline otherwise use polyseq.
        /// </summary>
        protected bool m_isPIBased;

        /// <summary>
        /// Creates an empty builder.
        /// </summary>
        public KeyInProHalTableBuilder()
        {
            // Elements are kept in insertion order, and CreateRecord relies on that order: each
            // segment starts where the previous one ended.
            m_elements = new List<IHalElement>();
        }

        /// <summary>
        /// Gets elements in a collection.
        /// </summary>
        public IEnumerable<IHalElement> Elements
        {
            // Returns the underlying list rather than a copy, so elements added later through
            // AddElement show up in an enumeration already handed out.
            get { return m_elements; }
        }

        /// <summary>
        /// Gets or sets whether the input is PI based.
        /// </summary>
        internal bool IsPIBased
        {
            // Every record method branches on this flag, so changing it after CreateRecord makes
            // later calls use the other record, which may not have been built.
            get { return m_isPIBased; }
            set { m_isPIBased = value; }
        }

        /// <summary>
        /// Converts the HAL record to polyline
        /// </summary>
        /// <param name="polyline">Destination Polyline</param>
        /// <returns>true if success</returns>
        public bool ConvertToPolyline(ref SCS900Polyline polyline, ref Dictionary<StationPoint, AlignmentPointType> tangentPoints)
        {
            // In segment mode the polyseq is not built here, so CreateRecord must already have
            // run. The explicit bool conversion of m_polyseq decides whether there is anything to
            // convert.
            if (!m_isPIBased)
            {
                if (!(bool)m_polyseq)
                {
                    return false;
                }
                return (m_polyseq.ConvertPolysegToPolyline(ref polyline, 30, this.GetStartStation(), ref tangentPoints));
            }
            // In PI mode a missing record is built on demand before conversion.
            if (m_polyline.GetRecord() <= 0)
            {
                CreateRecord();
            }
            return m_polyline.ConvertPolylineToSCS900Polyline(ref polyline, this.GetStartStation(), ref tangentPoints);
        }

        /// <summary>
        /// Converts the HAL record to polyseq or polyline (based on PI based input)
        /// </summary>
        /// <returns>true if success</returns>
        public bool CreateRecord()
        {
            // Segment mode walks the elements once, appending each solved piece to m_polyseq and
            // using the end node of the previous piece as the start of the next.
            if (!m_isPIBased)
            {
                TpPoint startPoint = null;
                // Stays at kOffScreenValue for the first two elements, because a previous azimuth
                // is only read from index 2 onward.
                double lastAzimuth = kOffScreenValue;
                if (m_polyseq != null)
                {
                    // Clearing first lets CreateRecord be called again after elements change
                    // without appending onto an old chain.
                    m_polyseq.Clear();
                }
                for (int i = 0; i < m_elements.Count; i++)
                {
                    if (i == 0)
                    {
                        m_polyseq.Init();
                    }
                    else
                    {
                        // For every element after the first, startPoint becomes the current last
                        // node, so a segment at index 1 starts at the point added at index 0. At
                        // index 0 startPoint is still null.
                        m_polyseq.GetLastNode(ref startPoint);
                        if (i >= 2)
                        {
                            // The last azimuth is turned into the radian direction form that
                            // GetNorthAzimuthInDegree undoes. For example, 30 degrees gives π/2 −
                            // π/6 = π/3, and GetNorthAzimuthInDegree(π/3) gives back 30.
                            lastAzimuth = GetDirectionFromNorthAzimuth(m_polyseq.GetLastAzimuth(default(GeoAPI.DPT2D)));
                        }
                    }
                    IHalElement element = m_elements[i];
                    if (element is HalPOBElement)
                    {
                        HalPOBElement pob = (HalPOBElement)element;
                        TpPoint point = new TpPoint(pob.Easting, pob.Northing);
                        // Append returns the polyseq to keep using, so the field is reassigned on
                        // every append.
                        m_polyseq = m_polyseq.Append(point);
                    }
                    else if (element is HalSegmentLine)
                    {
                        HalSegmentLine halSegmentLine = (HalSegmentLine)element;
                        TpLine line = new TpLine();
                        // The element's own NorthAzimuth goes through the same
                        // GetNorthAzimuthInDegree conversion as lastAzimuth, so both are handled
                        // as radian direction values.
                        double azimuth = halSegmentLine.NorthAzimuth;
                        if (NLConstants.IsMissingValue(halSegmentLine.NorthAzimuth))
                        {
                            azimuth = lastAzimuth;
                            // The borrowed azimuth is also stored on the element, so the caller
                            // can see which value was used.
                            halSegmentLine.UseCalculatedAzimuth(lastAzimuth);
                        }
                        if (line.Solve(startPoint, this.GetNorthAzimuthInDegree(azimuth), halSegmentLine.Length))
                        {
                            m_polyseq = m_polyseq.Append(line);
                            TpPoint lastNode = new TpPoint();
                            m_polyseq.GetLastNode(ref lastNode);
                            // The new last node's Y is passed as northing and X as easting,
                            // matching the (Easting, Northing) order used to build the POB point.
                            halSegmentLine.SetNorthEast(lastNode.Y(), lastNode.X());
                        }
                        else
                        {
                            // failed to add line
                            return false;
                        }
                    }
                    else if (element is HalSegmentArc)
                    {
                        HalSegmentArc halSegmentArc = (HalSegmentArc)element;
                        TpCurve curve = new TpCurve();
                        double azimuth = halSegmentArc.NorthAzimuth;
                        if (NLConstants.IsMissingValue(halSegmentArc.NorthAzimuth))
                        {
                            azimuth = lastAzimuth;
                            halSegmentArc.UseCalculatedAzimuth(lastAzimuth);
                        }
                        // Left curves pass −1 and any other direction passes 1 as the turn sign.
                        if (curve.Solve(startPoint, GetNorthAzimuthInDegree(azimuth), halSegmentArc.Radius, halSegmentArc.Length, (halSegmentArc.Direction == CurveDirection.Left ? -1 : 1)))
                        {
                            m_polyseq = m_polyseq.Append(curve);
                            TpPoint lastNode = new TpPoint();
                            m_polyseq.GetLastNode(ref lastNode);
                            halSegmentArc.SetNorthEast(lastNode.Y(), lastNode.X());
                        }
                        else
                        {
                            // failed to add curve
                            return false;
                        }
                    }
                    else if (element is HalSegmentSpiralIn)
                    {
                        HalSegmentSpiralIn halSegmentSpiralIn = (HalSegmentSpiralIn)element;
                        TpSpiral spiral = new TpSpiral();
                        double azimuth = halSegmentSpiralIn.NorthAzimuth;
                        if (NLConstants.IsMissingValue(halSegmentSpiralIn.NorthAzimuth))
                        {
                            azimuth = lastAzimuth;
                            halSegmentSpiralIn.UseCalculatedAzimuth(lastAzimuth);
                        }
                        // A spiral-in passes 0 as the first radius argument and the element's
                        // radius as the second; the spiral-out below swaps them.
                        if (spiral.Solve(startPoint, GetNorthAzimuthInDegree(azimuth), 0, halSegmentSpiralIn.Radius, halSegmentSpiralIn.Length, (halSegmentSpiralIn.Direction == CurveDirection.Left ? -1 : 1)))
                        {
                            m_polyseq = m_polyseq.Append(spiral);
                            TpPoint lastNode = new TpPoint();
                            m_polyseq.GetLastNode(ref lastNode);
                            halSegmentSpiralIn.SetNorthEast(lastNode.Y(), lastNode.X());
                        }
                        else
                        {
                            // failed to add spiral
                            return false;
                        }
                    }
                    else if (element is HalSegmentSpiralOut)
                    {
                        HalSegmentSpiralOut halSegmentSpiralOut = (HalSegmentSpiralOut)element;
                        TpSpiral spiral = new TpSpiral();
                        double azimuth = halSegmentSpiralOut.NorthAzimuth;
                        if (NLConstants.IsMissingValue(halSegmentSpiralOut.NorthAzimuth))
                        {
                            azimuth = lastAzimuth;
                            halSegmentSpiralOut.UseCalculatedAzimuth(lastAzimuth);
                        }
                        if (spiral.Solve(startPoint, GetNorthAzimuthInDegree(azimuth), halSegmentSpiralOut.Radius, 0, halSegmentSpiralOut.Length, (halSegmentSpiralOut.Direction == CurveDirection.Left ? -1 : 1)))
                        {
                            m_polyseq = m_polyseq.Append(spiral);
                            TpPoint lastNode = new TpPoint();
                            m_polyseq.GetLastNode(ref lastNode);
                            halSegmentSpiralOut.SetNorthEast(lastNode.Y(), lastNode.X());
                        }
                        else
                        {
                            // failed to add spiral
                            return false;
                        }
                    }
                    else if (element is HalSegmentCombiningSpiral)
                    {
                        HalSegmentCombiningSpiral halSegmentCombiningSpiral = (HalSegmentCombiningSpiral)element;
                        // A combining spiral needs an arc directly before it and fails otherwise,
                        // including at index 0.
                        HalSegmentArc arc1 = i > 0 ? m_elements[i - 1] as HalSegmentArc : null;
                        if (arc1 == null)
                        {
                            return false;
                        }
                        else
                        {
                            TpSpiral spiral = new TpSpiral();
                            double azimuth = halSegmentCombiningSpiral.NorthAzimuth;
                            if (NLConstants.IsMissingValue(halSegmentCombiningSpiral.NorthAzimuth))
                            {
                                azimuth = lastAzimuth;
                                halSegmentCombiningSpiral.UseCalculatedAzimuth(lastAzimuth);
                            }
                            // The second radius comes from the next element only when that element
                            // is an arc; at the end of the list or before a non-arc it stays 0.
                            double radius2 = 0;
                            if (i < (m_elements.Count() - 1))
                            {
                                if (m_elements[i + 1] is HalSegmentArc)
                                {
                                    radius2 = ((HalSegmentArc)m_elements[i + 1]).Radius;
                                }
                            }
                            // The turn sign is taken from the preceding arc, not from the spiral
                            // element itself.
                            if (spiral.Solve(startPoint, GetNorthAzimuthInDegree(azimuth), arc1.Radius, radius2, halSegmentCombiningSpiral.Length, (arc1.Direction == CurveDirection.Left ? -1 : 1)))
                            {
                                m_polyseq = m_polyseq.Append(spiral);
                                TpPoint lastNode = new TpPoint();
                                m_polyseq.GetLastNode(ref lastNode);
                                halSegmentCombiningSpiral.SetNorthEast(lastNode.Y(), lastNode.X());
                            }
                            else
                            {
                                // failed to add spiral
                                return false;
                            }
                        }
                    }
                }
                UpdateBeginStation();
                // Success means the polyseq ended up with a header. An empty element list leaves
                // the loop without appending anything.
                return (m_polyseq.GetHeader() != IntPtr.Zero);
            }
            else
            {
                // PI mode rebuilds the polyline node by node; elements that are not
                // HalPIBasedElement are skipped.
                m_polyline.ResetRecord(true);
                for (int i = 0; i < m_elements.Count; ++i)
                {
                    IHalElement element = m_elements[i];
                    HalPIBasedElement piBased = element as HalPIBasedElement;
                    if (piBased == null) continue;
                    double x = TpAPI.MetersToTpUnits(piBased.Easting);
                    double y = TpAPI.MetersToTpUnits(piBased.Northing);
                    // Only some slots are filled: index 0 holds the radius for arcs and spirals,
                    // and indexes 1 and 2 hold the spiral-in and spiral-out lengths. Every other
                    // slot stays 0, and a plain PI node has all seven at 0.
                    double[] curveParams = new double[7];
                    if (element is HalPISpiral || element is HalPIArc)
                    {
                        double tempRadius = ((element is HalPIArc) ? ((HalPIArc)element).Radius : ((HalPISpiral)element).Radius);
                        curveParams[0] = TpAPI.MetersToTpUnits(tempRadius);
                    }
                    if (element is HalPISpiral)
                    {
                        HalPISpiral spiral = element as HalPISpiral;
                        curveParams[1] = TpAPI.MetersToTpUnits(spiral.SpiralIn);
                        curveParams[2] = TpAPI.MetersToTpUnits(spiral.SpiralOut);
                    }

                    TpPlineNode.ITEMTYPE type = TpPlineNode.ITEMTYPE.POB;
                    switch (element.Type)
                    {
                        // Unknown types fall through to POB, and PIEmpty is mapped to PTS in the
                        // same way as PIPts.
                        default:
                        case HalElementType.PIPOB:
                            type = TpPlineNode.ITEMTYPE.POB;
                            break;
                        case HalElementType.PIArc:
                            type = TpPlineNode.ITEMTYPE.ARC;
                            break;
                        case HalElementType.PIPts:
                            type = TpPlineNode.ITEMTYPE.PTS;
                            break;
                        case HalElementType.PISpiral:
                            type = TpPlineNode.ITEMTYPE.SPIRAL;
                            break;
                        case HalElementType.PIEmpty:
                            type = TpPlineNode.ITEMTYPE.PTS;
                            break;
                    }
                    TpPlineNode node = new TpPlineNode(type, x, y, curveParams);
                    m_polyline.AppendNode(node);
                }
                // The record is created only after all nodes are appended, and its begin station
                // is set afterwards.
                m_polyline.CreateRecord();
                UpdateBeginStation();
                return m_polyline.GetRecord() > 0;
            }
        }

        /// <summary>
        /// Converts the bearing to direction (use only when creating spiral who lacks North Azimuth)
        /// </summary>
        /// <param name="dAngleInDegree"></param>
        /// <returns></returns>
        public double GetDirectionFromNorthAzimuth(double dAngleInDegree)
        {
            // Degrees to radians, then measured from the other axis. For example, 90 degrees gives
            // π/2 − π/2 = 0, and 0 degrees gives π/2.
            double dAngle = dAngleInDegree * Math.PI / 180.0;
            return (Math.PI / 2 - dAngle);
        }

        /// <summary>
        /// Converts the North Azimuth angle to degree.
        /// </summary>
        /// <param name="dAngle"></param>
        /// <returns>Bearing angle in degree</returns>
        public double GetNorthAzimuthInDegree(double dAngle)
        {
            // Inverse of GetDirectionFromNorthAzimuth: an input of 0 gives (π/2)·180/π = 90
            // degrees.
            double dAngleInRadian = (Math.PI / 2 - dAngle);
            return (dAngleInRadian / Math.PI * 180);
        }

        /// <summary>
        /// Adds element to KeyInProHal builder object
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool AddElement(IHalElement element)
        {
            // No checks are made here, so duplicates and any ordering are accepted; problems only
            // show up when CreateRecord fails.
            m_elements.Add(element);
            return true;
        }

        /// <summary>
        /// Removes all elements from KeyInProHal builder object
        /// </summary>
        public void RemoveAll()
        {
            // Resets both records and the elements but leaves the PI-based flag unchanged.
            m_polyline.ResetRecord(true);
            m_polyseq.Clear();
            m_elements.Clear();
        }

        /// <summary>
        /// Gets start sation.
        /// </summary>
        /// <returns></returns>
        public double GetStartStation()
        {
            double startSta = 0;
            // Uses the station of the first HalPOBElement in list order and ignores any later
            // ones. Returns 0 when there is none.
            foreach (IHalElement element in m_elements)
            {
                HalPOBElement p = element as HalPOBElement;
                if (p != null)
                {
                    startSta = p.Station;
                    return startSta;
                }
            }
            return startSta;
        }

        /// <summary>
        /// Sets the begin station of the polyline
        /// </summary>
        /// <returns>True if it succeeds</returns>
        public bool UpdateBeginStation()
        {
            // Both branches return false without changes when the record for the current mode has
            // not been built.
            if (!m_isPIBased)
            {
                if (m_polyseq == null)
                {
                    return false;
                }
                if (m_polyseq.GetHeader() == IntPtr.Zero)
                {
                    return false;
                }
                return (m_polyseq.SetBeginStation(GetStartStation()));
            }
            if (m_polyline.GetRecord() <= 0)
            {
                return false;
            }
            return (m_polyline.SetBeginStation(GetStartStation()));
        }

        /// <summary>
        /// Gets the end station of the polyline
        /// </summary>
        /// <returns>End Station</returns>
        public double GetEndStation()
        {
            if (!m_isPIBased)
            {
                if (m_polyseq == null)
                {
                    // kOffScreenValue is returned instead of a station when no record exists, so
                    // callers must test for it.
                    return kOffScreenValue;
                }
                if (m_polyseq.GetHeader() == IntPtr.Zero)
                {
                    return kOffScreenValue;
                }
                return (m_polyseq.GetEndStation());
            }
            else
            {
                if (m_polyline.GetRecord() <= 0)
                {
                    return kOffScreenValue;
                }
                return (m_polyline.GetEndStation());
            }
        }

        /// <summary>
        /// Save the polyline as a HAL table
        /// </summary>
        /// <param name="sHal"></param>
        /// <param name="bOverwrite">True if you want to overwrite if the file exists</param>
        /// <returns></returns>
        public bool StoreAsHal(string sHal, bool bOverwrite)
        {
            bool result = false;
            if (!m_isPIBased)
            {
                result = m_polyseq.StoreAsHAL(sHal, bOverwrite);
            }
            else
            {
                result = m_polyline.StoreAsHAL(sHal, bOverwrite);
            }
            // A failed store discards the elements and both records, so the builder must be filled
            // again before retrying.
            if (!result)
            {
                this.RemoveAll();
            }
            return result;
        }

        /// <summary>
        /// Gets the all tangend points of the polyseq
        /// </summary>
        /// <param name="points">points</param>
        public void GetTangentPoints(Dictionary<StationPoint, AlignmentPointType> points)
        {
            // Fills the caller's dictionary in place. When the current mode has no record, the
            // dictionary is left untouched.
            if (!m_isPIBased)
            {
                if (m_polyseq == null)
                {
                    return;
                }
                if (m_polyseq.GetHeader() == IntPtr.Zero)
                {
                    return;
                }
                m_polyseq.GetPolysegTangentPoints(points);
                return;
            }
            else
            {
                if (m_polyline.GetRecord() <= 0)
                {
                    return;
                }
                m_polyline.GetPolysegTangentPoints(points);
            }
        }

        /// <summary>
        /// Validates if the current polyline has all curves satified within its given radius size
        /// (in case of PI based input)
        /// </summary>
        /// <returns>True if valid otherwise return false.
        /// It will return one error information through the ref argument</returns>
        public bool ValidateCurveParameters(ref RoadErrorInfo<HalElementData> errorInfo)
        {
            // Segment input is not checked here and always counts as valid.
            if (!m_isPIBased)
            {
                return true;
            }
            else
            {
                int numRecords = m_polyline.GetRecord();
                if (numRecords <= 0)
                {
                    // Fails when no record exists, without setting errorInfo.
                    return false;
                }
                for (int i = 0; i < m_elements.Count; ++i)
                {
                    IHalElement element = m_elements[i];
                    if (element is HalEmptyElement) continue;
                    if (element is HalPIArc)
                    {
                        HalPIArc arc = element as HalPIArc;
                        // Passes the element's list index, counting skipped and non-PI elements.
                        // The first arc or spiral that does not fit its radius stops the loop and
                        // is reported with that index and the Radius field.
                        if (!m_polyline.IsCurveFit(i, arc.Radius))
                        {
                            errorInfo = new RoadErrorInfo<HalElementData>(SCS900Strings.Err_CurveNotValid, i, HalElementData.Radius);
                            return false;
                        }
                    }
                    else if (element is HalPISpiral)
                    {
                        HalPISpiral spiral = element as HalPISpiral;
                        if (!m_polyline.IsCurveFit(i, spiral.Radius))
                        {
                            errorInfo = new RoadErrorInfo<HalElementData>(SCS900Strings.Err_CurveNotValid, i, HalElementData.Radius);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Both records are created with the builder and are replaced only when Append returns a
        /// new polyseq.
        /// </summary>
        protected TpPolyseg m_polyseq = new TpPolyseg();
        protected TpPolyline m_polyline = new TpPolyline(false);
    }
}
