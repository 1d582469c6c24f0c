/*
 * Wraps the native signing-pad library for one device type behind the SignObjInterface overrides,
 * turning managed calls into P/Invoke calls and native results into strings or JSON. InitialDevice
 * opens the device and registers a status callback, and UninitialDevice closes it. Pen samples are
 * read packet by packet and serialized with Newtonsoft.Json. Encoded, video and SVG data come back
 * as native ANSI strings that are copied and then handed back to the library to free. Methods that
 * write files put relative paths under the user's Documents folder and return either the resolved
 * path or the native error code as text. Calls share two pieces of state: the last encoded ink
 * string, kept per instance, and the last decode path, which is static.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
namespace MireLio
{
    /// <summary>
    /// Every override except InitialDevice addresses the device as DEVICE_TYPE_ID.PPL500_DEVICE;
    /// only InitialDevice's native init call uses the id the caller passes in.
    /// </summary>
    class SignObjL500 : SignObjInterface
    {
        /// <summary>
        /// Holds the base64 text from the previous GetInks encode. GetInks emits an event only when
        /// the new encoding differs from it. It starts empty, so the first non-empty encoding is
        /// always reported.
        /// </summary>
        private String lastEncodeContent = "";

        /// <summary>
        /// The Cdecl convention on the delegate has to match the one the native library uses when
        /// it invokes the callback, or the stack is left unbalanced on return.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void CallBackMyFun1(Int32 lParam);
        /// <summary>
        /// The static field keeps the delegate reachable for as long as the native side may call
        /// it. A delegate referenced only by native code can be garbage-collected, and a later
        /// callback would then land in freed memory.
        /// </summary>
        private static CallBackMyFun1 callbackFunc;

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PPL500_InitialDevice(DEVICE_TYPE_ID deviceID, IntPtr hWnd, Int32 x, Int32 y, Int32 ulCanvasWidth, Int32 ulCanvasHeight);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL500_UnInitialDevice(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 PPL500_SetCanvasSize(DEVICE_TYPE_ID deviceID, Int32 x, Int32 y, Int32 ulCanvasWidth, Int32 ulCanvasHeight);

        /// <summary>
        /// Three managed signatures share the native PPL500_getDeviceInfo entry point. This one
        /// receives the output as a pointer-sized value, and the next two receive it as a tagPPAXIS
        /// struct or as text written into a caller-supplied buffer. GetDeviceInfo picks the
        /// overload by the requested info index.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_getDeviceInfo(DEVICE_TYPE_ID deviceID, int nIndex, out IntPtr lpOutput);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL500_getDeviceInfo", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_getDeviceInfoPPAXIS(DEVICE_TYPE_ID deviceID, int nIndex, out tagPPAXIS lpOutput);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL500_getDeviceInfo", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_getDeviceInfoString(DEVICE_TYPE_ID deviceID, int nIndex, StringBuilder lpOutput);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_GetHWPadID(DEVICE_TYPE_ID deviceID, StringBuilder padID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_GetHWPenID(DEVICE_TYPE_ID deviceID, StringBuilder buffer, UInt32 bufferLen, ref UInt32 idLen);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_GetHWVersionID(DEVICE_TYPE_ID deviceID, StringBuilder version);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_DisplayHWVersion(DEVICE_TYPE_ID deviceID, Int32 bVal);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_OpenLed(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_CloseLed(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_GetTotalPacketsNumber(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_getPackets(DEVICE_TYPE_ID deviceID, ref tagPACKETS InputReport);

        /// <summary>
        /// Unlike the ANSI declarations used for the ID and info buffers, this import and the other
        /// path-taking ones declare CharSet.Unicode, so their StringBuilder arguments are
        /// marshalled as UTF-16.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_SaveDrawingImage(DEVICE_TYPE_ID deviceID, UInt32 ulFormat, StringBuilder ImageName, int dpi);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_SignatureStatusCallback(DEVICE_TYPE_ID deviceID, CallBackMyFun1 myFun);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_Clear(DEVICE_TYPE_ID deviceID);

        /// <summary>
        /// Returns a buffer owned by the library. Encode and GetInks copy its text first and then
        /// release it through PPL500_PacketsBase64EncodeFree.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL500_PacketsBase64Encode(DEVICE_TYPE_ID deviceID, Int32 ulFormat);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL500_PacketsBase64EncodeFree(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_Base64Decode(DEVICE_TYPE_ID deviceID, UInt32 ulFormat, StringBuilder EncodeStr, StringBuilder SaveFileStr);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_GetDecodePacketsData(DEVICE_TYPE_ID deviceID, Int32 lIndex, Int32 lGetInkDataType);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_SetPenColor(DEVICE_TYPE_ID deviceID, UInt32 ulR, UInt32 ulG, UInt32 ulB);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_SetPenStyle(DEVICE_TYPE_ID deviceID, UInt32 ulPenID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_SetPenWidth(DEVICE_TYPE_ID deviceID, UInt32 ulWidth);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_ReadDeviceData(DEVICE_TYPE_ID deviceID, StringBuilder CertPathOut, int nIndex);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_SaveDeviceData(DEVICE_TYPE_ID deviceID, StringBuilder CertPath, Int32 nIndex);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_ClearDeviceData(DEVICE_TYPE_ID deviceID, int index);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_SetSaveCenterImageClip(DEVICE_TYPE_ID deviceID, Int32 bClipBlank, UInt32 ulHorMargin, UInt32 ulVerMargin);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_BeginCalibrate(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_EndCalibrate(DEVICE_TYPE_ID deviceID, bool bCalibrate);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL500_AboutBox();

        /// <summary>
        /// Returns a library-owned ANSI string for one packet index, which GetPointer releases with
        /// PPL500_FreeInkPointTime on every pass of its loop.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL500_GetInkPointTime(DEVICE_TYPE_ID deviceID, int lIndex);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL500_FreeInkPointTime(DEVICE_TYPE_ID deviceID, IntPtr pTimeString);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_SaveDrawingVideo(DEVICE_TYPE_ID deviceID, Int32 nVideoEncodingFormat, Int32 nVideoFPSIndex, StringBuilder strVideoOutputFilePath);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL500_GetDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL500_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL500_EnableSaveVideoData(DEVICE_TYPE_ID deviceID, bool bEnable);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL500_GetSVGImageBase64Data(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL500_FreeSVGImageBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        /// <summary>
        /// Static, so it is shared by all instances. It is set by Decode and read back by
        /// GetDecodeFilePath.
        /// </summary>
        static String g_decodeFilePath;

        /// <summary>
        /// Opens the device with the canvas anchored at 0,0 and the given width and height. The
        /// status callback is registered only when that succeeds. The delegate is created on the
        /// first success and reused afterwards, so repeated initialisation registers the same
        /// instance. A failed init returns false without touching the callback.
        /// </summary>
        public override Boolean InitialDevice(Int32 id, IntPtr hWnd, Int32 width, Int32 height)
        {
            Boolean retVal;
            retVal = PPL500_InitialDevice((DEVICE_TYPE_ID)id, hWnd, 0, 0, width, height);

            if (retVal == true)
            {
                if (callbackFunc == null)
                {
                    callbackFunc = new CallBackMyFun1(PPSignStatusNotify);
                }
                PPL500_SignatureStatusCallback(DEVICE_TYPE_ID.PPL500_DEVICE, callbackFunc);
                return true;
            }
            else
            {
                return retVal;
            }
        }

        /// <summary>
        /// Queries status with HW_GET_STATUS and treats a zero value as a usable device and any
        /// other value as not. GetDeviceInfo applies the same test for HW_GET_STATUS but returns
        /// the answer as "true" or "false" text.
        /// </summary>
        public override Boolean IsValid()
        {
            IntPtr pOut;
            PPL500_getDeviceInfo(DEVICE_TYPE_ID.PPL500_DEVICE, HW_GET_STATUS, out pOut);

            // In a 64-bit process, IntPtr.ToInt32 throws OverflowException if the returned value
            // does not fit in 32 bits. GetDeviceInfo uses the same conversion.
            if (pOut.ToInt32() == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The native call returns a pointer-sized value: IntPtr.Zero is reported as success and
        /// anything else as failure.
        /// </summary>
        public override Boolean UninitialDevice()
        {
            IntPtr retVal = PPL500_UnInitialDevice(DEVICE_TYPE_ID.PPL500_DEVICE);
            if (retVal != IntPtr.Zero)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public override void Clear()
        {
            PPL500_Clear(DEVICE_TYPE_ID.PPL500_DEVICE);
        }

        /// <summary>
        /// Returns the number of pen packets the library currently holds, which GetPointer uses as
        /// its loop bound.
        /// </summary>
        public override Int32 GetSize()
        {
            return PPL500_GetTotalPacketsNumber(DEVICE_TYPE_ID.PPL500_DEVICE);
        }

        /// <summary>
        /// Builds a JSON array of Ink objects, one for each index from 0 to GetSize()-1 whose
        /// packet fetch returns 0. Packets with a non-zero result are skipped, so the array can be
        /// shorter than the count. With no packets the result is "[]". Any exception in the loop or
        /// in serialization is swallowed, and the method then returns the empty string it started
        /// with.
        /// </summary>
        public override String GetPointer()
        {
            List<Ink> listIn = new List<Ink>();
            int maxSize = GetSize();
            string resInfo = "";
            try
            {
                for (int i = 0; i < maxSize; i++)
                {
                    tagPACKETS ref_Data = new tagPACKETS();
                    // The index to fetch is passed in the btn field of the by-ref struct; Press,
                    // X, Y and bStrokeEnd are read from the same struct after the call.
                    ref_Data.btn = i;
                    int iResult = PPL500_getPackets(DEVICE_TYPE_ID.PPL500_DEVICE, ref ref_Data);

                    // The timestamp is fetched for every index, even when the packet fetch failed,
                    // and it is freed at the end of each pass whatever the result.
                    IntPtr iptime = PPL500_GetInkPointTime(DEVICE_TYPE_ID.PPL500_DEVICE, i);

                    if (iResult == 0)
                    {
                        Ink inkSign = new Ink();

                        inkSign.pressure = ref_Data.Press;
                        inkSign.x = ref_Data.X;
                        inkSign.y = ref_Data.Y;
                        inkSign.bStrokeEnd = ref_Data.bStrokeEnd;
                        // The text is copied here, before the pointer is freed below. A zero
                        // pointer gives a null Time.
                        inkSign.Time = Marshal.PtrToStringAnsi(iptime);
                        listIn.Add(inkSign);
                    }
                    PPL500_FreeInkPointTime(DEVICE_TYPE_ID.PPL500_DEVICE, iptime);
                }
                resInfo = Newtonsoft.Json.JsonConvert.SerializeObject(listIn);
                listIn.Clear();
            }
            catch (Exception)
            {
            }

            return resInfo;
        }

        /// <summary>
        /// The casts are unchecked by default, so a negative component wraps around; for example,
        /// -1 becomes 4294967295. The same applies to SetPenWidth and SetPenStyle.
        /// </summary>
        public override void SetPenColor(Int32 R, Int32 G, Int32 B)
        {
            PPL500_SetPenColor(DEVICE_TYPE_ID.PPL500_DEVICE, (uint)R, (uint)G, (uint)B);
        }

        public override void SetPenWidth(Int32 width)
        {
            PPL500_SetPenWidth(DEVICE_TYPE_ID.PPL500_DEVICE, (uint)width);
        }

        public override void SetPenStyle(Int32 style)
        {
            PPL500_SetPenStyle(DEVICE_TYPE_ID.PPL500_DEVICE, (uint)style);
        }

        /// <summary>
        /// A path that contains ":\" anywhere, such as "D:\certs\a.cer", or starts with two
        /// backslashes, as a UNC share does, is used as given. Any other path is joined to the
        /// Documents folder, so "a.cer" becomes that folder plus "\a.cer". ReadDeviceData,
        /// SaveDrawImage and SaveDrawVideo follow the same rule.
        /// </summary>
        public override String SaveDeviceData(String path, Int32 index)
        {
            StringBuilder strCertPath = new StringBuilder();
            // Math.Min keeps Substring in range for paths shorter than two characters. An empty
            // path gives an empty prefix and resolves to the Documents folder followed by a
            // backslash. A null path throws when Substring is called.
            string sFirstLetter = path.Substring(0, Math.Min(path.Length, 2));

            if (path.Contains(":\\") || (sFirstLetter.CompareTo("\\\\") == 0))
                strCertPath.Append(path);
            else
                strCertPath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);

            int nRes = PPL500_SaveDeviceData(DEVICE_TYPE_ID.PPL500_DEVICE, strCertPath, index);
            // Status 0 returns the resolved path. Any other status is returned as decimal text, so
            // callers have to tell the two apart by content, for example "-1" versus a full path.
            if (nRes == 0)
            {
                return strCertPath.ToString();
            }
            else
            {
                return nRes.ToString();
            }
        }

        /// <summary>
        /// Uses the same path resolution and return convention as SaveDeviceData, handing the
        /// resolved path to the library's read call for the given index.
        /// </summary>
        public override String ReadDeviceData(String path, Int32 index)
        {
            StringBuilder strCertPath = new StringBuilder();
            string sFirstLetter = path.Substring(0, Math.Min(path.Length, 2));
            if (path.Contains(":\\") || (sFirstLetter.CompareTo("\\\\") == 0))
                strCertPath.Append(path);
            else
                strCertPath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);

            int nRes = PPL500_ReadDeviceData(DEVICE_TYPE_ID.PPL500_DEVICE, strCertPath, index);
            if (nRes == 0)
            {
                return strCertPath.ToString();
            }
            else
            {
                return nRes.ToString();
            }
        }

        /// <summary>
        /// Returns the raw native status as decimal text, for example "0", with no mapping to true
        /// or false.
        /// </summary>
        public override String ClearDeviceData(Int32 index)
        {
            return Convert.ToString(PPL500_ClearDeviceData(DEVICE_TYPE_ID.PPL500_DEVICE, index));
        }

        /// <summary>
        /// Copies the library's base64 output for the requested format into a managed string and
        /// only then returns the buffer to the library, because the memory must not be read after
        /// it is freed. A zero pointer produces null and is still passed to the free call.
        /// </summary>
        public override String Encode(Int32 type)
        {
            String encode;
            IntPtr iEncodeContent = PPL500_PacketsBase64Encode(DEVICE_TYPE_ID.PPL500_DEVICE, type);

            encode = Marshal.PtrToStringAnsi(iEncodeContent);

            PPL500_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPL500_DEVICE, iEncodeContent);

            return encode;
        }

        /// <summary>
        /// Unlike the save methods, this joins the target path to the Documents folder every time,
        /// so an absolute path such as "D:\a.png" is appended too; the result is kept in
        /// g_decodeFilePath. The decode status is not checked. Only type 6 returns point data, as a
        /// JSON array of NoPressureInk. Every other type returns null, and an exception while
        /// building the array gives an empty string.
        /// </summary>
        public override String Decode(Int32 type, String encodeString, String path)
        {
            StringBuilder encode = new StringBuilder(encodeString);
            StringBuilder file = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);
            g_decodeFilePath = file.ToString();
            PPL500_Base64Decode(DEVICE_TYPE_ID.PPL500_DEVICE, (uint)type, encode, file);

            if (type == 6)
            {
                string ret = "";
                List<NoPressureInk> listIn = new List<NoPressureInk>();
                // This is the packet count from the decode just performed, so the per-index reads
                // below depend on PPL500_Base64Decode having run first.
                int iCount = PPL500_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID.PPL500_DEVICE);
                try
                {
                    for (int i = 0; i < iCount; i++)
                    {
                        // Each field takes a separate native call for the same index: selector 1
                        // is stored as x, 2 as y and 3 as the stroke-end flag.
                        int iX = PPL500_GetDecodePacketsData(DEVICE_TYPE_ID.PPL500_DEVICE, i, 1);
                        int iY = PPL500_GetDecodePacketsData(DEVICE_TYPE_ID.PPL500_DEVICE, i, 2);
                        int iStrokeEnd = PPL500_GetDecodePacketsData(DEVICE_TYPE_ID.PPL500_DEVICE, i, 3);

                        NoPressureInk inkRes = new NoPressureInk();
                        inkRes.x = iX;
                        inkRes.y = iY;
                        // Convert.ToBoolean treats any non-zero value as true, so any non-zero
                        // value marks the end of a stroke.
                        inkRes.bStrokeEnd = Convert.ToBoolean(iStrokeEnd);

                        listIn.Add(inkRes);
                    }
                    ret = Newtonsoft.Json.JsonConvert.SerializeObject(listIn);
                    listIn.Clear();
                }
                catch (Exception)
                {
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Returns the path from the most recent Decode on any instance, or null if Decode has not
        /// run yet.
        /// </summary>
        public override String GetDecodeFilePath()
        {
            return g_decodeFilePath;
        }

        public override void About()
        {
            PPL500_AboutBox();
        }

        /// <summary>
        /// Dispatches on the info index, and each branch uses the overload whose output shape fits
        /// that kind of information. Status comes back as "true" or "false", the axes and pressure
        /// as "min,max" text, vendor and product as plain text, and the driver version as
        /// "major.minor". Any index not listed returns null.
        /// </summary>
        public override String GetDeviceInfo(Int32 type)
        {
            if (type == HW_GET_STATUS)
            {
                IntPtr pOut;
                PPL500_getDeviceInfo(DEVICE_TYPE_ID.PPL500_DEVICE, type, out pOut);
                if (pOut.ToInt32() == 0)
                {
                    return "true";
                }
                else
                {
                    return "false";
                }
            }
            else if (type == HW_GET_AXIS_X)
            {
                tagPPAXIS pOut;
                PPL500_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPL500_DEVICE, type, out pOut);
                StringBuilder strBuild = new StringBuilder();
                // For example, an axMin of 0 and an axMax of 10000 give "0,10000".
                strBuild.AppendFormat("{0},{1}", pOut.axMin, pOut.axMax);
                return strBuild.ToString();
            }
            else if (type == HW_GET_AXIS_Y)
            {
                tagPPAXIS pOut;
                PPL500_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPL500_DEVICE, type, out pOut);
                StringBuilder strBuild = new StringBuilder();
                strBuild.AppendFormat("{0},{1}", pOut.axMin, pOut.axMax);
                return strBuild.ToString();
            }
            else if (type == HW_GET_PRESSURE)
            {
                IntPtr pOut;
                PPL500_getDeviceInfo(DEVICE_TYPE_ID.PPL500_DEVICE, type, out pOut);
                StringBuilder strBuild = new StringBuilder();
                // The library returns a single value here, so the minimum is fixed at 0; a
                // returned 2047 gives "0,2047".
                strBuild.AppendFormat("{0},{1}", 0, pOut.ToInt32());
                return strBuild.ToString();
            }
            else if (type == HW_GET_VENDOR)
            {
                // Provides a 256-character buffer for the library to write the string into.
                StringBuilder sbInfo = new StringBuilder(256);
                PPL500_getDeviceInfoString(DEVICE_TYPE_ID.PPL500_DEVICE, type, sbInfo);
                return sbInfo.ToString();
            }
            else if (type == HW_GET_PRODUCT)
            {
                StringBuilder sbInfo = new StringBuilder(256);
                PPL500_getDeviceInfoString(DEVICE_TYPE_ID.PPL500_DEVICE, type, sbInfo);
                return sbInfo.ToString();
            }
            else if (type == HW_GET_DRV_VER)
            {
                IntPtr pInfo;
                PPL500_getDeviceInfo(DEVICE_TYPE_ID.PPL500_DEVICE, type, out pInfo);
                StringBuilder strBuild = new StringBuilder();
                int iVersion = pInfo.ToInt32();

                // The high 16 bits are printed first and the low 16 bits after the dot, so
                // 0x00030002 gives "3.2".
                strBuild.AppendFormat("{1}.{0}", iVersion & 0xffff, (iVersion >> 16) & 0xffff);

                return strBuild.ToString();
            }
            else if (type == HW_CLOSE)
            {
                IntPtr pInfo;

                int iIndex = -1;

                // This branch queries index -1 instead of the requested type and then clears the
                // drawing. It returns the pointer-sized result as decimal text through
                // IntPtr.ToString.
                PPL500_getDeviceInfo(DEVICE_TYPE_ID.PPL500_DEVICE, iIndex, out pInfo);
                PPL500_Clear(DEVICE_TYPE_ID.PPL500_DEVICE);
                return pInfo.ToString();
            }
            return null;
        }

        /// <summary>
        /// Negative sizes leave the setting unchanged. A size of (0,0) turns clipping off. Any
        /// other pair turns it on, using width and height as the horizontal and vertical margins;
        /// for example, (10,0) sends flag 1 with margins 10 and 0.
        /// </summary>
        public override void SetClip(Int32 width, Int32 height)
        {
            if (width < 0 || height < 0)
                return;

            Int32 clip = Convert.ToInt32(true);

            if (width == 0 && height == 0)
            {
                clip = Convert.ToInt32(false);
            }

            PPL500_SetSaveCenterImageClip(DEVICE_TYPE_ID.PPL500_DEVICE, clip, (uint)width, (uint)height);
        }

        public override String SaveDrawImage(Int32 type, Int32 dpi, String path)
        {
            StringBuilder strImagePath = new StringBuilder();
            string sFirstLetter = path.Substring(0, Math.Min(path.Length, 2));
            if (path.Contains(":\\") || (sFirstLetter.CompareTo("\\\\") == 0))
                strImagePath.Append(path);
            else
                strImagePath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);

            int nRes = PPL500_SaveDrawingImage(DEVICE_TYPE_ID.PPL500_DEVICE, (uint)type, strImagePath, dpi);
            if (nRes == 0)
            {
                return strImagePath.ToString();
            }
            else
            {
                return nRes.ToString();
            }
        }

        /// <summary>
        /// Returns a JSON array with at most one INK event holding the current strokes encoded in
        /// format 3. The event appears only when the encoding differs from the previous call, so
        /// repeated polling without new strokes returns "[]".
        /// </summary>
        public override String GetInks()
        {
            List<PPSignEvent> eventList = new List<PPSignEvent>();
            DebugWriter.WriteLog("GetInks() : enter...");
            try
            {

                IntPtr iEncodeContent = IntPtr.Zero;

                iEncodeContent = PPL500_PacketsBase64Encode(DEVICE_TYPE_ID.PPL500_DEVICE, 3);//0格式是新的格式,3保密格式

                // A zero pointer counts as no data. Otherwise the text is compared with what was
                // last reported, which keeps unchanged ink from being reported twice.
                if ((iEncodeContent != IntPtr.Zero) &&
                    (!Marshal.PtrToStringAnsi(iEncodeContent).Equals(lastEncodeContent)))
                {
                    // Remembers the text as the baseline for the next poll.
                    lastEncodeContent = Marshal.PtrToStringAnsi(iEncodeContent);

                    PPSignEvent eventItem = new PPSignEvent();
                    eventItem.type = EventType.INK;
                    eventItem.base64Image = lastEncodeContent;

                    eventList.Add(eventItem);
                    DebugWriter.WriteLog("GetInks() : lastEncodeContent = " + lastEncodeContent);
                }
                // The buffer goes back to the library only when one was returned, and only after
                // its text has been copied.
                if (iEncodeContent != IntPtr.Zero)
                {
                    PPL500_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPL500_DEVICE, iEncodeContent);
                }
            }
            catch (Exception)
            {
                //收集异常数据导致json对象无法正常序列化问题的信息，此处出异常可不处理
                Newtonsoft.Json.JsonConvert.SerializeObject(eventList);
            }

            DebugWriter.WriteLog("GetInks() : eventList count = " + eventList.Count.ToString());
            // Serialization runs after the try block, so the caller gets an array even when an
            // exception was caught inside it.
            String strInks = Newtonsoft.Json.JsonConvert.SerializeObject(eventList);
            eventList.Clear();

            return strInks;
        }

        /// <summary>
        /// 获取设备版本
        /// </summary>
        /// <returns></returns>
        public override string VersionID()
        {
            // Cuts the version text to PPL500_SIGN_API_VERSION_LENGTH characters; shorter text is
            // returned whole.
            StringBuilder version = new StringBuilder();
            PPL500_GetHWVersionID(DEVICE_TYPE_ID.PPL500_DEVICE, version);
            return version.ToString().Substring(0, Math.Min(version.Length, PPL500_SIGN_API_VERSION_LENGTH));
        }

        /// <summary>
        /// 获取笔ID
        /// </summary>
        /// <returns></returns>
        public override string PenID()
        {
            // The buffer capacity is passed to the library as its length limit. The length written
            // back to pIdLen is not used, and the whole buffer text is returned.
            uint pIdLen = 0;
            StringBuilder tmpBuffer = new StringBuilder(PPL500_SIGN_API_ID_BUFFER_LENGTH);
            PPL500_GetHWPenID(DEVICE_TYPE_ID.PPL500_DEVICE, tmpBuffer, PPL500_SIGN_API_ID_BUFFER_LENGTH, ref pIdLen);
            return tmpBuffer.ToString();
        }

        /// <summary>
        /// 获取板子ID
        /// </summary>
        /// <returns></returns>
        public override string PadID()
        {
            // Gives the buffer one character of capacity beyond the pad ID length, then cuts the
            // text to PPL500_SIGN_API_PAD_ID_LENGTH characters.
            StringBuilder padID = new StringBuilder(PPL500_SIGN_API_PAD_ID_LENGTH + 1);
            PPL500_GetHWPadID(DEVICE_TYPE_ID.PPL500_DEVICE, padID);
            return padID.ToString().Substring(0, Math.Min(padID.Length, PPL500_SIGN_API_PAD_ID_LENGTH));
        }

        // bShow = false : show boot-logo on left-bottom LCD screen
        // bShow = true : show device's information on left-bottom LCD screen
        public override void DisplayDeviceInfoInLCD(bool bShow)
        {
            // Maps the bool to the integer flag the native call takes: 1 for true and 0 for false.
            PPL500_DisplayHWVersion(DEVICE_TYPE_ID.PPL500_DEVICE, bShow == true ? 1 : 0);
        }

        // Close Hardware device's LCD screen display ~~!!
        public override void CloseLCD()
        {
            PPL500_CloseLed(DEVICE_TYPE_ID.PPL500_DEVICE);
        }

        // Open Hardware device's LCD screen display ~~!! 
        public override void OpenLCD()
        {
            PPL500_OpenLed(DEVICE_TYPE_ID.PPL500_DEVICE);
        }

        // Get device's confirm/cancel key's up/down status
        public override int GetDeviceConfirmOrCancelKeyStatus()
        {
            // The key status is logged and returned as the raw native value without
            // interpretation.
            int nKeyStatus = PPL500_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID.PPL500_DEVICE);
            DebugWriter.WriteLog("GetDeviceConfirmOrCancelKeyStatus() : nKeyStatus = " + nKeyStatus.ToString());
            return nKeyStatus;
        }

        /// <summary>
        /// Uses the same path resolution and return convention as SaveDeviceData. type and fpsIndex
        /// are passed through to the library unchanged.
        /// </summary>
        public override String SaveDrawVideo(Int32 type, Int32 fpsIndex, String path)
        {
            StringBuilder strVideoPath = new StringBuilder();
            string sFirstLetter = path.Substring(0, Math.Min(path.Length, 2));
            if (path.Contains(":\\") || (sFirstLetter.CompareTo("\\\\") == 0))
                strVideoPath.Append(path);
            else
                strVideoPath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);

            int nRes = PPL500_SaveDrawingVideo(DEVICE_TYPE_ID.PPL500_DEVICE, type, fpsIndex, strVideoPath);
            if (nRes == 0)
            {
                return strVideoPath.ToString();
            }
            else
            {
                return nRes.ToString();
            }
        }

        // Get video base64 encoded data
        public override String GetDrawingVideoBase64Data()
        {
            // Unlike GetInks, this has no change detection: every call that gets a non-zero
            // pointer emits one event carrying the video base64 text, also tagged EventType.INK.
            // Otherwise it returns "[]".
            List<PPSignEvent> eventList = new List<PPSignEvent>();
            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : enter...");

            try
            {
                IntPtr iEncodeContent = IntPtr.Zero;

                iEncodeContent = PPL500_GetDrawingVideoBase64Data(DEVICE_TYPE_ID.PPL500_DEVICE);

                if (iEncodeContent != IntPtr.Zero)
                {
                    String tmpDataValue = Marshal.PtrToStringAnsi(iEncodeContent);
                    PPSignEvent eventItem = new PPSignEvent();
                    eventItem.type = EventType.INK;
                    eventItem.base64Image = tmpDataValue;
                    // This is the length of the base64 text in characters.
                    eventItem.base64ImageLength = tmpDataValue.Length;

                    eventList.Add(eventItem);
                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : data size = " + tmpDataValue.Length.ToString());
                }
                else
                {
                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : iEncodeContent==IntPtr.Zero !");
                }

                if (iEncodeContent != IntPtr.Zero)
                {
                    PPL500_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID.PPL500_DEVICE, iEncodeContent);
                }
            }
            catch (Exception)
            {
                //收集异常数据导致json对象无法正常序列化问题的信息，此处出异常可不处理
                Newtonsoft.Json.JsonConvert.SerializeObject(eventList);
            }

            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : eventList count = " + eventList.Count.ToString());
            String strInks = Newtonsoft.Json.JsonConvert.SerializeObject(eventList);
            eventList.Clear();

            return strInks;
        }

        // Enable Video generating ~~! 
        public override String EnableSaveVideoData(bool bEnable)
        {
            // A status of 0 from the library yields "true", and any non-zero status yields
            // "false".
            int res;
            res = PPL500_EnableSaveVideoData(DEVICE_TYPE_ID.PPL500_DEVICE, bEnable);

            if (res != 0)
                return "false";

            return "true";
        }

        // SVG is a standard image format, NOT value ~~!
        public override String GetSVGImageBase64Data()
        {
            // Follows the same copy-then-free order as Encode. A zero pointer yields null and is
            // still passed to the free call.
            String encode;
            IntPtr iEncodeContent = PPL500_GetSVGImageBase64Data(DEVICE_TYPE_ID.PPL500_DEVICE);

            encode = Marshal.PtrToStringAnsi(iEncodeContent);

            PPL500_FreeSVGImageBase64Data(DEVICE_TYPE_ID.PPL500_DEVICE, iEncodeContent);

            return encode;
        }

        /// <summary>
        /// This is the target of the callback registered in InitialDevice. Its body is empty, so
        /// status values reported by the device have no effect here.
        /// </summary>
        public static void PPSignStatusNotify(Int32 nVal)
        {
        }

    }
}
