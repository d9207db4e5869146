/*
 * Collects the shape objects a document hands over while loading, in three lists by kind and in
 * arrival order. RoadHost reads Polylines after loading.
 */
using System.Collections.Generic;
using Brimeto.SCS900.Framework.Data;

namespace ProData.Example
{
    /// <summary>The host's store of the shape objects that a document loads.</summary>
    public class ShapeStore : IShapeObjectStore
    {
        public List<IGCPoint> Points { get; } = new List<IGCPoint>();
        public List<IGCPoint> StakeoutPoints { get; } = new List<IGCPoint>();
        public List<IGCPolyline> Polylines { get; } = new List<IGCPolyline>();

        public void AddPoint(IGCPoint point) => Points.Add(point);

        public void AddStakeoutPoint(IGCPoint point) => StakeoutPoints.Add(point);

        public void AddPolyline(IGCPolyline polyline) => Polylines.Add(polyline);
    }
}
