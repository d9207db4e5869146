/*
 * Collects user-entered vertical alignment elements in an ordered list and turns them into a
 * TpPolyline record. CreateRecord appends one polyline node per PI-based element, or two for an
 * asymmetrical parabola, and maps each node index back to the element it came from. Other methods
 * read that record: conversion to an SCS900Polyline, tangent points, begin and end stations, and
 * the curve-fit checks in ValidateCurveParameters, which also use the node map. Most of them first
 * test GetRecord() <= 0 and return early; ConvertToPolyline builds the record on demand instead.
 * RemoveAll, also run after a successful StoreAsVal, resets the record and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Resources;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Data.ProData
{
    public class KeyInProValTableBuilder
    {
        /// <summary>
        /// Polyline record built from the element list. It is rebuilt by CreateRecord and reset by
        /// RemoveAll.
        /// </summary>
        protected TpPolyline m_polyline = new TpPolyline(true);
        /// <summary>
        /// Elements in the order they were added. Neighbours in this order supply the back and
        /// ahead grades used for parabola lengths.
        /// </summary>
        private List<IValElement> m_ElementList;
        /// <summary>
        /// Maps polyline node index to element index. Elements that are not PI-based get no entry,
        /// and an asymmetrical parabola gets two entries pointing to the same element. Only
        /// CreateRecord clears and refills it.
        /// </summary>
        private Dictionary<int, int> m_keyInProNodeToValElement = new Dictionary<int, int>();

        public KeyInProValTableBuilder()
        {
            m_ElementList = new List<IValElement>();
        }

        public IEnumerable<IValElement> Elements
        {
            get
            {
                return m_ElementList;
            }
        }

        /// <summary>
        /// Convert the current key-in Pro-val table to SCS900 Polyline
        /// </summary>
        public bool ConvertToPolyline(ref SCS900Polyline polyline, ref Dictionary<StationPoint, AlignmentPointType> tangentPoints)                                     
        {
            // Builds the record lazily the first time a conversion is asked for.
            if (m_polyline.GetRecord() <= 0)
            {
                CreateRecord();
            }

            return m_polyline.ConvertPolylineToSCS900Polyline(ref polyline, 0, ref tangentPoints);
        }

        /// <summary>
        /// Get (reference) start and end stations for each tangent point created from this key-in polyline
        /// </summary>
        public void GetTangentPoints(Dictionary<StationPoint, AlignmentPointType> points)
        {
            //Get localized/referenced PCs and PTs
            if (m_polyline.GetRecord() <= 0)
                return;

            // Runs only when a record exists; otherwise the caller's dictionary is left unchanged.
            m_polyline.GetPolysegTangentPoints(points);
        }

        /// <summary>
        /// Determines whether or not this key-in polyline table is empty
        /// </summary>
        public bool IsEmpty()
        {
            // Empty and POB elements are not counted, so a table holding only a POB reports itself
            // as empty.
            int elementCount = 0;

            foreach (IValElement element in m_ElementList)
            {
                if (element is ValEmptyElement || element is ValPOBElement)
                    continue;

                ++elementCount;
            }

            return elementCount == 0;
        }

        /// <summary>
        /// Use POB start station as start of this key-in Pro-val table
        /// </summary>
        public double GetStartStation()
        {
            // The first POB in list order wins. If there is no POB, the start station is 0.
            double pobStation = 0;

            foreach (IValElement element in m_ElementList)
            {
                ValPOBElement pobElement = element as ValPOBElement;

                if (pobElement == null)
                    continue;

                pobStation = pobElement.Station;
                break;
            }

            return pobStation;
        }

        /// <summary>
        /// Update begin station of this key-in polyline
        /// </summary>
        public bool UpdateBeginStation()
        {
            if (m_polyline.GetRecord() <= 0)
                return false;

            // Returns false when no record has been built yet.
            return m_polyline.SetBeginStation(GetStartStation());
        }

        /// <summary>
        /// Get end station of key-in polyline
        /// </summary>
        public double GetEndStation()
        {
            // With no record there is no end station, so the library's missing-value marker is
            // returned.
            if (m_polyline.GetRecord() <= 0)
                return NLConstants.MissingValue;

            return m_polyline.GetEndStation();
        }

        /// <summary>
        /// Determines whether or not this key-in polyline passes "fit" test
        /// This test is performed for each curve element
        /// </summary>
        public bool ValidateCurveParameters(ref RoadErrorInfo<ValElementData> errorInfo)
        {
            // Without a record nothing can be fit-tested; the method returns false and errorInfo
            // is left untouched.
            if (m_polyline.GetRecord() <= 0)
                return false;

            // bPass tracks curve-fit failures and bStationPass tracks station-spacing failures.
            // The loop returns as soon as either is false, so neither carries over to a later
            // element.
            bool bPass = true;
            bool bStationPass = true;

            for (int elementIndex = 0; elementIndex < m_ElementList.Count; ++elementIndex)
            {
                // Collects the node indices built from this element. The asymmetrical parabola
                // branch reads two of them, one for the approach length and one for the departure
                // length.
                List<int> recordIndices = new List<int>();

                foreach (KeyValuePair<int, int> pair in m_keyInProNodeToValElement)
                {
                    if (pair.Value != elementIndex)
                        continue;

                    recordIndices.Add(pair.Key);
                }

                IValElement element = m_ElementList[elementIndex];

                if (element is ValEmptyElement)
                    continue;

                double selectedBackStation = NLConstants.MissingValue;

                //grab a station if there is an element after curve
                ValPIBasedElement selectedBackElement = elementIndex >= m_ElementList.Count - 1 ? null : m_ElementList[elementIndex + 1] as ValPIBasedElement;
                if (selectedBackElement != null)
                    selectedBackStation = selectedBackElement.Station;

                // Default error field, kept for arc failures.
                ValElementData errorElementData = ValElementData.ValCurveRadiusBegin;

                ValPIArc arc_element = element as ValPIArc;
                ValPISymParabolaWithLength symParabola_length_element = element as ValPISymParabolaWithLength;
                ValPISymParabolaWithRadius symParabola_radius_element = element as ValPISymParabolaWithRadius;
                // Asymmetrical parabola
                ValPIAsymParabola asymParabola = element as ValPIAsymParabola;

                if (arc_element != null)
                {
                    if (m_polyline.IsCurveFit(recordIndices[0], arc_element.Radius) == false)
                    {
                        bPass = false;
                    }
                }
                else if (symParabola_length_element != null)
                {
                    // The length is tested against the first node built from this element.
                    if (m_polyline.IsCurveFit(recordIndices[0], symParabola_length_element.Length) == false)
                    {
                        errorElementData = ValElementData.ValCurveLength;
                        bPass = false;
                    }
                    else if (NLConstants.IsMissingValue(selectedBackStation) == false &&
                        Math.Abs(selectedBackStation - symParabola_length_element.Station) < symParabola_length_element.Length / 2.0 - 0.001)
                    {
                        errorElementData = ValElementData.ValStation;
                        bStationPass = false;
                    }
                }
                else if (symParabola_radius_element != null)
                {
                    // Both neighbours are needed to compute grades, so the first and last elements
                    // are skipped here.
                    if (elementIndex == 0 || elementIndex == m_ElementList.Count() - 1) //symparabola can't be first or last val element
                        continue;

                    ValPIBasedElement backVPI = m_ElementList[elementIndex - 1] as ValPIBasedElement;
                    ValPIBasedElement aheadVPI = m_ElementList[elementIndex + 1] as ValPIBasedElement;

                    // Grades are rise over run to the neighbouring PIs. The neighbours are read
                    // through `as` casts and used without a null check.
                    double backGrade = (symParabola_radius_element.Elevation - backVPI.Elevation) / (symParabola_radius_element.Station - backVPI.Station);
                    double aheadGrade = (aheadVPI.Elevation - symParabola_radius_element.Elevation) / (aheadVPI.Station - symParabola_radius_element.Station);

                    double radius = symParabola_radius_element.Radius / 100.0;

                    // K reduces to 1/Radius, so the length becomes gradeChange × Radius. Example:
                    // Radius 5000, back grade 0.02, ahead grade −0.01 gives a change of 0.03 and a
                    // length of 150. A near-zero radius yields K = 0 and a length of 0.
                    double K = NLMath.IsSmallNumber(radius) ? 0.0 : 1.0 / radius / 100.0;                         //tp_API_param  * 100  for % for grade
                    double gradeChange = Math.Abs(aheadGrade - backGrade);                                        //tp_API_param2 * 100  for % for grade
                    double length = 0.0;
                    if (NLMath.IsSmallNumber(K) == false)
                        length = gradeChange / K;

                    if (m_polyline.IsCurveFit(recordIndices[0], length) == false)
                    {
                        errorElementData = ValElementData.ValCurveRadiusBegin;
                        bPass = false;
                    }
                    else if (NLConstants.IsMissingValue(selectedBackStation) == false &&
                        Math.Abs(selectedBackStation - symParabola_radius_element.Station) < Math.Abs(length) / 2.0 - 0.001)
                    {
                        errorElementData = ValElementData.ValStation;
                        bStationPass = false;
                    }
                }
                else if (asymParabola != null)
                {
                    // The approach length is checked against the first mapped node and the
                    // departure length against the second.
                    if (m_polyline.IsCurveFit(recordIndices[0], asymParabola.ApproachCurveLength) == false)
                    {
                        bPass = false;
                        errorElementData = ValElementData.ValAsymParabolaApproachCurveLength;
                    }
                    else if (m_polyline.IsCurveFit(recordIndices[1], asymParabola.DepartureCurveLength) == false)
                    {
                        bPass = false;
                        errorElementData = ValElementData.ValAsymParabolaDepartureCurveLength;
                    }
                    else if (NLConstants.IsMissingValue(selectedBackStation) == false &&
                        Math.Abs(selectedBackStation - asymParabola.Station) < asymParabola.DepartureCurveLength - 0.001)
                    {
                        errorElementData = ValElementData.ValStation;
                        bStationPass = false;
                    }
                }

                if (bPass == false)
                {
                    // A fit failure is reported at the element being checked.
                    errorInfo = new RoadErrorInfo<ValElementData>(SCS900Strings.Err_CurveNotValid, elementIndex, errorElementData);
                    return false;
                }

                if (bStationPass == false)
                {
                    // A spacing failure is reported at the following element when one exists,
                    // because that element's station is the one that is too close. Example:
                    // element 3 failing in a 6-element list reports index 4.
                    int errorIndex = elementIndex;
                    if (errorIndex < m_ElementList.Count - 1)
                        ++errorIndex;

                    errorInfo = new RoadErrorInfo<ValElementData>(SCS900Strings.Err_StationDistanceGreaterThanBegin, errorIndex, errorElementData);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Delete val-file
        /// </summary>
        public bool DeleteVal(string sVal)
        {
            // Forwards to the polyline; the element list is not changed.
            return m_polyline.DeleteVal(sVal);
        }

        /// <summary>
        /// Store keyin ProVAL table as an VAL file
        /// </summary>
        public bool StoreAsVal(string sVal, bool bOverwrite)
        {
            bool bResult = m_polyline.StoreAsVAL(sVal, bOverwrite);
            if (bResult == false)
                return false;

            // After a successful store the table is emptied; if storing fails, its contents are
            // kept.
            RemoveAll();

            return true;
        }

        /// <summary>
        /// create keyin polyline based on current Pro-val table stored in a TpPolyline instance
        /// </summary>
        public bool CreateRecord()
        {
            // The record is reset and the map cleared so node indices restart at 0 for this build.
            m_polyline.ResetRecord(true);
            m_keyInProNodeToValElement.Clear();

            double station;
            double elevation;
            // Counts the nodes appended so far and is used as the map key for each new node.
            int prevKeyInProNode = 0;
            int j;
            for (j = 0; j < m_ElementList.Count; ++j)
            {
                IValElement element = m_ElementList[j];

                ValPIBasedElement elementBase = element as ValPIBasedElement;
                // Elements that are not PI-based add no node and no map entry.
                if (elementBase == null)
                    continue;

                // Element values are in meters; nodes take Tp units.
                station = TpAPI.MetersToTpUnits(elementBase.Station);
                elevation = TpAPI.MetersToTpUnits(elementBase.Elevation);
                // Only params_val[0] is filled in below. It is allocated per element because each
                // node is built from its own array.
                double[] params_val = new double[7];

                TpPlineNode.ITEMTYPE itemType = TpPlineNode.ITEMTYPE.POB;

                if (element is ValPIAsymParabola)
                {
                    ValPIAsymParabola asymParabola = element as ValPIAsymParabola;
                    // Returns false before the polyline's CreateRecord is called, so no new record
                    // is created.
                    if (j == 0 || j == m_ElementList.Count() - 1) // First or last element cannot have asym parabola element
                        return false;

                    // Direct casts require both neighbours to be PI-based elements; any other type
                    // throws InvalidCastException.
                    ValPIBasedElement backVPI = (ValPIBasedElement)m_ElementList[j - 1];
                    ValPIBasedElement aheadVPI = (ValPIBasedElement)m_ElementList[j + 1];

                    double backGrade = (elementBase.Elevation - backVPI.Elevation) / (elementBase.Station - backVPI.Station);
                    double aheadGrade = (aheadVPI.Elevation - elementBase.Elevation) / (aheadVPI.Station - elementBase.Station);

                    {
                        //back grade tangent
                        double backTangentLength = asymParabola.ApproachCurveLength;
                        // The back node sits half the approach length before the PI, on the back
                        // grade. Example: PI at 1000 with elevation 50, approach length 80 and
                        // back grade 0.02 gives station 960 and elevation 49.2.
                        double backTangentStation = asymParabola.Station - backTangentLength / 2.0;
                        double backTangentElevation = asymParabola.Elevation - backGrade * (backTangentLength / 2.0);
                        itemType = TpPlineNode.ITEMTYPE.VERT;
                        station = TpAPI.MetersToTpUnits(backTangentStation);
                        elevation = TpAPI.MetersToTpUnits(backTangentElevation);
                        params_val[0] = TpAPI.MetersToTpUnits(backTangentLength);
                        TpPlineNode pTangentNode = new TpPlineNode(itemType, station, elevation, params_val);
                        m_polyline.AppendNode(pTangentNode);
                        m_keyInProNodeToValElement[prevKeyInProNode++] = j;
                    }

                    {
                        //ahead grade tangent
                        double aheadTangentLength = asymParabola.DepartureCurveLength;
                        // The ahead node sits half the departure length past the PI, on the ahead
                        // grade.
                        double aheadTangentStation = asymParabola.Station + aheadTangentLength / 2.0;
                        double aheadTangentElevation = asymParabola.Elevation + aheadGrade * (aheadTangentLength / 2.0);
                        itemType = TpPlineNode.ITEMTYPE.VERT;
                        station = TpAPI.MetersToTpUnits(aheadTangentStation);
                        elevation = TpAPI.MetersToTpUnits(aheadTangentElevation);
                        params_val[0] = TpAPI.MetersToTpUnits(aheadTangentLength);
                        TpPlineNode aheadTangent = new TpPlineNode(itemType, station, elevation, params_val);
                        m_polyline.AppendNode(aheadTangent);
                        m_keyInProNodeToValElement[prevKeyInProNode++] = j;
                    }

                    // An asymmetrical parabola yields these two VERT nodes instead of a node at
                    // the PI itself.
                    continue;
                }

                if (element is ValPIArc || element is ValPISymParabolaWithLength)
                {
                    // An arc passes its radius and a length-based parabola passes its length as
                    // the node parameter.
                    params_val[0] = TpAPI.MetersToTpUnits(element is ValPIArc ? ((ValPIArc)element).Radius : ((ValPISymParabolaWithLength)element).Length);
                }
                else if (element is ValPISymParabolaWithRadius)
                {
                    ValPISymParabolaWithRadius symParabolElement = element as ValPISymParabolaWithRadius;
                    if (j == 0 || j == m_ElementList.Count() - 1)
                        return false;

                    ValPIBasedElement backVPI = m_ElementList[j - 1] as ValPIBasedElement;
                    ValPIBasedElement aheadVPI = m_ElementList[j + 1] as ValPIBasedElement;

                    double backGrade = (symParabolElement.Elevation - backVPI.Elevation) / (symParabolElement.Station - backVPI.Station);
                    double aheadGrade = (aheadVPI.Elevation - symParabolElement.Elevation) / (aheadVPI.Station - symParabolElement.Station);

                    // This is the same length derivation as in ValidateCurveParameters. The two
                    // must stay in step, or validation would test a different length from the one
                    // stored.
                    double radius = symParabolElement.Radius / 100.0;

                    double K = NLMath.IsSmallNumber(radius) ? 0.0 : 1.0 / radius / 100.0;                         //tp_API_param  * 100  for % for grade
                    double gradeChange = Math.Abs(aheadGrade - backGrade);                                        //tp_API_param2 * 100  for % for grade
                    double length = 0.0;
                    if (NLMath.IsSmallNumber(K) == false)
                        length = gradeChange / K;

                    params_val[0] = TpAPI.MetersToTpUnits(length);
                }

                // Element types not listed keep POB as the node type.
                switch (element.Type)
                {
                    case ValElementType.ElementPOB:
                        itemType = TpPlineNode.ITEMTYPE.POB;
                        break;
                    case ValElementType.ElementCurveRadiusBegin:
                        itemType = TpPlineNode.ITEMTYPE.ARC;
                        break;
                    case ValElementType.ElementPC:
                        itemType = TpPlineNode.ITEMTYPE.PTS;
                        break;
                    case ValElementType.ElementVPIElevation:
                    case ValElementType.ElementVPIStation:
                        itemType = TpPlineNode.ITEMTYPE.VERT;
                        break;
                    case ValElementType.ElementEmpty:
                        itemType = TpPlineNode.ITEMTYPE.PTS;
                        break;
                    default:
                        break;
                }

                TpPlineNode pNode = new TpPlineNode(itemType, station, elevation, params_val);
                m_polyline.AppendNode(pNode);
                m_keyInProNodeToValElement[prevKeyInProNode++] = j;
            }

            // The record is created only after every node has been appended. Its begin station is
            // then set from the first POB.
            m_polyline.CreateRecord();
            UpdateBeginStation();

            // A positive record value means the build succeeded.
            return m_polyline.GetRecord() > 0;
        }

        /// <summary>
        /// Add a val element to element list
        /// </summary>
        public bool AddElement(IValElement element)
        {
            // No checks are made here; ordering and neighbour rules are enforced later by
            // CreateRecord and ValidateCurveParameters.
            m_ElementList.Add(element);

            return true;
        }

        /// <summary>
        /// Remove all elements stored in this key-in Pro-val table
        /// </summary>
        public void RemoveAll()
        {
            // The node map is not cleared here; the next CreateRecord clears and rebuilds it.
            m_polyline.ResetRecord(true);
            m_ElementList.Clear();
        }
    }
}
