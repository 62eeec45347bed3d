/*
 * Reads and rewrites extension unit 11 on every UVC device enumerated through CUVCDeviceControl.
 * Init fills strDeviceList with display names. SetLedControll2Nuc100 walks that list: it reads
 * each device's bytes as a space-separated hex string, replaces the second value with F1 or F2,
 * and writes the bytes back. bIsAnyDeviceExist queries the count alone and needs no Init. Dispose
 * releases the native instance, so BurnIn uses a new object for each enumerate-and-write cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrimeLin;

namespace PriveZo.UVCExtension
{
    public class UVCExtensionMethod : IDisposable
    {
        /// <summary>
        /// Native wrapper created with this object and released by Dispose.
        /// </summary>
        UVCDeviceControl.CUVCDeviceControl UVCDeviceControl = new UVCDeviceControl.CUVCDeviceControl();
        /// <summary>
        /// Init appends to this list, so calling Init twice lists each device twice.
        /// </summary>
        List<String> strDeviceList = new List<string>();

        /// <summary>
        /// Returns true even when no device is found or a name query fails; false only when a call
        /// throws.
        /// </summary>
        public bool Init()
        {
            try
            {
                // Get device count
                Int32 dwDeviceCount = 0;
                UVCDeviceControl.GetDeviceCount(ref dwDeviceCount);
                DEBUGVIEW.DebugView("[BurnIn] Found {0} devices.", dwDeviceCount);

                for (Int32 i = 0; i < dwDeviceCount; ++i)
                {
                    // The native call writes the display name into this buffer's capacity.
                    StringBuilder strDisplayname = new StringBuilder(1024);
                    // Get deviceName
                    if (UVCDeviceControl.GetDeviceDisplayName(i, strDisplayname))
                    {
                        strDeviceList.Add(strDisplayname.ToString());
                        DEBUGVIEW.DebugView("[BurnIn] Device DisplayName => {0}", strDisplayname);
                    }
                }
                
                return true;
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// True only when the native count is above zero; an exception gives false.
        /// </summary>
        public bool bIsAnyDeviceExist()
        {
            try
            {
                // Get device count
                Int32 dwDeviceCount = 0;
                UVCDeviceControl.GetDeviceCount(ref dwDeviceCount);
                if (dwDeviceCount > 0)
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns true only when at least one device was written and no write failed. An empty
        /// list, devices that all return fewer than two values, or any exception gives false.
        /// </summary>
        public bool SetLedControll2Nuc100(bool bBeforeBurn = true)
        {
            bool bSetResult = false;
            bool bAllSet = true;
            try
            {
                // Set Case
                foreach (var CurrentDevice in strDeviceList)
                {
                    if (CurrentDevice != null && CurrentDevice.Length > 0)
                    {
                        DEBUGVIEW.DebugView("[BurnIn] Current device displayName => {0}", CurrentDevice);

                        // Get current uvc extension value and split by " ".
                        var strHexValue = GetExtensionUnit(CurrentDevice, 11);
                        String[] strSplitHexValue = strHexValue.Split(' ');
                        DEBUGVIEW.DebugView("[BurnIn] Hex Value => {0}", strHexValue);

                        // Get leds value.
                        if (strSplitHexValue.Length >= 2)
                        {
                            // Set leds value.
                            if (bBeforeBurn)
                                strSplitHexValue[1] = "F1";
                            else
                                strSplitHexValue[1] = "F2";
                      
                           
                            // Add new hex value into byte array.
                            String strWriteData = "";
                            byte[] hexArray = new byte[1024];
                            int nSize = 0;

                            foreach (var strValue in strSplitHexValue)
                            {
                                if (strValue.Length > 0 && strValue != null)
                                {
                                    // Convert string from UVC hex content to int.
                                    int nHexValue = Convert.ToInt32(strValue, 16);
                                    // Convert int to byte array.
                                    hexArray[nSize] = Convert.ToByte(nHexValue);
                                    // Debug Usg.
                                    strWriteData += Convert.ToString(nHexValue, 16) + " ";
                                    nSize++;
                                }
                            }
                           
                            DEBUGVIEW.DebugView("[BurnIn] After Change Hex Value => {0}", strWriteData);
                           
                            // Write new byte array into uvc extension.
                            StringBuilder strDisplayname = new StringBuilder(CurrentDevice.Length);
                            strDisplayname.Append(CurrentDevice);
                            // CUVCDeviceControl adds one to nSize, so three parsed bytes go to the
                            // native call with size 4.
                            bSetResult = UVCDeviceControl.SetExtensionUnit(strDisplayname, 11, hexArray, nSize);
                            if (!bSetResult)
                                bAllSet = false;

                            DEBUGVIEW.DebugView("[BurnIn] Hex Setting Result => {0}", bSetResult.ToString());
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                bSetResult = false;
            }
            return bSetResult && bAllSet;
        }

        /// <summary>
        /// Formats each byte with 'X', so values below 16 get no leading zero (0x0A becomes 'A').
        /// Returns an empty string for a null or empty name or on any exception, including a size
        /// beyond the 1024-byte buffer.
        /// </summary>
        private String GetExtensionUnit(String CurrentDevice, int nExtensionID)
        {
            try
            {
                String strHexValue = "";
                if (CurrentDevice == null || CurrentDevice.Length <= 0)
                {
                    return "";
                }

                // Get value from extension unit.
                StringBuilder strDisplayname = new StringBuilder(CurrentDevice.Length);
                strDisplayname.Append(CurrentDevice);

                Byte[] ArrayContent = new Byte[1024];
                int nSize = 0;
                UVCDeviceControl.GetExtensionUnit(strDisplayname, nExtensionID, ArrayContent, ref nSize);

                // Change byte array to hex value.
                for (int i = 0; i < nSize; i++)
                {
                    String strValue = ArrayContent[i].ToString("X");
                    if (!String.IsNullOrWhiteSpace(strHexValue))
                    {
                        strHexValue = String.Format("{0} {1}", strHexValue, strValue);
                        continue;
                    }
                    strHexValue = strValue;
                }
                return strHexValue;
            }
            catch (System.Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Releases the native instance; the device list is kept.
        /// </summary>
        public void Dispose()
        {
            UVCDeviceControl.Dispose();
        }
    }
}
