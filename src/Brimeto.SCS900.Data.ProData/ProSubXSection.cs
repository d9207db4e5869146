/*
 * Builds a sub cross-section that takes its station, plan azimuth and plane from a base
 * cross-section but carries its own polylines. When a base is held, base-polyline, slope and
 * base-extent queries are answered from that base. A grade offset replaces this object's polylines
 * in place with offset copies of the base's template-use-0 polylines and clears the cached
 * extents, which GetXSectionExtent rebuilds on the next call. GetSimilarPoint finds the point in
 * this section that matches a point from another section, trying identity, point counts, visible
 * names and then a distance tolerance.
 */
using System.Collections.Generic;
using System.Linq;

using Brimeto.Notelib;
using Brimeto.SCS900.Base;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.ProData.IPC.Shared;

namespace Brimeto.SCS900.Data.ProData
{
    public class ProSubXSection : ProXSection, IGCXSection
    {
        public ProSubXSection(ProDocument ownerDocument,
                             ProXSection baseXSection,
                               NLLocation stationLoc,
                             List<ProXSectionPolyline>     xSectionPolylines
                             )
            : base(ownerDocument,
                   baseXSection.Station,
                   stationLoc,
                   baseXSection.PlanAzimuth,
                   baseXSection.XSectionPlane,
                   xSectionPolylines)
        {
            // Kept so base-polyline, slope and base-extent queries read the base cross-section's
            // data rather than this one's.
            m_BaseXSection = baseXSection;
            // Null means the extents are not yet computed; GetXSectionExtent fills them on first
            // use.
            m_Extents = null;
        }
 

        /// <summary>
        /// Returns an XSection with elevations modified according to the 
        /// offset types and distances.
        /// </summary>
        /// <param name="dGradeOffset">The distance.</param>
        /// <param name="eType">The types of offsets.</param>
        /// <returns>An XSection with elevations modified according to the 
        /// offset types and distances.</returns>
        public override IGCXSection CreateGradeOffsetXSection(double dGradeOffset, ShapeOffsetType eType)
        {
            // A non-zero offset changes this object and returns it; a zero offset is handed to the
            // base class unchanged.
            if (dGradeOffset != 0)
            {
                List<ProXSectionPolyline> offsetPolylines = new List<ProXSectionPolyline>();

                foreach (ProXSectionPolyline basePolyline in GetBasePolylines(2))
                {
                    // GetBasePolylines(2) yields polylines with TemplateUse 0 to 3, so this skip
                    // keeps only the TemplateUse 0 ones.
                    if (basePolyline.TemplateUse > 0)
                        continue;

                    ProXSectionPolyline offsetPolyline = basePolyline.GetGradeOffsetPolyLine(dGradeOffset, eType, XSectionPlane);

                    // A polyline that yields no offset result is dropped, so the new list may be
                    // shorter than the base list, or empty.
                    if(null == offsetPolyline)
                        continue;
                    offsetPolylines.Add(offsetPolyline);
                }

                XSectionPolylines = offsetPolylines;
                // The polylines have changed, so the cached extents are cleared and recomputed on
                // the next GetXSectionExtent call.
                m_Extents = null;
            }
            else
            {
                return base.CreateGradeOffsetXSection(0, eType);
            }
            return this;
        }

