/*
 * Managed wrapper around a native DXF location held as a raw pointer; every operation passes that
 * pointer to DxfNativeMethods. swigCMemOwn decides whether Dispose, or the finalizer, deletes the
 * native object. The constructors that take no pointer create a new native object and own it.
 * After Dispose the pointer is zero.
 */
namespace SCS900DxfUnmanaged
{
    using System;

    public class NativeDxfLocation : IDisposable
    {
        private IntPtr swigCPtr;
        protected bool swigCMemOwn;

        public bool IsNullPointer()
        {
            return this.swigCPtr == IntPtr.Zero;
        }

        public bool IsPointerOwner()
        {
            return this.swigCMemOwn;
        }

        public void GiveUpPointerOwnership()
        {
            // After this call, Dispose only zeroes the pointer and leaves deletion to whoever took
            // ownership.
            this.swigCMemOwn = false;
        }

        /// <summary>
        /// Wraps a zero pointer without ownership, so disposing it never deletes anything.
        /// </summary>
        public static NativeDxfLocation CreateNullPointer()
        {
            return new NativeDxfLocation(IntPtr.Zero, false);
        }

        public NativeDxfLocation(IntPtr cPtr, bool cMemoryOwn)
        {
            this.swigCMemOwn = cMemoryOwn;
            this.swigCPtr = cPtr;
        }

        /// <summary>
        /// Static so that a null wrapper maps to IntPtr.Zero for native calls.
        /// </summary>
        public static IntPtr getCPtr(NativeDxfLocation obj)
        {
            return ((obj == null) ? IntPtr.Zero : obj.swigCPtr);
        }

        ~NativeDxfLocation()
        {
            // The finalizer reuses Dispose, so an owned native object is freed even if Dispose was
            // never called.
            this.Dispose();
        }

        public virtual void Dispose()
        {
            if (this.swigCPtr != IntPtr.Zero)
            {
                if (this.swigCMemOwn)
                {
                    // The flag is cleared before the delete so a repeated Dispose cannot delete
                    // the same object twice.
                    this.swigCMemOwn = false;
                    DxfNativeMethods.delete_NativeDxfLocation(this.swigCPtr);
                }
                this.swigCPtr = IntPtr.Zero;
            }
            // Once disposed explicitly, the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        public NativeDxfLocation(double vx, double vy, double vz) : this(DxfNativeMethods.new_NativeDxfLocation__SWIG_0(vx, vy, vz), true)
        {
        }

        public NativeDxfLocation() : this(DxfNativeMethods.new_NativeDxfLocation__SWIG_1(), true)
        {
        }

        /// <summary>
        /// Builds a new native object from the given location rather than sharing it; a null
        /// argument passes IntPtr.Zero.
        /// </summary>
        public NativeDxfLocation(NativeDxfLocation location) : this(DxfNativeMethods.new_NativeDxfLocation__SWIG_2(getCPtr(location)), true)
        {
        }

        public void SetLocation(double vx, double vy, double vz)
        {
            DxfNativeMethods.NativeDxfLocation_SetLocation__SWIG_0(this.swigCPtr, vx, vy, vz);
        }

        public void SetLocation(NativeDxfLocation location)
        {
            DxfNativeMethods.NativeDxfLocation_SetLocation__SWIG_1(this.swigCPtr, getCPtr(location));
        }

        public void Invalidate()
        {
            DxfNativeMethods.NativeDxfLocation_Invalidate(this.swigCPtr);
        }

        public void GetPosition(out double dX, out double dY, out double dZ)
        {
            DxfNativeMethods.NativeDxfLocation_GetPosition(this.swigCPtr, out dX, out dY, out dZ);
        }
    }
}
