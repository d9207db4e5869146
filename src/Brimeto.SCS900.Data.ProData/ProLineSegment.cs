/*
 * A straight segment between two ProPoints; it only adds the IGCLineSegment interface and reports
 * the LineSegment type.
 */
namespace Brimeto.SCS900.Data.ProData
{
    using System;
    using Brimeto.SCS900.Framework.Data;

    public class ProLineSegment : ProSegment, IGCLineSegment, IGCSegment
    {
        public ProLineSegment(ProPoint proPoint1, ProPoint proPoint2) : base(proPoint1, proPoint2)
        {
        }

        public override SegmentType Type => SegmentType.LineSegment;
    }
}
