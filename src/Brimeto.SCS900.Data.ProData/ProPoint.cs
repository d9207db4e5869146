/*
 * A point from a ProDocument with a location, a station and a name kept as raw bytes. The
 * constructor copies the bytes up to and including the first zero byte. The Name property decodes
 * them on every read through the global road context. IsNameEqual compares the raw bytes and
 * avoids decoding.
 */
namespace Brimeto.SCS900.Data.ProData
{
    using System;
    using System.Runtime.CompilerServices;
    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Data;
    using Brimeto.SCS900.Framework.WorkflowArgs;

    public class ProPoint : ProBaseShapeObject, IEquatable<IGCShapeObject>, IGCPoint, IGCShapeObject, INLFormattableSmartString, INLPointLocation
    {
        private readonly NLLocation location;
        private readonly double station;
        private readonly byte[] nameBytes;

        internal byte[] NameBytes => this.nameBytes;

        /// <summary>
        /// pt must be non-null; only the stored byte arrays are compared.
        /// </summary>
        public bool IsNameEqual(ProPoint pt) => P3EngVcAPI.IsByteArrayEqual(this.nameBytes, pt.NameBytes);

        public string Name
        {
            get
            {
                // When the constructor got no usable name, the name reads as an empty string.
                if (this.nameBytes == null)
                {
                    return string.Empty;
                }
                // The cast requires GlobalData.RoadContext to be a TpContext; any other type
                // throws InvalidCastException.
                return ((TpContext) GlobalData.RoadContext).TpTextToString(this.nameBytes);
            }
            set
            {
            }
        }

        public bool IsControlPoint() => false;

        public bool IsStakeoutPoint() => false;

        public override bool IsVisible() => true;

        public override NLBoundary Boundary => new NLBoundary(this.location, this.location);

        public NLLocation Location
        {
            get => this.location;
            set
            {
            }
        }

        public double Station
        {
            get => this.station;
            set
            {
            }
        }

        public ProPoint(ProDocument ownerDocument, NLLocation location, byte[] name, double dStation) : base(ownerDocument)
        {
            this.location = location;
            byte[] nameBytes = null;
            // A null or empty array leaves nameBytes null.
            if ((name != null) && (name.Length > 0))
            {
                // A leading zero byte means empty text, so nothing is copied.
                if (name[0] != 0)
                {
                    // Example: {65,66,0,0,0} has its first zero at index 2, giving length 3, so
                    // {65,66,0} is kept and the padding after the terminator is dropped.
                    int length = P3EngVcAPI.IndexOfBytes(name, (byte) 0) + 1;
                    // If the search finds no zero and reports -1, length is 0 and the name stays
                    // null. The upper bound keeps the copy inside the source array.
                    if ((length > 0) && (length <= name.Length))
                    {
                        nameBytes = new byte[length];
                        Buffer.BlockCopy(name, 0, nameBytes, 0, nameBytes.Length);
                    }
                }
            }
            this.nameBytes = nameBytes;
            this.station = dStation;
        }

        public override object this[ShapeAttribute attribute]
        {
            get
            {
                if (attribute == PointAttributes.Name)
                {
                    // Name is the only attribute supported; any other attribute yields null.
                    return this.Name;
                }
                return null;
            }
        }

        public override IShapeAttributeMap this[params ShapeAttribute[] atttributes] => null;

        public override double DistanceFrom(NLLocation loc) => this.Location.Inverse(loc);
    }
}
