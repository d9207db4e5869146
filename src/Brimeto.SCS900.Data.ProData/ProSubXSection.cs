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
            m_BaseXSection = baseXSection;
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
            if (dGradeOffset != 0)
            {
                List<ProXSectionPolyline> list = new List<ProXSectionPolyline>();

                foreach (ProXSectionPolyline i in GetBasePolylines(2))
                {
                    if (i.TemplateUse > 0)
                        continue;

                    ProXSectionPolyline item = null;
                    item = i.GetGradeOffsetPolyLine(dGradeOffset, eType, XSectionPlane);

                    if(null == item)
                        continue;
                    list.Add(item);
                }

                XSectionPolylines = list;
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
            if (null == m_Extents)
            {
                m_Extents = new NLExtents();
                if (StationLoc.Is3d())
                {
                    NLLocation l;
                    XSectionPlane.MapPointOntoXSection(StationLoc, out l);
                    m_Extents.AddPoint(l);
                }
                foreach (ProXSectionPolyline i in XSectionPolylines)
                {
                    if (i.Boundary != null)
                    {
                        NLLocation m;
                        XSectionPlane.MapPointOntoXSection(i.Boundary.MaxLoc, out m);
                        m_Extents.AddPoint(m);
                        NLLocation mn;
                        XSectionPlane.MapPointOntoXSection(i.Boundary.MinLoc, out mn);
                        m_Extents.AddPoint(mn);
                    }
                }
            }

            return m_Extents.Clone();
        }

        public override NLExtents GetBaseXSectionExtent()
        {
            if (null != m_BaseXSection)
            {
                return m_BaseXSection.GetXSectionExtent();
            }
            return base.GetBaseXSectionExtent();
        }

        public override NLExtents GetFullXSectionExtents()
        {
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
            foreach (ProXSectionPolyline i in null != m_BaseXSection ? m_BaseXSection.XSectionPolylines : XSectionPolylines)
            {
                switch (i.TemplateUse)
                {
                    case 0:
                        if (0 == (segType & uint.MaxValue))
                            continue;
                        yield return i;
                        break;
                    case 1:
                        if (0 == (segType & uint.MaxValue))
                            continue;
                        yield return i;
                        break;
                    case 2:
                        if (0 == (segType & uint.MaxValue))
                            continue;
                        yield return i;
                        break;
                    case 3:
                        if (0 == (segType & uint.MaxValue))
                            continue;
                        yield return i;
                        break;
                }
            }
        }

        public override IEnumerable<IXSectionSlope> GetSlopes(uint segType)
        {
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

            ProSubXSection subxs = this;

            if(ptQueryXsection == subxs)
            {
                return ptQuery;
            }

            int idx = -1;
            ProXSectionPolyline pl = null;
            if (bUseBasePolylines)
            {
                foreach (ProXSectionPolyline i in ptQueryXsection.GetBasePolylines(uint.MaxValue).OrderBy(p => ((ProXSectionPolyline)p).TemplateUse))
                {
                    if ((idx = i.FindPoint(ptQuery as ProXSectionPoint)) < 0)
                        continue;
                    pl = i;
                    break;
                }
            }
            else
            {
                foreach (ProXSectionPolyline i in ptQueryXsection.GetPolylines(uint.MaxValue).OrderBy(p => ((ProXSectionPolyline)p).TemplateUse))
                {
                    if ((idx = i.FindPoint(ptQuery as ProXSectionPoint)) < 0)
                        continue;
                    pl = i;
                    break;
                }
            }

            if(null == pl)
                return null;

            List<ProXSectionPolyline> ll = bUseBasePolylines && null != m_BaseXSection ? m_BaseXSection.XSectionPolylines : XSectionPolylines;

            foreach (ProXSectionPolyline p1 in ll)
            {
                if (p1.RoadwayID != pl.RoadwayID)
                    continue;
                if (p1.LrSide != pl.LrSide)
                    continue;
                if (p1.TemplateUse != pl.TemplateUse)
                    continue;
                if (p1.SitIndex != pl.SitIndex)
                    continue;
                if (pl.FindUniquePoint(ptQuery as ProXSectionPoint) >= 0)
                {
                    int i = p1.FindUniquePoint(ptQuery as ProXSectionPoint);
                    if (i >= 0)
                    {
                        return p1.GetPoint(i);
                    }
                }
                if (p1.PointCount == pl.PointCount)
                    return p1.GetPoint(idx);

                if (ptQuery.IsVisible() && pl.GetVisiblePointCount()==p1.GetVisiblePointCount())
                {
                    if(((ProXSectionPoint)p1.GetPoint(p1.GetVisiblePointIndex(pl, idx))).IsNameEqual(pl.GetPoint(idx) as ProXSectionPoint))
                        return p1.GetPoint(p1.GetVisiblePointIndex(pl, idx));
                }

                double fD = 0;
                for (int m = 0; m < p1.PointCount - 1; m++)
                    fD += p1.GetPoint(m).Location.Inverse(p1.GetPoint(m + 1).Location);
                fD /= p1.PointCount-1;
                fD *= 0.15;
                idx = p1.FindPoint(ptQuery as ProXSectionPoint, fD, XSectionPlane);
                if (idx < 0)
                    break;
                return p1.GetPoint(idx);
            }

            return null;
        }
    }
}
