/*
 * A DXF point with a fixed location, name and description, all set by the constructor; the Name
 * and Location setters discard their values. Equality and hashing both use the name, so two
 * DxfPoints with the same name are equal even at different locations, and hash-based collections
 * treat them as one entry. The attribute indexer answers only the Name and Description attributes.
 */
namespace Brimeto.SCS900.Data.DxfData
{
    using System;
    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Data;

    public class DxfPoint : DxfBaseShapeObject, IEquatable<IGCShapeObject>, IGCPoint, IGCShapeObject, INLFormattableSmartString, INLPointLocation
    {
        private readonly NLLocation location;
        private readonly string name;
        private readonly string description;

        public override string ToString() => this.name;

        public string Name
        {
            get => this.name;
            set
            {
            }
        }

        public override bool Equals(IGCShapeObject other)
        {
            if ((other is DxfPoint))
            {
                // Only the name is compared; location and description play no part.
                return ((DxfPoint) other).Name == this.Name;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                // obj is null on this path, so object.Equals returns false.
                return base.Equals(obj);
            }
            if (obj is DxfPoint)
            {
                return this.Equals((IGCShapeObject) (obj as DxfPoint));
            }
            return false;
        }

        /// <summary>
        /// Hashes the name so that objects equal under the name rule above share a hash code.
        /// </summary>
        public override int GetHashCode() => this.Name.GetHashCode();

        public bool IsControlPoint() => false;

        public bool IsStakeoutPoint() => false;

        public override bool IsVisible() => true;

        /// <summary>
        /// The boundary is degenerate: its two corners are both the point's location.
        /// </summary>
        public override NLBoundary Boundary => new NLBoundary(this.location, this.location);

        public NLLocation Location
        {
            get => this.location;
            set
            {
            }
        }

        public override double DistanceFrom(NLLocation loc) => this.Location.Inverse(loc);

        public DxfPoint(DxfDocument ownerDocument, NLLocation location, string name, string desc) : base(ownerDocument)
        {
            this.location = location;
            this.description = desc;
            this.name = name;
        }

        public override object this[ShapeAttribute attribute]
        {
            get
            {
                if (attribute == PointAttributes.Description)
                {
                    return this.description;
                }
                if (attribute == PointAttributes.Name)
                {
                    return this.name;
                }
                // Any attribute other than Name and Description returns null.
                return null;
            }
        }

        public override IShapeAttributeMap this[params ShapeAttribute[] atttributes] => null;
    }
}
