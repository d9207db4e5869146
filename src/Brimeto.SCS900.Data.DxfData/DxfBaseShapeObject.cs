/*
 * Abstract base for shape objects that belong to a DXF document. It stores the owning document and
 * leaves boundary, attribute lookup and visibility to subclasses. It supplies defaults for the
 * rest: no layer, an empty colour, an infinite distance and reference equality. ToSmartString
 * wraps ToString, so a subclass that overrides ToString gets matching display text.
 */
namespace Brimeto.SCS900.Data.DxfData
{
    using System;
    using System.Drawing;
    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Data;

    public abstract class DxfBaseShapeObject : IEquatable<IGCShapeObject>, IGCShapeObject, INLFormattableSmartString
    {
        private readonly DxfDocument ownerDocument;
        private int loadTimePoint;

        public abstract NLBoundary Boundary { get; }

        [Obsolete]
        public int LoadTimePoint
        {
            get => this.loadTimePoint;
            set => this.loadTimePoint = value;
        }

        public abstract object this[ShapeAttribute attribute] { get; }
        public abstract IShapeAttributeMap this[params ShapeAttribute[] atttributes] { get; }
        /// <summary>
        /// Equality here is reference identity through object.Equals; a subclass that changes it
        /// should override both Equals forms and GetHashCode together, as DxfPoint does.
        /// </summary>
        public virtual bool Equals(IGCShapeObject other) => base.Equals(other);

        public override bool Equals(object obj) => base.Equals(obj);
        public override int GetHashCode() => base.GetHashCode();
        public abstract bool IsVisible();

        public IGCShapeObjectDocument OwnerDocument => this.ownerDocument;

        protected DxfDocument JobDocument => this.ownerDocument;

        public DxfBaseShapeObject(DxfDocument ownerDocument)
        {
            this.ownerDocument = ownerDocument;
        }

        public virtual IGCShapeLayer GetLayer() => null;

        public virtual Color GetColor() => Color.Empty;

        /// <summary>
        /// double.MaxValue stands for "infinitely far", so a shape that lacks its own distance rule
        /// never ranks ahead of any finite distance.
        /// </summary>
        public virtual double DistanceFrom(NLLocation loc) => double.MaxValue;

        public NLSmartString ToSmartString() => NLSmartString.FromFixedText(this.ToString());
    }
}