        public override NLExtents GetXSectionExtent()
        {
            // The cache lasts until CreateGradeOffsetXSection replaces the polylines and resets
            // it.
            if (null == m_Extents)
            {
                m_Extents = new NLExtents();
                // The station location counts toward the extents only when it is 3D.
                if (StationLoc.Is3d())
                {
                    NLLocation stationXSectionLoc;
                    XSectionPlane.MapPointOntoXSection(StationLoc, out stationXSectionLoc);
                    m_Extents.AddPoint(stationXSectionLoc);
                }
                foreach (ProXSectionPolyline xSecPoly in XSectionPolylines)
                {
                    // Polylines without a boundary add nothing; with no 3D station and no
                    // boundaries the extents stay empty.
                    if (xSecPoly.Boundary != null)
                    {
                        NLLocation maxLoc;
                        XSectionPlane.MapPointOntoXSection(xSecPoly.Boundary.MaxLoc, out maxLoc);
                        m_Extents.AddPoint(maxLoc);
                        NLLocation minLoc;
                        XSectionPlane.MapPointOntoXSection(xSecPoly.Boundary.MinLoc, out minLoc);
                        m_Extents.AddPoint(minLoc);
                    }
                }
            }

            // A clone is returned so that callers who change the result cannot alter the cached
            // extents.
            return m_Extents.Clone();
        }

        public override NLExtents GetBaseXSectionExtent()
        {
            if (null != m_BaseXSection)
            {
                // Returns the base section's own extents, not those of this sub section's
                // polylines.
                return m_BaseXSection.GetXSectionExtent();
            }
            return base.GetBaseXSectionExtent();
        }

        public override NLExtents GetFullXSectionExtents()
        {
            // Calls the base class implementation directly, so this object's cache is bypassed;
            // the base section's extents are then merged in.
            NLExtents extents = base.GetXSectionExtent();
            if (null != m_BaseXSection)
            {
                extents.UnionExtents(m_BaseXSection.GetXSectionExtent());
            }
            return extents;
        }

        private ProXSection m_BaseXSection;
        private NLExtents m_Extents;

        public override IEnumerable<IGCPolyline> GetBasePolylines(uint segType)
        {
            // When a base is held, its polylines are read and this section's own polylines are
            // ignored.
            foreach (ProXSectionPolyline xSecPolyline in null != m_BaseXSection ? m_BaseXSection.XSectionPolylines : XSectionPolylines)
            {
                // Masking with uint.MaxValue leaves segType as it is, so each case yields whenever
                // segType is non-zero; TemplateUse values outside 0 to 3 are never yielded.
                switch (xSecPolyline.TemplateUse)
                {
                    case 0:
                        if (0 == (segType & uint.MaxValue))
                            continue;
                        yield return xSecPolyline;
                        break;
                    case 1:
                        if (0 == (segType & uint.MaxValue))
                            continue;
                        yield return xSecPolyline;
                        break;
                    case 2:
                        if (0 == (segType & uint.MaxValue))
                            continue;
                        yield return xSecPolyline;
                        break;
                    case 3:
                        if (0 == (segType & uint.MaxValue))
                            continue;
                        yield return xSecPolyline;
                        break;
                }
            }
        }

        public override IEnumerable<IXSectionSlope> GetSlopes(uint segType)
        {
            // When a base is held, every slope comes from it and none are built from this section.
            if (null != m_BaseXSection)
            {
                foreach (IXSectionSlope baseSlope in m_BaseXSection.GetSlopes(segType))
                {
                    yield return baseSlope;
                }
            }
            else
            {
                foreach (IXSectionSlope ownSlope in base.GetSlopes(segType))
                {
                    yield return ownSlope;
                }
            }
            yield break;
        }

        public override IEnumerable<ProXSectionSlope> GetProXSectionSlope()
        {
            // Same rule as GetSlopes: the base section's slopes take precedence over this
            // section's own.
            ProXSection xSection = m_BaseXSection;
            if (xSection != null)
            {
                foreach (ProXSectionSlope baseSlope in xSection.GetProXSectionSlope())
                    yield return baseSlope;
            }
            else
            {
                foreach (ProXSectionSlope ownSlope in base.GetProXSectionSlope())
                    yield return ownSlope;
            }
            yield break;
        }

