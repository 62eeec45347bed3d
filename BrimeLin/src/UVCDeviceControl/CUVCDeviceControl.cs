/*
 * Wraps one native instance from UVCDeviceControl.dll behind managed methods that pass its pointer
 * on each cdecl call. The constructor creates the instance. Dispose or the finalizer releases it
 * once, after which the pointer is zero and later calls hand IntPtr.Zero to the native side.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace UVCDeviceControl
{
    class CUVCDeviceControl : IDisposable
    {
        /// <summary>
        /// Native instance pointer; IntPtr.Zero once released.
        /// </summary>
        IntPtr m_pUVCDeviceControl;

        public CUVCDeviceControl()
        {
            m_pUVCDeviceControl = CreateInstance();
        }
        ~CUVCDeviceControl()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Zeroing the pointer turns repeat calls into no-ops; finalization is suppressed only on
        /// the Dispose() path, because the finalizer passes false.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (m_pUVCDeviceControl != IntPtr.Zero)
            {
                DisposeInstance(m_pUVCDeviceControl);
                m_pUVCDeviceControl = IntPtr.Zero;
            }

            if (bDisposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        public Boolean GetDeviceCount(ref Int32 nCount)
        {
            return GetDeviceCount(m_pUVCDeviceControl, ref nCount);
        }

        public Boolean GetDeviceDisplayName(Int32 nIndex, StringBuilder strDisplayname)
        {
            return GetDeviceDisplayName(m_pUVCDeviceControl, nIndex, strDisplayname);
        }

        public Boolean SetExtensionUnit(StringBuilder strDisplayname, Int32 nID, Byte[] ArrayContent, Int32 nSize)
        {
            // Adds one to the caller's count before passing it on: a caller with 3 bytes sends 4.
            return SetExtensionUnit(m_pUVCDeviceControl, strDisplayname, nID, ArrayContent, nSize+1);
        }

        public Boolean GetExtensionUnit(StringBuilder strDisplayname, Int32 nID, Byte[] ArrayContent, ref Int32 nSize)
        {
            return GetExtensionUnit(m_pUVCDeviceControl, strDisplayname, nID, ArrayContent, ref nSize);
        }

        /// <summary>
        /// By default a Boolean return marshals as a 4-byte Win32 BOOL, and StringBuilder arguments
        /// pass as writable ANSI buffers sized by their capacity.
        /// </summary>
        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
         static extern IntPtr CreateInstance();

        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void DisposeInstance(IntPtr pInstance);

        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Boolean GetDeviceCount(IntPtr pInstance, ref Int32 nCount);

        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Boolean GetDeviceDisplayName(IntPtr pInstance, Int32 nIndex, StringBuilder strDisplayname);

        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Boolean SetExtensionUnit(IntPtr pInstance, StringBuilder strDisplayname, Int32 nID, Byte[] ArrayContent, Int32 nSize);

        [DllImport("UVCDeviceControl.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Boolean GetExtensionUnit(IntPtr pInstance, StringBuilder strDisplayname, Int32 nID, Byte[] ArrayContent, ref Int32 nSize);
	
     
    }
}
