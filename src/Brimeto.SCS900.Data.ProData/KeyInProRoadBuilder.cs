/*
 * Loads a named road's horizontal (HAL) and vertical (VAL) alignments from the road engine into
 * editable element tables, and saves edited elements back as alignments plus a road record.
 * LoadRoad finds the road by name and turns either its computed polyseg or its control points into
 * HAL elements, depending on the stored entry method. It turns the vertical control points into
 * VAL elements, then fills both the builders and the matching UI tables. SetHal and SetVal refill
 * the builders from edited elements. SaveRoad then stores both alignments, creates or updates the
 * road and roadway, regenerates cross lines where templates exist, and records the entry methods
 * for the next LoadRoad.
 */
using System;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Resources.Strings;

using CrashHandler=Brimeto.SCS900.Framework.CrashHandler;
namespace Brimeto.SCS900.Data.ProData
{
    /// <summary>
    /// Keeps one HAL builder and one VAL builder as the working copy of the road, plus the names
    /// loaded by LoadRoad, which decide whether SaveRoad creates new records or overwrites existing
    /// ones.
    /// </summary>
    public class KeyInProRoadBuilder : IKeyInRoadBuilder
    {
        /// <summary>
        /// Working HAL element list; LoadRoad and SetHal clear and refill it, and the Get, Convert
        /// and Save methods read from it.
        /// </summary>
        protected KeyInProHalTableBuilder m_HalTableBuilder = new KeyInProHalTableBuilder();
        /// <summary>
        /// Working VAL element list; an empty builder means the road has no vertical alignment,
        /// which SetVal and SaveRoad treat specially.
        /// </summary>
        protected KeyInProValTableBuilder m_ValTableBuilder = new KeyInProValTableBuilder();
        /// <summary>
        /// HAL name found by the last successful LoadRoad; empty after Start or for a new road, and
        /// SaveRoad then saves under the caller's name instead of overwriting.
        /// </summary>
        protected string m_strOriginalHalName = string.Empty;
        /// <summary>
        /// VAL name found by the last successful LoadRoad; stays empty when the road has no roadway
        /// VAL, which SaveRoad and SaveReplaceRoad use to avoid overwriting a VAL that never
        /// existed.
        /// </summary>
        protected string m_strOriginalValName = string.Empty;
        /// <summary>
        /// Set at the top of LoadRoad, before any check, so it keeps the requested name even when
        /// loading fails.
        /// </summary>
        protected string m_strLoadedRoadName = string.Empty;
        protected bool m_bHasTemplate = false;
        /// <summary>
        /// Selects segment-based or PI-based HAL tables; LoadRoad reads it from the project
        /// variable, and SaveRoad writes it back combined with the VAL method.
        /// </summary>
        protected HalSegmentEntryMethods m_halSegmentEntryMethod = HalSegmentEntryMethods.HAL_SEGMENT_ENTRY_METHOD_SEGS;
        /// <summary>
        /// Selects whether symmetric parabolas are given by length or by radius; GetParabolicCurve
        /// and the choice of VAL UI table depend on it.
        /// </summary>
        protected ValSymParabolaMethods m_valSymParabolaMethod = ValSymParabolaMethods.VAL_SYM_PARA_METHOD_LENGTH;
        /// <summary>
        /// Flips the sign of a left/right side flag when the open work order's grid setting is
        /// ReverseAutomatic or ReverseRight and returns it unchanged otherwise, so arc and spiral
        /// directions follow the user's coordinate handedness.
        /// </summary>
        protected int ConvertToUserCoordSystem(int iSide)
        {
            switch (Brimeto.SCS900.Framework.WorkflowArgs.OpenWOWorkflowArgs.GridCoord.IntValue)
            {
                case (int)Brimeto.SCS900.Framework.WorkflowArgs.gridCoordinate.ReverseAutomatic:
                    {
                        iSide = -iSide;
                        break;
                    }
                default:
                    {
                        if (Brimeto.SCS900.Framework.WorkflowArgs.OpenWOWorkflowArgs.GridCoord.IntValue == (int)Brimeto.SCS900.Framework.WorkflowArgs.gridCoordinate.ReverseRight)
                        {
                            iSide = -iSide;
                        }
                        break;
                    }
            }
            return iSide;
        }
        /// <summary>
        /// Every design is accepted; no check is made.
        /// </summary>
        public bool IsSupportedDesign()
        {
            return true;
        }
        /// <summary>
        /// Resets only the three names; the builders, template flag and entry methods keep their
        /// values until LoadRoad, the setters or CleanUp change them.
        /// </summary>
        public bool Start()
        {
            m_strLoadedRoadName = string.Empty;
            m_strOriginalHalName = string.Empty;
            m_strOriginalValName = string.Empty;

            return true;
        }
        public string GetOriginalHalName()
        {
            return m_strOriginalHalName;
        }
        public string GetOriginalValName()
        {
            return m_strOriginalValName;
        }
        public string GetLoadedRoadName()
        {
            return m_strLoadedRoadName;
        }
        /// <summary>
        /// Fills the caller's dictionary with the tangent points the HAL builder holds.
        /// </summary>
        public void GetHalTangentPoints(System.Collections.Generic.Dictionary<StationPoint, AlignmentPointType> points)
        {
            m_HalTableBuilder.GetTangentPoints(points);
        }
        public void GetValTangentPoints(System.Collections.Generic.Dictionary<StationPoint, AlignmentPointType> points)
        {
            m_ValTableBuilder.GetTangentPoints(points);
        }
        /// <summary>
        /// Turns an azimuth in degrees, measured clockwise from north, into a math angle in
        /// radians, measured counterclockwise from east: 90 degrees (east) gives 0 and 0 degrees
        /// (north) gives pi/2. A missing value is passed through unchanged so elements can carry
        /// "no direction".
        /// </summary>
        public double GetDirectionFromNorthAzimuth(double dAzimuthDegree)
        {
            if (NLConstants.IsMissingValue(dAzimuthDegree))
            {
                return dAzimuthDegree;
            }
            else
            {
                return Math.PI / 2.0 - NLMath.DEG2RAD(dAzimuthDegree);
            }
        }
        /// <summary>
        /// Builds the symmetric vertical parabola for a PI from its station, elevation and curve
        /// length (dAttri), all in engine units and converted to meters. With the length method the
        /// length is passed straight through. With the radius method the radius comes from the
        /// grade change.
        /// </summary>
        protected ValPIBasedElement GetParabolicCurve(double dStation, double dElevation, double dAttri, double dSlope1, double dSlope2)
        {
            double dK = 0.0;
            switch (GetValSymParabolaMethod())
            {
                case ValSymParabolaMethods.VAL_SYM_PARA_METHOD_LENGTH:
                    {
                        ValPISymParabolaWithLength parabolaWithLength =
                            new ValPISymParabolaWithLength(TpAPI.TpUnitsToMeters(dStation),
                            TpAPI.TpUnitsToMeters(dElevation),
                            TpAPI.TpUnitsToMeters(dAttri));

                        return parabolaWithLength;
                    }
                default:
                    {
                        // Radius method: rate is grade change per unit length, K = 1/rate/100 and
                        // radius = 100K, so radius = 1/rate. Example: grades 0.02 and -0.01 over
                        // length 150 give change 0.03, rate 0.0002, K 50 and radius 5000. A
                        // missing grade leaves change at 0, so rate is small and the radius
                        // becomes 0.
                        double dChange = 0.0;
                        if (NLConstants.IsMissingValue(dSlope1)
                            || NLConstants.IsMissingValue(dSlope2))
                        {
                        }
                        else
                        {
                            dChange = Math.Abs(dSlope2 - dSlope1);
                        }
                        double dRate = dChange / dAttri;
                        if (NLMath.IsSmallNumber(dRate))
                        {
                            dK = 0.0;
                        }
                        else
                        {
                            dK = 1.0 / dRate / 100.0;
                        }
                        double dRadius = 100.0 * dK;

                        ValPISymParabolaWithRadius parabolaWithRadius =
                            new ValPISymParabolaWithRadius(TpAPI.TpUnitsToMeters(dStation),
                            TpAPI.TpUnitsToMeters(dElevation),
                            TpAPI.TpUnitsToMeters(dRadius));

                        return parabolaWithRadius;
                    }
            }
        }
        /// <summary>
        /// Makes the next candidate name by incrementing a trailing number while keeping its
        /// zero-padded width, then fits the result into maxLength. Example: "HAL09" gives "HAL10";
        /// "HAL99" gives "HAL100". The start must be non-empty, because its last character is read.
        /// </summary>
        protected string IncrementName(string start, int maxLength)
        {
            string result = start;

            int i = result.Length - 1;
            // i is moved back to the first character of the trailing digit run, so Substring(i) is
            // the numeric part and Substring(0, i) the prefix.
            if (char.IsDigit(result[i]))
            {
                while (i >= 0 && char.IsDigit(result[i]))
                {
                    --i;
                }
                ++i;
            }
            else
            {
                // With no trailing digit, a fixed suffix from CharXorHelper is appended, and i is
                // set to the old length so only that suffix is parsed.
                result = result + CharXorHelper.XorString("", 60261);
                ++i;
            }

            ulong ul;
            try
            {
                // A digit run too long for ulong, or text that isn't a number, fails to parse; ul
                // then becomes 0 and the postfix is 1.
                ul = ulong.Parse(result.Substring(i));
            }
            catch (Exception)
            {
                ul = 0;
            }
            string prefix = result.Substring(0, i);
            string postfix;
            // Wraps to 1 at ulong.MaxValue instead of overflowing; "D" plus the old width pads
            // with leading zeros, so "007" becomes "008".
            if (ul == ulong.MaxValue)
            {
                ul = 1;
                postfix = ul.ToString("D" + (result.Length - i).ToString());
            }
            else
            {
                ++ul;
                postfix = ul.ToString("D" + (result.Length - i).ToString());
            }
            // A number that can't fit in maxLength on its own is dropped entirely, leaving only
            // the prefix.
            if (postfix.Length > maxLength)
            {
                postfix = "";
            }

            // Truncates the prefix so the total is at most maxLength. Example with maxLength 5:
            // "ABCD9" gives prefix "ABCD" and postfix "10", 6 characters in total, so the prefix
            // is cut to "ABC" and the result is "ABC10".
            if (prefix.Length + postfix.Length > maxLength)
            {
                prefix = prefix.Substring(0, maxLength - postfix.Length);
            }

            return prefix + postfix;
        }
        /// <summary>
        /// Increments the name with IncrementName until the engine reports no HAL with that name,
        /// and returns the first free name; names are capped at 32 characters.
        /// </summary>
        public string GetNextHalNameAvailable(string halName)
        {
            while(true)
            {
                int iHalIndex = -1;
                byte[] sHalTP = ((TpContext)GlobalData.RoadContext).StringToTpText(halName);
                // A failed lookup is treated the same as "not found", so an engine error ends the
                // search with the current name.
                if (0 != P3EngVcAPI.TM_GetHalIndex(sHalTP, ref iHalIndex))
                {
                    iHalIndex = -1;
                }
                if (iHalIndex < 0)
                {
                    break;
                }
                else
                {
                    halName = IncrementName(halName, 32);
                }
            }
            return halName;
        }
        /// <summary>
        /// Same search as GetNextHalNameAvailable, against the engine's VAL names.
        /// </summary>
        public string GetNextValNameAvailable(string valName)
        {
            while (true)
            {
                int iValIndex = -1;
                byte[] sValTP = ((TpContext)GlobalData.RoadContext).StringToTpText(valName);
                if (0 != P3EngVcAPI.TM_GetValIndex(sValTP, ref iValIndex))
                {
                    iValIndex = -1;
                }
                if (iValIndex < 0)
                {
                    break;
                }
                else
                {
                    valName = IncrementName(valName, 32);
                }
            }
            return valName;
        }
        public void SetHalSegmentEntryMethod(HalSegmentEntryMethods halType)
        {
            m_halSegmentEntryMethod = halType;
        }
        public void SetValSymParabolaMethod(ValSymParabolaMethods valType)
        {
            m_valSymParabolaMethod = valType;
        }
        public bool HasTemplate()
        {
            return m_bHasTemplate;
        }
        /// <summary>
        /// Loads the named road into both builders and into the UI tables for the current entry
        /// methods, returning false at the first engine failure. The original names are stored only
        /// at the end, after every step has succeeded. The template flag, the loaded name and the
        /// entry methods may already have changed when false is returned.
        /// </summary>
        public bool LoadRoad(string strRoadName, bool hasTemplate,
            Brimeto.SCS900.UI.IElementTable<IHalElement> halSegmentTable, Brimeto.SCS900.UI.IElementTable<IHalElement> halPITable,
            Brimeto.SCS900.UI.IElementTable<IValElement> valLengthTable, Brimeto.SCS900.UI.IElementTable<IValElement> valRadiusTable)
        {
            m_strLoadedRoadName = strRoadName;

            m_bHasTemplate = hasTemplate;

            int iNumOfRoads = 0;
            // The road count bounds the linear search for the road by name that follows.
            if (0 != P3EngVcAPI.TM_GetNumberRoad(ref iNumOfRoads))
            {
                return false;
            }

            int lHal = 0;
            byte[] sRoadNameTP = new byte[17];
            byte[] sDescription = new byte[81];
            byte[] sAlignmentName = new byte[32];
            System.Collections.Generic.List<IHalElement> halSegElementList = new System.Collections.Generic.List<IHalElement>();
            System.Collections.Generic.List<IValElement> valElementList = new System.Collections.Generic.List<IValElement>();

            int iRoad = 0;
            // On a match the loop breaks with iRoad at the road's index and lHal holding that
            // road's HAL index, which TM_GetHal uses below.
            for (; iRoad < iNumOfRoads; ++iRoad)
            {
                int lVal = 0;
                int lPav = 0;
                int lCrs = 0;
                int lAux = 0;
                if (0 != P3EngVcAPI.TM_GetRoad(iRoad, sRoadNameTP, sDescription,
                    ref lHal, ref lVal, ref lPav, ref lCrs, ref lAux))
                {
                    return false;
                }
                string sRoadName = ((TpContext)GlobalData.RoadContext).TpTextToString(sRoadNameTP);

                if (sRoadName == strRoadName)
                {
                    break;
                }
            }
            if (iRoad >= iNumOfRoads)
            {
                return false;
            }
            // The project variable keyed by road name packs both entry methods: bits 0 to 1 give
            // the HAL method and bits 2 to 3 the VAL method, matching the bitwise OR that SaveRoad
            // writes. If it is absent, both methods fall back to segments and length.
            int iEntryMethods = 0;
            int iRetFind = -1;
            P3EngVcAPI.TM_GetIntProjVar(((TpContext)GlobalData.RoadContext).StringToTpText(strRoadName), ref iEntryMethods, ref iRetFind);
            if (iRetFind == 1)
            {
                m_halSegmentEntryMethod = (HalSegmentEntryMethods)(iEntryMethods & 3);
                m_valSymParabolaMethod = (ValSymParabolaMethods)(iEntryMethods & 12);
            }
            else
            {
                m_halSegmentEntryMethod = HalSegmentEntryMethods.HAL_SEGMENT_ENTRY_METHOD_SEGS;
                m_valSymParabolaMethod = ValSymParabolaMethods.VAL_SYM_PARA_METHOD_LENGTH;
            }
            
            string sHalName = "";
            string sValName = "";

            double dOStation = 0.0;
            double y = 0.0;
            int lHalChars = 0;
            int lValChars = 0;
            int lHalPline = 0;
            // Fetches the HAL's origin station, its polyline handle and its name.
            if (0 != P3EngVcAPI.TM_GetHal(lHal, ref dOStation, ref lHalChars, ref lValChars, ref lHalPline, sAlignmentName))
            {
                return false;
            }
            // A HAL whose returned character count is greater than zero can't be loaded here, so
            // LoadRoad returns false.
            if (lHalChars > 0)
            {
                return false;
            }
            sHalName = ((TpContext)GlobalData.RoadContext).TpTextToString(sAlignmentName);

            // Segment mode: the HAL polyline is computed into a polyseg, whose nodes become a
            // point-of-beginning element followed by one line, arc or spiral element per segment.
            if (m_halSegmentEntryMethod == HalSegmentEntryMethods.HAL_SEGMENT_ENTRY_METHOD_SEGS)
            {
                int piPolyseg = 0;
                if (0 != P3EngVcAPI.TM_ComputePolysegRec(lHalPline, 1, 0.0, ref dOStation, ref y, ref piPolyseg))
                {
                    return false;
                }

                double s = 0.0;
                int lDummy = 0;
                int lNodeCount = 0;
                P3EngVcAPI.TM_GetHeaderPolyseg(piPolyseg, ref s, ref s, ref s, ref s, ref s,
                    ref lDummy, ref lNodeCount, ref lDummy, ref lDummy, ref lDummy, ref lDummy);
                // Polysegs with more than 10000 nodes are rejected; the polyseg is deleted before
                // returning so the engine handle isn't left behind.
                if (lNodeCount > 10000)
                {
                    P3EngVcAPI.TM_DeletePolyseg(piPolyseg);
                    return false;
                }

                TpPolysegHeader pPolysegHeader = new TpPolysegHeader((System.IntPtr)piPolyseg);
                new TpPolyseg(pPolysegHeader);
                int lNode = pPolysegHeader.GetHeader().first;
                PolysegAPIConstants.POLYSEG_NODE polysegNode = new PolysegAPIConstants.POLYSEG_NODE();
                P3EngVcAPI.TMO_MarshalPolysegNode(lNode, out polysegNode);

                // The first node gives the point of beginning: its station, then northing from
                // point.y and easting from point.x, converted to meters.
                HalPOBElement eHalSegPOB = new HalPOBElement(
                    TpAPI.TpUnitsToMeters(polysegNode.station),
                    TpAPI.TpUnitsToMeters(polysegNode.point.y),
                    TpAPI.TpUnitsToMeters(polysegNode.point.x));

                halSegElementList.Add(eHalSegPOB);

                // Walks nodes through each node's next link and stops at the header's last node or
                // at a zero handle; the last node starts no segment.
                while (lNode != 0
                    && lNode != pPolysegHeader.GetHeader().last)
                {
                    PolysegAPIConstants.POLYSEG_SEGMENT segment;
                    P3EngVcAPI.PSEG_GetSegmentPolyseg(piPolyseg, lNode, out segment);

                    double dEndAzimuth = NLConstants.MissingValue;
                    double dStartAzimuth = NLConstants.MissingValue;
                    double t = 0.0;
                    // Azimuths are read in both directions at the node. The backward one is turned
                    // by 180 degrees so it can be compared with the forward one.
                    P3EngVcAPI.PSEG_AzimuthRateOfPolyseg(piPolyseg, lNode, 1, ref dEndAzimuth, ref t, ref t);
                    P3EngVcAPI.PSEG_AzimuthRateOfPolyseg(piPolyseg, lNode, -1, ref dStartAzimuth, ref t, ref t);
                    bool bAzimuthEdgeCondition = false;
                    if (!NLConstants.IsMissingValue(dStartAzimuth))
                    {
                        dStartAzimuth = NLMath.Mod360(dStartAzimuth + 180.0);

                        double azimuthDif;
                        azimuthDif = dEndAzimuth - dStartAzimuth;

                        // The difference is wrapped into range and treated as zero when below
                        // 0.001 degrees. When the two directions agree, the element's direction
                        // stays missing; when they differ, an explicit direction is stored.
                        // Example: forward 45 and backward 225 give 45 after turning, a difference
                        // of 0, so no direction is stored. Backward 230 gives 50, a difference of
                        // -5 wrapped to 355, so 45 is stored.
                        if (azimuthDif < -0.0001)
                        {
                            azimuthDif += 360.0;
                        }
                        if (azimuthDif == 0.0 || Math.Abs(azimuthDif) < 0.001)
                        {
                            bAzimuthEdgeCondition = true;
                        }
                        else
                        {
                            bAzimuthEdgeCondition = false;
                        }
                    }

                    double dAzimuth = NLConstants.MissingValue;
                    double dLength = NLConstants.MissingValue;
                    double dRadius1 = NLConstants.MissingValue;
                    CurveDirection direction = CurveDirection.CURVE_DIRECTION_RIGHT;
                    // Segment type 1 aborts the load and frees the polyseg. Type 2 is a line, 3 an
                    // arc and 4 a spiral; any other type adds no element.
                    switch (segment.segType)
                    {
                        case 1:
                            P3EngVcAPI.TM_DeletePolyseg(piPolyseg);
                            return false;

                        case 2:
                            {
                                if (!bAzimuthEdgeCondition)
                                {
                                    dAzimuth = dEndAzimuth;
                                }
                                // The line length is the straight-line distance between the
                                // segment's two points in engine units, converted to meters
                                // afterwards.
                                dLength = Math.Sqrt((segment.pt1.x - segment.pt2.x) * (segment.pt1.x - segment.pt2.x) + (segment.pt1.y - segment.pt2.y) * (segment.pt1.y - segment.pt2.y));
                                dLength = TpAPI.TpUnitsToMeters(dLength);
                                HalSegmentLine eHalSegLine = new HalSegmentLine(
                                    GetDirectionFromNorthAzimuth(dAzimuth),
                                    dLength);

                                halSegElementList.Add(eHalSegLine);
                                break;
                            }
                        case 3:
                            {
                                if (!bAzimuthEdgeCondition)
                                {
                                    dAzimuth = dEndAzimuth;
                                }
                                // An lr value of -1 after the user-coordinate flip means a left
                                // curve; any other value keeps the default right.
                                if (ConvertToUserCoordSystem(segment.lr) == -1)
                                {
                                    direction = CurveDirection.CURVE_DIRECTION_LEFT;
                                }

                                dLength = TpAPI.TpUnitsToMeters(segment.lc);
                                dRadius1 = TpAPI.TpUnitsToMeters(segment.r2);
                                HalSegmentArc eHalSegArc = new HalSegmentArc(
                                    GetDirectionFromNorthAzimuth(dAzimuth),
                                    dLength, dRadius1, direction);
                                halSegElementList.Add(eHalSegArc);
                                break;
                            }
                        case 4:
                            {
                                if (!bAzimuthEdgeCondition)
                                {
                                    dAzimuth = dEndAzimuth;
                                }
                                if (ConvertToUserCoordSystem(segment.lr) == -1)
                                {
                                    direction = CurveDirection.CURVE_DIRECTION_LEFT;
                                }

                                dLength = TpAPI.TpUnitsToMeters(segment.lc);
                                // Spiral kind comes from which radius is zero: a zero start radius
                                // gives spiral-in with r2, a zero end radius gives spiral-out with
                                // r1. Both nonzero, or both zero, give a combining spiral that
                                // keeps only direction and length.
                                if (segment.r1 == 0.0 && segment.r2 != 0.0)
                                {
                                    HalSegmentSpiralIn eHalSegSpiralIn = new HalSegmentSpiralIn(
                                        GetDirectionFromNorthAzimuth(dAzimuth),
                                        dLength,
                                        TpAPI.TpUnitsToMeters(segment.r2),
                                        direction);

                                    halSegElementList.Add(eHalSegSpiralIn);
                                }
                                else if (segment.r1 != 0.0 && segment.r2 == 0.0)
                                {
                                    HalSegmentSpiralOut eHalSegSpiralOut = new HalSegmentSpiralOut(
                                        GetDirectionFromNorthAzimuth(dAzimuth),
                                        dLength,
                                        TpAPI.TpUnitsToMeters(segment.r1),
                                        direction);

                                    halSegElementList.Add(eHalSegSpiralOut);
                                }
                                else
                                {
                                    HalSegmentCombiningSpiral eHalSegCombSpiral = new HalSegmentCombiningSpiral(
                                        GetDirectionFromNorthAzimuth(dAzimuth),
                                        dLength);

                                    halSegElementList.Add(eHalSegCombSpiral);
                                }

                                break;
                            }
                    }

                    lNode = polysegNode.next;
                    P3EngVcAPI.TMO_MarshalPolysegNode(lNode, out polysegNode);
                }

                // Frees the polyseg after a complete walk; each early return inside the walk also
                // frees it before returning.
                P3EngVcAPI.TM_DeletePolyseg(piPolyseg);
            }
            else
            {
                // PI mode: control point 1 becomes the point of beginning at the HAL origin
                // station, and each later control point becomes a PI element whose type is given
                // by its curve record.
                double dNorthing = NLConstants.MissingValue;
                double dEasting = NLConstants.MissingValue;
                // The engine returns easting before northing for HAL control points, while the
                // elements take northing first.
                if (0 != P3EngVcAPI.TM_PlineGetCp(lHalPline, 1, ref dEasting, ref dNorthing))
                {
                    return false;
                }

                int cp_count = 1;
                if (0 != P3EngVcAPI.TM_PlineCpCount(lHalPline, ref cp_count))
                {
                    return false;
                }

                HalPOBElement eHalSegPOB = new HalPOBElement(
                    TpAPI.TpUnitsToMeters(dOStation), TpAPI.TpUnitsToMeters(dNorthing), TpAPI.TpUnitsToMeters(dEasting));

                halSegElementList.Add(eHalSegPOB);

                double[] curveParams = new double[7];
                int curveType = 1;
                for (int n = 1; n < cp_count; ++n)
                {
                    if (0 != P3EngVcAPI.TM_PlineGetCp(lHalPline, n + 1, ref dEasting, ref dNorthing))
                    {
                        return false;
                    }
                    if (0 != P3EngVcAPI.TM_PlineGetCurveCp(lHalPline, n + 1, ref curveType, curveParams))
                    {
                        return false;
                    }

                    // Unknown curve types fall through to a plain PI line. Type 5 takes
                    // curveParams[0] as the arc radius, and type 11 passes the first three curve
                    // parameters to the spiral element.
                    switch (curveType)
                    {
                        default:
                        case 1:
                            {
                                HalPILine eHalPILine = new HalPILine(
                                    TpAPI.TpUnitsToMeters(dNorthing), TpAPI.TpUnitsToMeters(dEasting));

                                halSegElementList.Add(eHalPILine);
                                break;
                            }
                        case 5:
                            {
                                HalPIArc eHalPIArc = new HalPIArc(
                                    TpAPI.TpUnitsToMeters(dNorthing),
                                    TpAPI.TpUnitsToMeters(dEasting),
                                    TpAPI.TpUnitsToMeters(curveParams[0]));

                                halSegElementList.Add(eHalPIArc);
                                break;
                            }
                        case 11:
                            {
                                HalPISpiral eHalPISpiral = new HalPISpiral(
                                    TpAPI.TpUnitsToMeters(dNorthing),
                                    TpAPI.TpUnitsToMeters(dEasting),
                                    TpAPI.TpUnitsToMeters(curveParams[0]),
                                    TpAPI.TpUnitsToMeters(curveParams[1]),
                                    TpAPI.TpUnitsToMeters(curveParams[2]));

                                halSegElementList.Add(eHalPISpiral);
                                break;
                            }
                    }
                }
            }

            int lValIndex = -1;
            int lValChars1 = 0;
            int lPavChars1 = 0;
            int lPavCrs = 0;
            // The VAL is read only when roadway 0 of the road exists and names a VAL index;
            // otherwise the vertical list stays empty and sValName stays empty.
            if (0 == P3EngVcAPI.TM_GetRoadway(iRoad, 0, ref lHal, ref lValIndex, ref lValChars1, ref lPavChars1, ref lPavCrs, sRoadNameTP) &&
                lValIndex >= 0)
            {
                int lValPline = 0;
                if (0 != P3EngVcAPI.TM_GetVal(lValIndex, ref lValPline, ref lHalChars, sAlignmentName))
                {
                    return false;
                }

                sValName = ((TpContext)GlobalData.RoadContext).TpTextToString(sAlignmentName);

                double dStation = NLConstants.MissingValue;
                double dElevation = NLConstants.MissingValue;
                // VAL control points are station and elevation pairs in engine units; point 1
                // becomes the VAL point of beginning.
                if (0 != P3EngVcAPI.TM_PlineGetCp(lValPline, 1, ref dStation, ref dElevation))
                {
                    return false;
                }

                int cp_count = 1;
                if (0 != P3EngVcAPI.TM_PlineCpCount(lValPline, ref cp_count))
                {
                    return false;
                }

                ValPOBElement eValSegPOB = new ValPOBElement(
                    TpAPI.TpUnitsToMeters(dStation), TpAPI.TpUnitsToMeters(dElevation));

                valElementList.Add(eValSegPOB);

                // Each PI's curve is built from values carried between iterations. dBeginStation
                // and dBeginElevation hold the previous PI, dAttributes its curve length, and
                // dPrevSlope the grade into it. A parabola at a PI is emitted only when the
                // following PI is read, because its radius needs the grade out of it.
                double dSlope1 = 0.0;
                double[] curveParams = new double[7];
                int curveType = 1;
                double dBeginStation = dStation;
                double dBeginElevation = dElevation;
                double dAttributes = 0.0;
                double dNextStation = NLConstants.MissingValue;
                double dNextElevation = NLConstants.MissingValue;
                bool bIsParabola = false;
                double dPrevSlope = NLConstants.MissingValue;
                for (int n = 2; n <= cp_count; ++n)
                {
                    // For every point except the last, point n+1 is read ahead. The curve type
                    // read with it is replaced by point n's own type in the read that follows.
                    if (n <= cp_count - 1)
                    {
                        if (0 != P3EngVcAPI.TM_PlineGetCp(lValPline, n + 1, ref dNextStation, ref dNextElevation))
                        {
                            return false;
                        }
                        if (0 != P3EngVcAPI.TM_PlineGetCurveCp(lValPline, n + 1, ref curveType, curveParams))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        dNextStation = NLConstants.MissingValue;
                        dNextElevation = NLConstants.MissingValue;
                    }
                    if (0 != P3EngVcAPI.TM_PlineGetCp(lValPline, n, ref dStation, ref dElevation))
                    {
                        return false;
                    }
                    if (0 != P3EngVcAPI.TM_PlineGetCurveCp(lValPline, n, ref curveType, curveParams))
                    {
                        return false;
                    }

                    // The grade from the previous PI to this one, used as the outgoing grade of a
                    // deferred parabola at the previous PI.
                    dSlope1 = (dElevation - dBeginElevation) / (dStation - dBeginStation);

                    switch (curveType)
                    {
                        case 1:
                            {
                                // A parabola deferred at the previous PI is emitted before this
                                // PI's own element, so the list stays in station order.
                                if (bIsParabola)
                                {
                                    bIsParabola = false;
                                    valElementList.Add(GetParabolicCurve(dBeginStation, dBeginElevation, dAttributes, dPrevSlope, dSlope1));
                                }

                                ValPIGradeBreak eValPIGBreak = new ValPIGradeBreak(
                                    TpAPI.TpUnitsToMeters(dStation), TpAPI.TpUnitsToMeters(dElevation));

                                valElementList.Add(eValPIGBreak);
                                break;
                            }
                        case 5:
                            {
                                if (bIsParabola)
                                {
                                    bIsParabola = false;
                                    valElementList.Add(GetParabolicCurve(dBeginStation, dBeginElevation, dAttributes, dPrevSlope, dSlope1));
                                }

                                ValPIArc eValPIArc = new ValPIArc(
                                    TpAPI.TpUnitsToMeters(dStation),
                                    TpAPI.TpUnitsToMeters(dElevation),
                                    TpAPI.TpUnitsToMeters(curveParams[0]));

                                valElementList.Add(eValPIArc);
                                break;
                            }
                        // Type 3 is a parabola. The first of a run is deferred; if the next PI is
                        // also type 3, the pair is tested for whether their half-lengths exactly
                        // fill the gap between them.
                        case 3:
                            {
                                if (bIsParabola)
                                {
                                    // Tests whether |station difference| minus half of each curve
                                    // length is zero. Example: PIs at 100 and 150 with lengths 40
                                    // and 60 give 50 - 20 - 30 = 0, so the two curves meet.
                                    // Otherwise the previous parabola is emitted as symmetric and
                                    // this one is deferred in turn.
                                    if (Brimeto.Notelib.NLMath.IsZeroDistance(
                                        TpAPI.TpUnitsToMeters(Math.Abs(dStation - dBeginStation) - dAttributes / 2.0 - curveParams[0] / 2.0))
                                        == false)
                                    {
                                        bIsParabola = false;
                                        valElementList.Add(GetParabolicCurve(dBeginStation, dBeginElevation, dAttributes, dPrevSlope, dSlope1));
                                    }
                                }
                                // For meeting curves, the pair is emitted as one asymmetric
                                // parabola. The key station lies half the first length from the
                                // previous PI, toward this PI. Its elevation comes from extending
                                // the grade from the last emitted element through the previous PI.
                                // Example: last element at station 0, elevation 10, and previous
                                // PI at 100, elevation 12, give grade 0.02, so key station 120 has
                                // elevation 12.4.
                                if (bIsParabola)
                                {
                                    bIsParabola = false;
                                    double dKeyStation = dBeginStation + dAttributes / 2;
                                    if (dBeginStation > dStation)
                                    {
                                        dKeyStation = dBeginStation - dAttributes / 2.0;
                                    }
                                    double dOppKeyStation = TpAPI.MetersToTpUnits(((ValPIBasedElement)valElementList.Last()).Station);
                                    double dOppKeyElevation = TpAPI.MetersToTpUnits(((ValPIBasedElement)valElementList.Last()).Elevation);
                                    double dKeyElevation = (dBeginElevation - dOppKeyElevation) / (dBeginStation - dOppKeyStation) * (dKeyStation - dBeginStation) + dBeginElevation;
                                    double dGradeLength = dAttributes;
                                    double dCurveLength = curveParams[0];

                                    ValPIAsymParabola eValPIAP = new ValPIAsymParabola(
                                        TpAPI.TpUnitsToMeters(dKeyStation),
                                        TpAPI.TpUnitsToMeters(dKeyElevation),
                                        TpAPI.TpUnitsToMeters(dGradeLength),
                                        TpAPI.TpUnitsToMeters(dCurveLength));

                                    valElementList.Add(eValPIAP);
                                }
                                else
                                {
                                    bIsParabola = true;
                                }
                                break;
                            }
                        // Any other curve type adds no element of its own; it only emits a
                        // deferred parabola.
                        default:
                            {
                                if (bIsParabola)
                                {
                                    bIsParabola = false;
                                    valElementList.Add(GetParabolicCurve(dBeginStation, dBeginElevation, dAttributes, dPrevSlope, dSlope1));
                                }
                                break;
                            }
                    }

                    // This PI and its curve length become the previous values for the next
                    // iteration.
                    dBeginStation = dStation;
                    dBeginElevation = dElevation;

                    dAttributes = curveParams[0];
                    dPrevSlope = dSlope1;
                }
            }

            // Only now, after every read has succeeded, are the original names stored that
            // SaveRoad uses to choose between overwriting and creating.
            m_strOriginalHalName = sHalName;

            m_HalTableBuilder.RemoveAll();
            // An empty HAL becomes a single point of beginning at zero, so the builder and the
            // table are never empty.
            if (halSegElementList.Count == 0)
            {
                m_HalTableBuilder.AddElement(new HalPOBElement(0.0, 0.0, 0.0));
            }
            foreach (IHalElement element in halSegElementList)
            {
                m_HalTableBuilder.AddElement(element);
            }

            {
                // Both UI tables are cleared, but only the one for the current entry method is
                // filled. It alone gets a trailing empty element, which the builder never
                // receives.
                halSegmentTable.RemoveAll();
                halPITable.RemoveAll();

                Brimeto.SCS900.UI.IElementTable<IHalElement> halTable;
                if (m_halSegmentEntryMethod == HalSegmentEntryMethods.HAL_SEGMENT_ENTRY_METHOD_SEGS)
                {
                    halTable = halSegmentTable;
                }
                else
                {
                    halTable = halPITable;
                }

                if (halSegElementList.Count == 0)
                {
                    halTable.AddElement(new HalPOBElement(0.0, 0.0, 0.0));
                }
                foreach (IHalElement element in halSegElementList)
                {
                    halTable.AddElement(element);
                }
                halTable.AddElement(new HalEmptyElement());
            }

            m_strOriginalValName = sValName;
            // Same fill as the HAL: a zero point of beginning when empty, all elements in the
            // builder, and the table for the current parabola method ending with an empty element.
            m_ValTableBuilder.RemoveAll();
            if (valElementList.Count == 0)
            {
                m_ValTableBuilder.AddElement(new ValPOBElement(0.0, 0.0));
            }
            foreach (IValElement element in valElementList)
            {
                m_ValTableBuilder.AddElement(element);
            }

            {
                valLengthTable.RemoveAll();
                valRadiusTable.RemoveAll();

                Brimeto.SCS900.UI.IElementTable<IValElement> valTable;
                if (m_valSymParabolaMethod == ValSymParabolaMethods.VAL_SYM_PARA_METHOD_LENGTH)
                {
                    valTable = valLengthTable;
                }
                else
                {
                    valTable = valRadiusTable;
                }

                if (valElementList.Count == 0)
                {
                    valTable.AddElement(new ValPOBElement(0.0, 0.0));
                }
                foreach (IValElement element in valElementList)
                {
                    valTable.AddElement(element);
                }
                valTable.AddElement(new ValEmptyElement());
            }

            return true;
        }
        /// <summary>
        /// Replaces the HAL builder's contents with the given elements, builds its record, then
        /// validates curve parameters, filling errorInfo on failure. The elements are enumerated
        /// twice, so the sequence must give the same items each time.
        /// </summary>
        public bool SetHal(System.Collections.Generic.IEnumerable<IHalElement> elements,
                           ref RoadErrorInfo<HalElementData> errorInfo)
        {
            m_HalTableBuilder.RemoveAll();

            {
                // The HAL counts as PI-based when any element is PI-based and isn't a point of
                // beginning; other elements and points of beginning don't decide it.
                m_HalTableBuilder.IsPIBased = false;
                foreach (IHalElement element in elements)
                {
                    if ((element as HalPIBasedElement) == null)
                    {
                        continue;
                    }
                    else if (!(element is HalPOBElement))
                    {
                        m_HalTableBuilder.IsPIBased = true;
                        break;
                    }
                }
            }

            foreach (IHalElement element in elements)
            {
                m_HalTableBuilder.AddElement(element);
            }

            if (!m_HalTableBuilder.CreateRecord())
            {
                return false;
            }

            if (!m_HalTableBuilder.ValidateCurveParameters(ref errorInfo))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Appends the builder's elements to the table without clearing it first.
        /// </summary>
        public bool GetHal(Brimeto.SCS900.UI.IElementTable<IHalElement> halTable)
        {
            foreach (IHalElement element in m_HalTableBuilder.Elements)
            {
                halTable.AddElement(element);
            }

            return true;
        }
        public double GetHalEndStation()
        {
            return m_HalTableBuilder.GetEndStation();
        }
        /// <summary>
        /// Uses the station of the first point of beginning in the builder, or 0.0 when there is
        /// none.
        /// </summary>
        public double GetHalStartStation()
        {
            foreach (IHalElement element in m_HalTableBuilder.Elements)
            {
                HalPOBElement pob = element as HalPOBElement;
                if (pob != null)
                {
                    return pob.Station; 
                }
            }
            return 0.0;
        }
        /// <summary>
        /// Replaces the VAL builder's contents. An empty result returns true without building a
        /// record, so a road without a vertical alignment can be saved.
        /// </summary>
        public bool SetVal(System.Collections.Generic.IEnumerable<IValElement> elements,
                           ref RoadErrorInfo<ValElementData> errorInfo)
        {
            m_ValTableBuilder.RemoveAll();

            foreach (IValElement element in elements)
            {
                m_ValTableBuilder.AddElement(element);
            }

            if (m_ValTableBuilder.IsEmpty())
            {
                return true;
            }

            if (!m_ValTableBuilder.CreateRecord())
            {
                return false;
            }

            if (!m_ValTableBuilder.ValidateCurveParameters(ref errorInfo))
            {
                return false;
            }

            return true;
        }
        public double GetValEndStation()
        {
            return m_ValTableBuilder.GetEndStation();
        }
        /// <summary>
        /// Appends without clearing the table first.
        /// </summary>
        public bool GetVal(Brimeto.SCS900.UI.IElementTable<IValElement> valTable)
        {
            foreach (IValElement element in m_ValTableBuilder.Elements)
            {
                valTable.AddElement(element);
            }

            return true;
        }
        /// <summary>
        /// A null dictionary is replaced before the call, so the builder always gets an instance
        /// and the caller gets it back through the ref.
        /// </summary>
        public bool ConvertHalToPolyline(ref SCS900Polyline polyline,
                            ref System.Collections.Generic.Dictionary<StationPoint, AlignmentPointType> tangentPoints)
        {
            if (tangentPoints == null)
            {
                tangentPoints = new System.Collections.Generic.Dictionary<StationPoint, AlignmentPointType>();
            }

            return m_HalTableBuilder.ConvertToPolyline(ref polyline, ref tangentPoints);
        }
        public bool ConvertValToPolyline(ref SCS900Polyline polyline,
                            ref System.Collections.Generic.Dictionary<StationPoint, AlignmentPointType> tangentPoints)
        {
            if (tangentPoints == null)
            {
                tangentPoints = new System.Collections.Generic.Dictionary<StationPoint, AlignmentPointType>();
            }

            return m_ValTableBuilder.ConvertToPolyline(ref polyline, ref tangentPoints);
        }
        /// <summary>
        /// Clears both builders but leaves the names, flag and entry methods as they are.
        /// </summary>
        public void CleanUp()
        {
            m_HalTableBuilder.RemoveAll();
            m_ValTableBuilder.RemoveAll();
        }
        /// <summary>
        /// Stores the builder's HAL under the name given; overwrite controls whether an existing
        /// HAL of that name may be replaced.
        /// </summary>
        protected bool SaveHalAlignment(string sHal, bool overwrite)
        {
            return m_HalTableBuilder.StoreAsHal(sHal, overwrite);
        }
        protected bool SaveValAlignment(string sVal, bool overwrite)
        {
            return m_ValTableBuilder.StoreAsVal(sVal, overwrite);
        }
        /// <summary>
        /// Links saved alignments into a road record and returns the road and HAL indexes. The HAL,
        /// and a non-empty VAL, must already be stored under these names, because their lookups
        /// failing returns false.
        /// </summary>
        protected bool SaveReplaceRoad(string sHal, string sVal, string sRoadName, bool overwriteHal, bool overwriteVal,
                                      ref int nRoadID, ref int nHalID)
        {
            int nHalIndex = -1;
            {
                byte[] strHalTP = ((TpContext)GlobalData.RoadContext).StringToTpText(sHal);
                if (0 != P3EngVcAPI.TM_GetHalIndex(strHalTP, ref nHalIndex)
                    || nHalIndex < 0)
                {
                    return false;
                }
            }
            nHalID = nHalIndex;

            int nValIndex = -1;
            // An empty VAL name leaves the VAL index at -1 for the roadway calls below.
            if (sVal.Length > 0)
            {
                byte[] strValTP = ((TpContext)GlobalData.RoadContext).StringToTpText(sVal);
                if (0 != P3EngVcAPI.TM_GetValIndex(strValTP, ref nValIndex)
                    || nValIndex < 0)
                {
                    return false;
                }
            }

            int nRoadIndex = 0;

            // Without HAL overwrite a new road is created with a blank 81-character description; a
            // negative returned value in lPav is treated as failure.
            if (overwriteHal == false)
            {
                byte[] sRoadNameTP = ((TpContext)GlobalData.RoadContext).StringToTpText(sRoadName);
                int lPav = 0;
                if (0 != P3EngVcAPI.TM_SaveRoad(sRoadNameTP, ((TpContext)GlobalData.RoadContext).AsciiStringToTpTextToLength("", 81),
                                                nHalIndex, ref nRoadIndex, ref lPav)
                    || lPav < 0)
                {
                    return false;
                }
            }
            else
            {
                // With HAL overwrite the existing road is found by a linear name search, as in
                // LoadRoad, and false is returned if no road has that name.
                int iNumOfRoads = 0;
                P3EngVcAPI.TM_GetNumberRoad(ref iNumOfRoads);
                int lHal = 0;
                byte[] sExistingRoadNameTP = new byte[17];
                byte[] sDescription = new byte[81];
                int iRoad = 0;
                for (; iRoad < iNumOfRoads; ++iRoad)
                {
                    int lVal = 0;
                    int lPav = 0;
                    int lCrs = 0;
                    int lAux = 0;
                    if (0 != P3EngVcAPI.TM_GetRoad(iRoad, sExistingRoadNameTP, sDescription,
                        ref lHal, ref lVal, ref lPav, ref lCrs, ref lAux))
                    {
                        return false;
                    }
                    string sExistingRoadName = ((TpContext)GlobalData.RoadContext).TpTextToString(sExistingRoadNameTP);

                    if (sExistingRoadName == sRoadName)
                    {
                        break;
                    }
                }
                if (iRoad >= iNumOfRoads)
                {
                    return false;
                }
                nRoadIndex = iRoad;
            }

            {
                // Overwriting a VAL that was never loaded is turned into adding a new roadway.
                if (overwriteVal)
                {
                    if (m_strOriginalValName.Length == 0)
                    {
                        overwriteVal = false;
                    }
                }
                // A new roadway is saved with roadway index -1, linking the HAL and VAL indexes
                // under the road name.
                if (overwriteVal == false)
                {
                    int lPav = -1;
                    if (0 == P3EngVcAPI.TM_SaveRoadway(nRoadIndex, -1, nHalIndex,
                                                        nValIndex, ((TpContext)GlobalData.RoadContext).StringToTpText(sRoadName),
                                                        ref lPav) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    // On overwrite, the road's HAL link is edited only when the HAL name differs
                    // from the loaded one, and the roadway is saved again only when the VAL name
                    // differs.
                    if (sHal != m_strOriginalHalName)
                    {
                        if (0 != P3EngVcAPI.TM_EditRoad(nRoadIndex, nHalIndex, ((TpContext)GlobalData.RoadContext).StringToTpText(sRoadName),
                            ((TpContext)GlobalData.RoadContext).AsciiStringToTpTextToLength("", 81)))
                        {
                            return false;
                        }
                    }
                    if (sVal != m_strOriginalValName)
                    {
                        int lPav = -1;
                        if (0 == P3EngVcAPI.TM_SaveRoadway(nRoadIndex, -1, nHalIndex,
                                                            nValIndex, ((TpContext)GlobalData.RoadContext).StringToTpText(sRoadName),
                                                            ref lPav) == false)
                        {
                            return false;
                        }
                    }
                }
            }

            nRoadID = nRoadIndex;

            return true;
        }
        public HalSegmentEntryMethods GetHalSegmentEntryMethod()
        {
            return m_halSegmentEntryMethod;
        }
        public ValSymParabolaMethods GetValSymParabolaMethod()
        {
            return m_valSymParabolaMethod;
        }
        /// <summary>
        /// Saves the edited HAL and VAL, then the road. A road that was loaded always keeps its
        /// original HAL name, which is overwritten, whatever sHal says. Cross lines are regenerated
        /// when the road has finished-grade templates, and the entry methods are written last.
        /// </summary>
        public bool SaveRoad(string sHal, string sVal, string sRoadName, bool overwrite)
        {
            bool overwriteHal = overwrite;
            bool bOriginallyExists = (m_strOriginalHalName.Length > 0);

            if (bOriginallyExists)
            {
                sHal = m_strOriginalHalName;
                overwriteHal = true;
            }
            // The end station is read before saving and is used later to place cross lines at HAL
            // points.
            double dHalEndStation = m_HalTableBuilder.GetEndStation();
            if (!SaveHalAlignment(sHal, overwriteHal))
            {
                return false;
            }

            bool overwriteVal = overwrite;
            // A loaded road whose VAL builder is now empty is saved back under the original VAL
            // name with overwrite.
            if(m_strOriginalValName.Length > 0)
            {
                if(m_ValTableBuilder.IsEmpty())
                {
                    sVal = m_strOriginalValName;
                    overwriteVal = true;
                }        
            }
            if (sVal.Length > 0)
            {
                // An overwrite request with no VAL loaded saves the VAL as new, so no existing VAL
                // of that name is replaced.
                if (overwriteVal && m_strOriginalValName.Length == 0)
                {
                    if (!SaveValAlignment(sVal, false))
                    {
                        return false;
                    }
                }
                else if (!SaveValAlignment(sVal, overwriteVal))
                {
                    return false;
                }
            }
            else
            {
                // An empty VAL name removes the originally loaded VAL, and the roadway is then
                // handled as new.
                if(m_strOriginalValName.Length > 0)
                {
                    if(!m_ValTableBuilder.DeleteVal(m_strOriginalValName))
                    {
                        return false;
                    }
                }
                overwriteVal = false;
            }

            int iRoadID = 0;
            int iHalID = -1;
            if(!SaveReplaceRoad(sHal, sVal, sRoadName, overwriteHal, overwriteVal, ref iRoadID, ref iHalID))
            {
                return false;
            }
            // Cross lines are created at the HAL points up to the saved end station, then at the
            // first template station and each next one until the engine reports no more.
            if(P3EngVcAPI.TE_GetNumberOfFinishedGradeTemplates(iRoadID) > 0)
            {
                TpContext oContext = ((TpContext)GlobalData.RoadContext);
                oContext.CreateXLinesAtHALPoints(iHalID, dHalEndStation);
                double dStation;
                string strCName = "";
                if(P3EngVcAPI.TE_GetFirstTemplateStation(iRoadID, iHalID,
                                                            out dStation, ref strCName,
                                                            (int)((TpContext)GlobalData.RoadContext).GetTMFormatUnit(),
                                                            (int)((TpContext)GlobalData.RoadContext).GetUserTMFormatUnit()))
                {
                    oContext.CreateXLinesAtStation(dStation, iHalID);

                    string strNextCName = "";
                    while (P3EngVcAPI.TE_GetNextTemplateStation(iRoadID,
                                                            iHalID, dStation,
                                                            out dStation, ref strNextCName,
                                                            (int)((TpContext)GlobalData.RoadContext).GetTMFormatUnit(),
                                                            (int)((TpContext)GlobalData.RoadContext).GetUserTMFormatUnit()))
                    {
                        oContext.CreateXLinesAtStation(dStation, iHalID);
                    }
                }
            }
            // Writes the same packed value that LoadRoad reads: HAL method in the low two bits OR
            // VAL method in the next two, keyed by the road name padded to 17 characters.
            if(P3EngVcAPI.TM_AddIntProjVar(((TpContext)GlobalData.RoadContext).StringToTpTextToLength(sRoadName, 17),
                                            ((int)GetHalSegmentEntryMethod()) | ((int)GetValSymParabolaMethod())) != 0)
            {
                return false;
            }

            return true;
        }
    }
}
