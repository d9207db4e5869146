/*
 * A cross-section point that adds an integer usage code and a hidden flag to ProPoint. Visibility
 * is the inverse of the flag, and only the obsolete internal setter can set it, so points stay
 * visible unless it is used.
 */
namespace Brimeto.SCS900.Data.ProData
{
    using System;
    using Brimeto.Notelib;
    using Brimeto.SCS900.Framework.Data;

    public class ProXSectionPoint : ProPoint
    {
        private readonly int usage;
        private bool hidden;

        public int Usage => this.usage;

        public override bool IsVisible() => !this.hidden;

        [Obsolete("Drawing of bad XS points is obsolete")]
        internal bool IsHidden
        {
            set => this.hidden = value;
        }

        public ProXSectionPoint(ProDocument ownerDocument, NLLocation location, byte[] name, double dStation, int nUse) : base(ownerDocument, location, name, dStation)
        {
            // The usage code is stored as given, without any check.
            this.usage = nUse;
        }
    }
}
