/*
 * Wrapper for a native DXF point that derives from NativeDxfEntity. It keeps its own point pointer
 * and hands the base an upcast pointer along with the ownership flag. Dispose deletes through the
 * point deleter when it owns the object, zeroes its pointer, then calls the base Dispose.
 * GetLocation returns a new wrapper that owns the location it receives.
 */
namespace SCS900DxfUnmanaged
{
    using System;

    public class NativeDxfPoint : NativeDxfEntity
    {
        private IntPtr swigCPtr;

        public bool IsNullPointer()
        {
            return this.swigCPtr == IntPtr.Zero;
        }

        public static NativeDxfPoint CreateNullPointer()
        {
            return new NativeDxfPoint(IntPtr.Zero, false);
        }

        /// <summary>
        /// The base class gets the pointer converted by NativeDxfPoint_SWIGUpcast, while this class
        /// keeps the original for point-specific calls.
        /// </summary>
        public NativeDxfPoint(IntPtr cPtr, bool cMemoryOwn) : base(DxfNativeMethods.NativeDxfPoint_SWIGUpcast(cPtr), cMemoryOwn)
        {
            this.swigCPtr = cPtr;
        }

        public static IntPtr getCPtr(NativeDxfPoint obj)
        {
            return ((obj == null) ? IntPtr.Zero : obj.swigCPtr);
        }

        ~NativeDxfPoint()
        {
            this.Dispose();
        }

        public override void Dispose()
        {
            if (this.swigCPtr != IntPtr.Zero)
            {
                if (this.swigCMemOwn)
                {
                    // The flag is cleared before the delete so a repeated Dispose skips deletion.
                    this.swigCMemOwn = false;
                    DxfNativeMethods.delete_NativeDxfPoint(this.swigCPtr);
                }
            }
            this.swigCPtr = IntPtr.Zero;
            GC.SuppressFinalize(this);
            base.Dispose();
        }

        public NativeDxfPoint() : this(DxfNativeMethods.new_NativeDxfPoint(), true)
        {
        }

        public NativeDxfLocation GetLocation()
        {
            // The returned wrapper is marked as owner, so disposing it, or letting it be
            // finalised, deletes that native location.
            return new NativeDxfLocation(DxfNativeMethods.NativeDxfPoint_GetLocation(this.swigCPtr), true);
        }

        public void SetLocation(NativeDxfLocation loc)
        {
            // A null loc passes IntPtr.Zero through getCPtr.
            DxfNativeMethods.NativeDxfPoint_SetLocation(this.swigCPtr, NativeDxfLocation.getCPtr(loc));
        }
    }
}
