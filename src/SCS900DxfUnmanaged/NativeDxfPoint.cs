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

        public NativeDxfPoint(IntPtr cPtr, bool cMemoryOwn) : base(DxfNativeMethods.zs(cPtr), cMemoryOwn)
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
                    this.swigCMemOwn = false;
                    DxfNativeMethods.sy(this.swigCPtr);
                }
            }
            this.swigCPtr = IntPtr.Zero;
            GC.SuppressFinalize(this);
            base.Dispose();
        }

        public NativeDxfPoint() : this(DxfNativeMethods.sv(), true)
        {
        }

        public NativeDxfLocation GetLocation()
        {
            return new NativeDxfLocation(DxfNativeMethods.sw(this.swigCPtr), true);
        }

        public void SetLocation(NativeDxfLocation loc)
        {
            DxfNativeMethods.sx(this.swigCPtr, NativeDxfLocation.getCPtr(loc));
        }
    }
}
