namespace Brimeto.SCS900.Data.ProData
{
    using System;
    using Brimeto.SCS900.Framework.Data;

    public class ProLineSegment : ProSegment, IGCLineSegment, IGCSegment
    {
        public ProLineSegment(ProPoint jobPoint1, ProPoint jobPoint2) : base(jobPoint1, jobPoint2)
        {
        }

        public override SegmentType Type => SegmentType.LineSegment;
    }
}
