/*
 * A stakeout point that implements the shape interfaces directly instead of deriving from
 * DxfBaseShapeObject. Its name can be changed but its location is fixed. It can carry an optional
 * design elevation, which Set, Clear and Get keep in step with a has-value flag. Its visibility
 * follows the global ShowStakeoutPts map option, so toggling that option shows or hides every such
 * point at once. Equality and hashing use the name and match only other DxfStakeoutShapePoint
 * objects.
 */
namespace Brimeto.SCS900.Data.DxfData
{
    using System;
    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Data;
    using Brimeto.SCS900.Framework.WorkflowArgs;

    public class DxfStakeoutShapePoint : IEquatable<IGCShapeObject>, IGCPoint, IGCShapeObject, INLFormattableSmartString, INLPointLocation
    {
        private string name;
        private string description;
        private IGCShapeObjectDocument ownerDocument;
        private readonly NLLocation location;
        /// <summary>
        /// True only while designElevation holds a real value; SetDesignElevation and
        /// ClearDesignElevation are the only code that changes it.
        /// </summary>
        private bool hasDesignElevation;
        private int loadTimePoint;
        public string Name
        {
            get => this.name;
            set => this.name = value;
        }

        public int LoadTimePoint
        {
            get => this.loadTimePoint;
            set => this.loadTimePoint = value;
        }

        public override string ToString() => this.name;

        public NLSmartString ToSmartString() => NLSmartString.FromFixedText(this.ToString());

        public bool Equals(IGCShapeObject other)
        {
            if ((other is DxfStakeoutShapePoint))
            {
                // Only names are compared, so a DxfPoint with the same name is still unequal.
                return ((DxfStakeoutShapePoint) other).Name == this.Name;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return base.Equals(obj);
            }
            if (obj is DxfStakeoutShapePoint)
            {
                return this.Equals((IGCShapeObject) (obj as DxfStakeoutShapePoint));
            }
            return false;
        }

        /// <summary>
        /// Name has a public setter, and the hash depends on it, so renaming a point while it sits
        /// in a hash-based collection leaves it stored under its old hash.
        /// </summary>
        public override int GetHashCode() => this.Name.GetHashCode();

        /// <summary>
        /// Starts at MissingValue with the flag false, so GetDesignElevation reports false until a
        /// real value has been set.
        /// </summary>
        private double designElevation = NLConstants.MissingValue;
        /// <summary>
        /// When no elevation is set, this returns false and leaves the ref argument untouched, so
        /// the caller's initial value survives. Otherwise it writes the stored value and returns
        /// true.
        /// </summary>
        public bool GetDesignElevation(ref double dDesignElevation)
        {
            if (!this.hasDesignElevation)
            {
                return false;
            }
            dDesignElevation = this.designElevation;
            return true;
        }

        public void SetDesignElevation(double dDesignElevation)
        {
            this.designElevation = dDesignElevation;
            // Passing MissingValue leaves the flag false, which has the same effect as
            // ClearDesignElevation.
            this.hasDesignElevation = !NLConstants.IsMissingValue(dDesignElevation);
        }

        public void ClearDesignElevation()
        {
            this.designElevation = NLConstants.MissingValue;
            this.hasDesignElevation = false;
        }

        public bool IsControlPoint() => false;

        public bool IsStakeoutPoint() => true;

        public virtual IGCShapeLayer GetLayer() => null;

        public virtual System.Drawing.Color GetColor() => System.Drawing.Color.Empty;

        /// <summary>
        /// Reads the global option on every call, so the result changes as soon as the option
        /// changes.
        /// </summary>
        public bool IsVisible() => MapOptionArgs.ShowStakeoutPts.BoolValue;

        /// <summary>
        /// The boundary is degenerate: both corners sit at the point's location.
        /// </summary>
        public NLBoundary Boundary => new NLBoundary(this.location, this.location);

        public double DistanceFrom(NLLocation loc) => this.Location.Inverse(loc);

        public IGCShapeObjectDocument OwnerDocument => this.ownerDocument;

        public NLLocation Location
        {
            get => this.location;
            set
            {
            }
        }

        public DxfStakeoutShapePoint(IGCShapeObjectDocument document, NLLocation location, string name, string desc)
        {
            this.ownerDocument = document;
            this.location = location;
            this.description = desc;
            this.name = name;
        }

        public virtual object this[ShapeAttribute attribute]
        {
            get
            {
                if (attribute == PointAttributes.Name)
                {
                    return this.name;
                }
                if (attribute == PointAttributes.Description)
                {
                    return this.description;
                }
                return null;
            }
        }

        public virtual IShapeAttributeMap this[params ShapeAttribute[] atttributes] => null;
    }
}