        public override IGCPoint GetSimilarPoint(IGCPoint ptQuery, IGCXSection ptQueryXsection, bool bUseBasePolylines)
        {
            if(null == ptQuery)
                return null;
            if(null == ptQueryXsection)
                return null;

            // The point already belongs to this section, so it is its own match.
            if(ptQueryXsection == this)
            {
                return ptQuery;
            }

            int nPointIndex = -1;
            ProXSectionPolyline queryPolyline = null;
            // Finds the polyline and index of the query point in the query section, checking lower
            // TemplateUse first so that the first hit wins.
            if (bUseBasePolylines)
            {
                foreach (ProXSectionPolyline poly in ptQueryXsection.GetBasePolylines(uint.MaxValue).OrderBy(p => ((ProXSectionPolyline)p).TemplateUse))
                {
                    if ((nPointIndex = poly.FindPoint(ptQuery as ProXSectionPoint)) < 0)
                        continue;
                    queryPolyline = poly;
                    break;
                }
            }
            else
            {
                foreach (ProXSectionPolyline poly in ptQueryXsection.GetPolylines(uint.MaxValue).OrderBy(p => ((ProXSectionPolyline)p).TemplateUse))
                {
                    if ((nPointIndex = poly.FindPoint(ptQuery as ProXSectionPoint)) < 0)
                        continue;
                    queryPolyline = poly;
                    break;
                }
            }

            if(null == queryPolyline)
                return null;

            // Base polylines are the targets only when they were requested and a base exists;
            // otherwise this section's own polylines are used.
            List<ProXSectionPolyline> targetPolylines = bUseBasePolylines && null != m_BaseXSection ? m_BaseXSection.XSectionPolylines : XSectionPolylines;

            foreach (ProXSectionPolyline target in targetPolylines)
            {
                // A target must match the query polyline on roadway, side, template use and
                // SitIndex; any other polyline is skipped.
                if (target.RoadwayID != queryPolyline.RoadwayID)
                    continue;
                if (target.LrSide != queryPolyline.LrSide)
                    continue;
                if (target.TemplateUse != queryPolyline.TemplateUse)
                    continue;
                if (target.SitIndex != queryPolyline.SitIndex)
                    continue;
                // The first attempt matches by unique point, used only when the query polyline
                // itself reports a non-negative index for the point.
                if (queryPolyline.FindUniquePoint(ptQuery as ProXSectionPoint) >= 0)
                {
                    int targetIndex = target.FindUniquePoint(ptQuery as ProXSectionPoint);
                    if (targetIndex >= 0)
                    {
                        return target.GetPoint(targetIndex);
                    }
                }
                // When both polylines have the same number of points, the point at the same index
                // is taken.
                if (target.PointCount == queryPolyline.PointCount)
                    return target.GetPoint(nPointIndex);

                // Otherwise, if both have the same number of visible points, the index is mapped
                // among visible points and accepted only when the point names agree.
                if (ptQuery.IsVisible() && queryPolyline.GetVisiblePointCount()==target.GetVisiblePointCount())
                {
                    if(((ProXSectionPoint)target.GetPoint(target.GetVisiblePointIndex(queryPolyline, nPointIndex))).IsNameEqual(queryPolyline.GetPoint(nPointIndex) as ProXSectionPoint))
                        return target.GetPoint(target.GetVisiblePointIndex(queryPolyline, nPointIndex));
                }

                // The last fallback is a search tolerance of 15% of the mean segment length; for
                // example, segments of 4 and 6 give a mean of 5 and a tolerance of 0.75.
                double dMeanLength = 0;
                for (int pointIndex = 0; pointIndex < target.PointCount - 1; pointIndex++)
                    dMeanLength += target.GetPoint(pointIndex).Location.Inverse(target.GetPoint(pointIndex + 1).Location);
                dMeanLength /= target.PointCount-1;
                dMeanLength *= 0.15;
                nPointIndex = target.FindPoint(ptQuery as ProXSectionPoint, dMeanLength, XSectionPlane);
                // A miss leaves the loop, so no later target is tried and null is returned.
                if (nPointIndex < 0)
                    break;
                return target.GetPoint(nPointIndex);
            }

            return null;
        }
    }
}
