/*
 * Declares the host's contracts for shape objects. Points and polylines are IGCShapeObjects, and
 * each offers a boundary, attribute lookup by ShapeAttribute key, visibility and distance from a
 * location. A polyline's points and segments are read by index, each segment joining two
 * IGCPoints. A document hands what it loads to an IShapeObjectStore, which keeps plain points
 * apart from stakeout points.
 */
using System;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Framework.Data
{
    public interface IGCShapeObject : IEquatable<IGCShapeObject>, INLFormattableSmartString
    {
        NLBoundary Boundary { get; }
        /// <summary>
        /// The key is a ShapeAttribute instance, so callers should pass the shared ones from
        /// PointAttributes or PolylineAttributes.
        /// </summary>
        object this[ShapeAttribute attribute] { get; }
        bool IsVisible();
        double DistanceFrom(NLLocation loc);
    }

    public interface IGCPoint : IGCShapeObject, INLPointLocation
    {
        string Name { get; set; }
        /// <summary>
        /// Hides the read-only Location of INLPointLocation with one that can also be set, so an
        /// implementer has to answer both members consistently.
        /// </summary>
        new NLLocation Location { get; set; }
    }

    public enum SegmentType
    {
        LineSegment,
    }

    public interface IGCSegment
    {
        IGCPoint Point1 { get; }
        IGCPoint Point2 { get; }
    }

    public interface IGCLineSegment : IGCSegment
    {
    }

    public interface IGCPolyline : IGCShapeObject
    {
        int PointCount { get; }
        IGCPoint GetPoint(int index);
        /// <summary>
        /// A polyline of n points usually has n - 1 segments, but the two counts are kept separate
        /// so that neither is derived from the other.
        /// </summary>
        int SegmentCount { get; }
        IGCSegment GetSegment(int index);
    }

    public enum PolylineType
    {
        OTHER,
    }

    /// <summary>The kind of file a polyline comes from.</summary>
    public enum SourceFileType
    {
        PROFILE,
    }

    /// <summary>The host's layer of shape objects.</summary>
    public interface IGCShapeLayer
    {
    }

    /// <summary>The host's map of attribute values.</summary>
    public interface IShapeAttributeMap
    {
    }

    /// <summary>The key of a shape object's attribute.</summary>
    public sealed class ShapeAttribute
    {
        /// <summary>
        /// ShapeAttribute does not override Equals, so two keys built from the same name are still
        /// different objects.
        /// </summary>
        public ShapeAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Returns the name, so a key prints as "Name" or "Description".
        /// </summary>
        public override string ToString() => Name;
    }

    public static class PointAttributes
    {
        public static readonly ShapeAttribute Name = new ShapeAttribute("Name");
        public static readonly ShapeAttribute Description = new ShapeAttribute("Description");
    }

    public static class PolylineAttributes
    {
        /// <summary>
        /// Shares its name with PointAttributes.Description but is a separate instance, so the two
        /// keys are not equal.
        /// </summary>
        public static readonly ShapeAttribute Description = new ShapeAttribute("Description");
    }

    public enum GCDocumentType
    {
        Dxf,
        DXFFile,
    }

    public interface IGCDocument
    {
    }

    public interface IGCShapeObjectDocument : IGCDocument
    {
    }

    public interface IGCDxfDocument : IGCShapeObjectDocument
    {
    }

    /// <summary>The host's store that receives the shape objects a document loads.</summary>
    public interface IShapeObjectStore
    {
        void AddPoint(IGCPoint point);
        void AddStakeoutPoint(IGCPoint point);
        void AddPolyline(IGCPolyline polyline);
    }
}

namespace Brimeto.SCS900.UI
{
    /// <summary>The host's factory of user-interface parts.</summary>
    public interface IGCUIFactory
    {
    }
}

namespace Brimeto.SCS900.Resources.Strings
{
}
