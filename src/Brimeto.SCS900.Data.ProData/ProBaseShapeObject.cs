/*
 * Abstract base for shapes that belong to a ProDocument. It exposes the owner both through the
 * shape interface and as the concrete ProDocument. It supplies defaults: no layer, an empty
 * colour, colour setters that do nothing, an infinite distance and reference equality. Subclasses
 * must provide the boundary, the attribute indexers and visibility.
 */
namespace Brimeto.SCS900.Data.ProData
{
    using System;
    using System.Drawing;
    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Data;

    public abstract class ProBaseShapeObject : IEquatable<IGCShapeObject>, IGCShapeObject, INLFormattableSmartString
    {
        private readonly ProDocument ownerDocument;
        private int loadTimePoint;

        public abstract NLBoundary Boundary { get; }

        [Obsolete]
        public int LoadTimePoint
        {
            get => this.loadTimePoint;
            set => this.loadTimePoint = value;
        }

        public IGCShapeObjectDocument OwnerDocument => this.ownerDocument;

        /// <summary>
        /// Typed access to the same owner, so Pro-specific code needs no cast from the interface.
        /// </summary>
        public ProDocument OwnerProDocument => this.ownerDocument;

        public ProBaseShapeObject(ProDocument ownerDocument)
        {
            this.ownerDocument = ownerDocument;
        }

        public abstract object this[ShapeAttribute attribute] { get; }
        public abstract IShapeAttributeMap this[params ShapeAttribute[] atttributes] { get; }
        /// <summary>
        /// The cast to object routes the call to object.Equals, so this overload does not call
        /// itself.
        /// </summary>
        public virtual bool Equals(IGCShapeObject other) => base.Equals((object) other);

        public override bool Equals(object obj) => base.Equals(obj);
        public override int GetHashCode() => base.GetHashCode();
        public virtual IGCShapeLayer GetLayer() => null;

        public virtual Color GetColor() => Color.Empty;

        public virtual void SetColor(Color color)
        {
        }

        public void ResetToInitialColor()
        {
        }

        public NLSmartString ToSmartString() => NLSmartString.FromFixedText(this.ToString());

        /// <summary>
        /// double.MaxValue stands for "infinitely far", so a shape without its own distance rule
        /// never wins against a finite distance.
        /// </summary>
        public virtual double DistanceFrom(NLLocation loc) => double.MaxValue;

        public abstract bool IsVisible();
    }
}
