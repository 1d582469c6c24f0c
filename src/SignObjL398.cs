/*
 * Wraps a native signature-pad SDK (PPSignToolSDK.dll) behind the SignObjInterface overrides.
 * Managed callers receive plain strings: JSON lists of ink points or events, Base64 payloads, file
 * paths, or numeric SDK result codes rendered as text. A session starts with InitialDevice, which
 * also registers a status callback. Ink is then read through GetPointer, Encode, GetInks or the
 * image, video and SVG exporters, and the session ends with UninitialDevice. Every exporter that
 * receives native memory copies it into a managed string before handing the pointer back to the
 * matching SDK free function. The static callback and decode path are shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace MireLio
{
    /// <summary>
    /// Apart from the initialisation call and the device-independent about box, every SDK call here
    /// passes the fixed device id PPL398_DEVICE, so one instance effectively drives a single pad
    /// model.
    /// </summary>
    class SignObjL398 : SignObjInterface
    {
        /// <summary>
        /// Cdecl must match the convention the native side uses when it invokes the callback; a
        /// mismatch would corrupt the stack on each notification.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallBackMyFun1(int lParam);

        /// <summary>
        /// Target of the registered status callback; its body is empty, so status notifications
        /// from the pad are received and ignored.
        /// </summary>
        public static void PPSignStatusNotify(int nVal)
        {
        }

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PPL398_InitialDevice(DEVICE_TYPE_ID deviceID, IntPtr hWnd, Int32 x, Int32 y, Int32 ulCanvasWidth, Int32 ulCanvasHeight);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL398_UnInitialDevice(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 PPL398_SetCanvasSize(DEVICE_TYPE_ID deviceID, Int32 x, Int32 y, Int32 ulCanvasWidth, Int32 ulCanvasHeight);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_getDeviceInfo(DEVICE_TYPE_ID deviceID, Int32 nIndex, out IntPtr lpOutput);

        /// <summary>
        /// Same native entry point as PPL398_getDeviceInfo, declared again so the output can be
        /// marshalled into a tagPPAXIS struct for the axis-range queries.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL398_getDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_getDeviceInfoPPAXIS(DEVICE_TYPE_ID deviceID, Int32 nIndex, out tagPPAXIS lpOutput);

        /// <summary>
        /// A third view of PPL398_getDeviceInfo that lets the SDK write text into a caller-sized
        /// StringBuilder, used for the vendor and product queries.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL398_getDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_getDeviceInfoString(DEVICE_TYPE_ID deviceID, Int32 nIndex, StringBuilder lpOutput);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_GetHWPadID(DEVICE_TYPE_ID deviceID, StringBuilder padID);

        /// <summary>
        /// The caller passes the buffer capacity in bufferLen, and the SDK reports the written
        /// length through idLen.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_GetHWPenID(DEVICE_TYPE_ID deviceID, StringBuilder buffer, uint bufferLen, ref uint idLen);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_GetHWVersionID(DEVICE_TYPE_ID deviceID, StringBuilder version);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_DisplayHWVersion(DEVICE_TYPE_ID deviceID, Int32 bVal);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_OpenLed(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_CloseLed(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_GetTotalPacketsNumber(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL398_getPackets", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_getPackets(DEVICE_TYPE_ID deviceID, ref tagPACKETS InputReport);

        /// <summary>
        /// CharSet.Unicode makes the StringBuilder path marshal as a UTF-16 wide string, so
        /// non-ASCII file names reach the SDK intact; imports without it use the default ANSI
        /// marshalling.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_SaveDrawingImage(DEVICE_TYPE_ID deviceID, UInt32 ulFormat, StringBuilder ImageName, Int32 dpi);

        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_SignatureStatusCallback(DEVICE_TYPE_ID deviceID, CallBackMyFun1 myFun);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_Clear(DEVICE_TYPE_ID deviceID);

        /// <summary>
        /// Returns SDK-owned memory holding an ANSI Base64 string; each pointer obtained here must
        /// be released with PPL398_PacketsBase64EncodeFree.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL398_PacketsBase64Encode(DEVICE_TYPE_ID deviceID, Int32 ulFormat);

        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL398_PacketsBase64EncodeFree(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_Base64Decode(DEVICE_TYPE_ID deviceID, UInt32 ulFormat, StringBuilder EncodeStr, StringBuilder SaveFileStr);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_GetDecodePacketsData(DEVICE_TYPE_ID deviceID, Int32 lIndex, Int32 lGetInkDataType);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_SetPenColor(DEVICE_TYPE_ID deviceID, UInt32 ulR, UInt32 ulG, UInt32 ulB);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_SetPenStyle(DEVICE_TYPE_ID deviceID, UInt32 ulPenID);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_SetPenWidth(DEVICE_TYPE_ID deviceID, UInt32 ulWidth);

        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_ReadDeviceData(DEVICE_TYPE_ID deviceID, StringBuilder CertPathOut, Int32 nIndex);

        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_SaveDeviceData(DEVICE_TYPE_ID deviceID, StringBuilder CertPath, Int32 nIndex);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_ClearDeviceData(DEVICE_TYPE_ID deviceID, Int32 index);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_SetSaveCenterImageClip(DEVICE_TYPE_ID deviceID, Int32 bClipBlank, UInt32 ulHorMargin, UInt32 ulVerMargin);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_BeginCalibrate(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_EndCalibrate(DEVICE_TYPE_ID deviceID, bool bCalibrate);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL398_AboutBox();

        /// <summary>
        /// Returns an SDK-allocated time string for one ink point, which must be released with
        /// PPL398_FreeInkPointTime.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL398_GetInkPointTime(DEVICE_TYPE_ID deviceID, Int32 lIndex);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL398_FreeInkPointTime(DEVICE_TYPE_ID deviceID, IntPtr pTimeString);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_SaveDrawingVideo(DEVICE_TYPE_ID deviceID, Int32 nVideoEncodingFormat, Int32 nVideoFPSIndex, StringBuilder strVideoOutputFilePath);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL398_GetDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL398_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPL398_EnableSaveVideoData(DEVICE_TYPE_ID deviceID, bool bEnable);

        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL398_GetSVGImageBase64Data(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL398_FreeSVGImageBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        /// <summary>
        /// Holds the last Base64 ink snapshot that GetInks reported, so repeated polls with
        /// unchanged ink produce no new event; it is per instance.
        /// </summary>
        private string lastEncodeContent = "";
        /// <summary>
        /// Static so the delegate stays reachable for the garbage collector while native code holds
        /// a pointer to it; a collected delegate would leave the SDK calling freed memory.
        /// </summary>
        private static CallBackMyFun1 callbackFunc = null;
        /// <summary>
        /// Static and therefore shared by all instances: the last decode output path, written by
        /// Decode and read back by GetDecodeFilePath.
        /// </summary>
        private static string g_decodeFilePath = null;

        public override bool InitialDevice(Int32 id, IntPtr hWnd, Int32 width, Int32 height)
        {
            // The canvas is always placed at origin (0, 0) with the requested size, and id is cast
            // straight to DEVICE_TYPE_ID without range checking.
            bool bRet = PPL398_InitialDevice((DEVICE_TYPE_ID)id, hWnd, 0, 0, width, height);
            if (bRet == true)
            {
                // The delegate is created only once and reused on later initialisations, so
                // repeated InitialDevice calls register the same object.
                if (callbackFunc == null)
                {
                    callbackFunc = new CallBackMyFun1(PPSignStatusNotify);
                }
                // The callback is registered against PPL398_DEVICE regardless of the id used to
                // initialise, and its return code is not checked.
                PPL398_SignatureStatusCallback(DEVICE_TYPE_ID.PPL398_DEVICE, callbackFunc);
                return true;
            }
            return bRet;
        }

        public override bool IsValid()
        {
            IntPtr nn = new IntPtr(0);
            // The SDK writes the status into the pointer-sized output; a zero status is treated as
            // a usable device and any other value as unusable. The call's own return code is not
            // consulted.
            PPL398_getDeviceInfo(DEVICE_TYPE_ID.PPL398_DEVICE, HW_GET_STATUS, out nn);
            if (nn.ToInt32() == 0)
            {
                return true;
            }
            return false;
        }

        public override bool UninitialDevice()
        {
            // Success is signalled by a zero pointer from the SDK; any non-zero return is reported
            // as failure.
            if (PPL398_UnInitialDevice(DEVICE_TYPE_ID.PPL398_DEVICE) != IntPtr.Zero)
            {
                return false;
            }
            return true;
        }

        public override void Clear()
        {
            PPL398_Clear(DEVICE_TYPE_ID.PPL398_DEVICE);
        }

        /// <summary>
        /// Returns the SDK's raw packet count, which GetPointer uses as its loop bound.
        /// </summary>
        public override int GetSize()
        {
            return PPL398_GetTotalPacketsNumber(DEVICE_TYPE_ID.PPL398_DEVICE);
        }

        /// <summary>
        /// Builds a JSON array of Ink objects, one per captured packet, with pressure, position,
        /// stroke-end flag and per-point time. With zero or negative counts the loop does not run
        /// and the result is "[]"; if an exception occurs before serialisation, "" is returned.
        /// </summary>
        public override string GetPointer()
        {
            List<Ink> PackList = new List<Ink>();
            int nTotalPackets = GetSize();
            String s = "";
            try
            {
                IntPtr pTimeString;
                for (int i = 0; i < nTotalPackets; i++)
                {
                    tagPACKETS ppackets = new tagPACKETS();
                    // The packet index is handed to the SDK through the btn field of the input
                    // struct, so the struct is rebuilt for each index rather than reused.
                    ppackets.btn = i;
                    int nResult = PPL398_getPackets(DEVICE_TYPE_ID.PPL398_DEVICE, ref ppackets);
                    // The time string is fetched for every index, even when the packet read fails,
                    // which is why it is freed outside the success branch.
                    pTimeString = PPL398_GetInkPointTime(DEVICE_TYPE_ID.PPL398_DEVICE, i);
                    // Packets whose read returns non-zero are skipped, so the JSON array can hold
                    // fewer entries than the packet count.
                    if (nResult == 0)//add
                    {
                        Ink Pack = new Ink();
                        Pack.pressure = ppackets.Press;
                        Pack.x = ppackets.X;
                        Pack.y = ppackets.Y;
                        Pack.bStrokeEnd = ppackets.bStrokeEnd;
                        // PtrToStringAnsi copies the native text into a managed string here, so
                        // the Ink keeps a valid value after the pointer is freed below.
                        Pack.Time = Marshal.PtrToStringAnsi(pTimeString);
                        PackList.Add(Pack);
                    }

                    PPL398_FreeInkPointTime(DEVICE_TYPE_ID.PPL398_DEVICE, pTimeString);
                }
                s = JsonConvert.SerializeObject(PackList);
                PackList.Clear();
            }
            catch (Exception)
            {
            }
            return s;
        }

        public override void SetPenColor(int R, int G, int B)
        {
            String strLog = $@"({R}, {G}, {B})";
            DebugWriter.WriteLog($@"SetPenColor() : enter, RGB = {strLog}");
            // Casting to uint wraps negative inputs in an unchecked context, for example -1
            // becomes 4294967295; no range check is made on the channels.
            PPL398_SetPenColor(DEVICE_TYPE_ID.PPL398_DEVICE, (uint)R, (uint)G, (uint)B);
        }

        public override void SetPenWidth(int width)
        {
            PPL398_SetPenWidth(DEVICE_TYPE_ID.PPL398_DEVICE, (uint)width);
        }

        public override void SetPenStyle(int style)
        {
            PPL398_SetPenStyle(DEVICE_TYPE_ID.PPL398_DEVICE, (uint)style);
        }

        /// <summary>
        /// Resolves the path, asks the SDK to store device data under that name at slot index, and
        /// returns the full path on success (result 0) or the non-zero SDK code as text on failure.
        /// </summary>
        public override string SaveDeviceData(string path, int index)
        {
            StringBuilder strpath = new StringBuilder();
            // Takes at most the first two characters so an empty or one-character path does not
            // throw; a null path still throws on Substring.
            string substr = path.Substring(0, Math.Min(path.Length, 2));
            // A path containing ":\" (drive-qualified, e.g. "D:\data.bin") or starting with "\\"
            // (UNC) is used unchanged; anything else, e.g. "data.bin", becomes
            // "<Documents>\data.bin". An empty path resolves to the Documents folder followed by a
            // backslash.
            if ((path.Contains(@":\") == true) || (substr.CompareTo(@"\\") == 0))
            {
                strpath.Append($"{path}");
            }
            else
            {
                strpath.Append($@"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}\{path}");
            }
            int nResult = PPL398_SaveDeviceData(DEVICE_TYPE_ID.PPL398_DEVICE, strpath, index);
            if (nResult == 0)
            {
                return strpath.ToString();
            }
            else
            {
                return nResult.ToString();
            }
        }

        /// <summary>
        /// Mirror of SaveDeviceData with the same path resolution and return convention: the full
        /// path when the SDK returns 0, otherwise the SDK code as a string.
        /// </summary>
        public override string ReadDeviceData(string path, int index)
        {
            StringBuilder strpath = new StringBuilder();
            string substr = path.Substring(0, Math.Min(path.Length, 2));
            if ((path.Contains(@":\") == true) || (substr.CompareTo(@"\\") == 0))
            {
                strpath.Append($"{path}");
            }
            else
            {
                strpath.Append($@"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}\{path}");
            }
            int nResult = PPL398_ReadDeviceData(DEVICE_TYPE_ID.PPL398_DEVICE, strpath, index);
            if (nResult == 0)
            {
                return strpath.ToString();
            }
            else
            {
                return nResult.ToString();
            }
        }

        public override string ClearDeviceData(int index)
        {
            // The SDK result code is returned as text, e.g. "0", rather than interpreted.
            return PPL398_ClearDeviceData(DEVICE_TYPE_ID.PPL398_DEVICE, index).ToString();
        }

        public override string Encode(Int32 type)
        {
            DebugWriter.WriteLog($"Encode() : enter, type={type}");
            // The type value is passed straight through as the SDK encoding format.
            IntPtr iEncodeContent = PPL398_PacketsBase64Encode(DEVICE_TYPE_ID.PPL398_DEVICE, type);
            // If the SDK returns a zero pointer, PtrToStringAnsi yields null and that null is what
            // Encode returns.
            String strEncodeContent = Marshal.PtrToStringAnsi(iEncodeContent);
            // The free happens only after the string has been copied, so the returned managed
            // string does not depend on the released native buffer.
            PPL398_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPL398_DEVICE, iEncodeContent);
            DebugWriter.WriteLog("Encode() : leave !");
            return strEncodeContent;
        }

        public override string Decode(int type, string encodeString, string path)
        {
            StringBuilder strImage = new StringBuilder(encodeString);
            // Unlike the save methods, the output path here is always placed under the Documents
            // folder, even when path is already absolute.
            StringBuilder strpath = new StringBuilder($@"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}\{path}");
            // Stored before decoding, so GetDecodeFilePath reports this path whether or not the
            // SDK decode succeeds; the decode's return code is not checked.
            g_decodeFilePath = strpath.ToString();
            PPL398_Base64Decode(DEVICE_TYPE_ID.PPL398_DEVICE, (uint)type, strImage, strpath);

            //获取点阵信息
            if (type == 6)
            {
                String s = "";
                List<NoPressureInk> PackList = new List<NoPressureInk>();
                int nTotalPackets = PPL398_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID.PPL398_DEVICE);
                try
                {
                    for (int i = 0; i < nTotalPackets; i++)
                    {
                        // The last argument selects the field to read back: 1 gives x, 2 gives y
                        // and 3 the stroke-end marker, as the assignments below use them. Each
                        // point therefore costs three native calls.
                        int xx = PPL398_GetDecodePacketsData(DEVICE_TYPE_ID.PPL398_DEVICE, i, 1);
                        int yy = PPL398_GetDecodePacketsData(DEVICE_TYPE_ID.PPL398_DEVICE, i, 2);
                        int bStrokeEnd = PPL398_GetDecodePacketsData(DEVICE_TYPE_ID.PPL398_DEVICE, i, 3);
                        NoPressureInk Pack = new NoPressureInk();
                        Pack.x = xx;
                        Pack.y = yy;
                        // Any non-zero marker counts as a stroke end, so 1 and 255 both map to
                        // true.
                        Pack.bStrokeEnd = (bStrokeEnd == 0 ? false : true);
                        PackList.Add(Pack);
                    }
                    s = JsonConvert.SerializeObject(PackList);
                    PackList.Clear();
                }
                catch (Exception)
                {
                }
                // Returns the JSON list of pressure-less points, "[]" when the SDK reports no
                // decoded packets, or "" if an exception interrupts the loop.
                return s;
            }
            return null;
        }

        public override string GetDecodeFilePath()
        {
            // Returns null until Decode has run in this process, because the static field starts
            // as null.
            return g_decodeFilePath;
        }

        public override void About()
        {
            PPL398_AboutBox();
        }

        /// <summary>
        /// Answers one device query chosen by type and formats the answer as text; an unrecognised
        /// type returns null.
        /// </summary>
        public override string GetDeviceInfo(Int32 type)
        {
            if (type == HW_GET_STATUS)//CheckDevice
            {
                IntPtr nn = new IntPtr(0);
                PPL398_getDeviceInfo(DEVICE_TYPE_ID.PPL398_DEVICE, type, out nn);
                if (nn.ToInt32() == 0)
                {
                    return "true";
                }
                return "false";
            }
            else if (type == HW_GET_AXIS_X)//Get X axis range
            {
                tagPPAXIS nn;
                PPL398_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPL398_DEVICE, type, out nn);
                StringBuilder sb = new StringBuilder();
                // Axis ranges come back as "min,max", e.g. "0,10000" for a struct holding 0 and
                // 10000.
                sb.AppendFormat(@"{0},{1}", nn.axMin, nn.axMax);
                return sb.ToString();
            }
            else if (type == HW_GET_AXIS_Y)//Get Y axis range
            {
                tagPPAXIS nn;
                PPL398_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPL398_DEVICE, type, out nn);
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(@"{0},{1}", nn.axMin, nn.axMax);
                return sb.ToString();
            }
            else if (type == HW_GET_PRESSURE)//Get Pressure range
            {
                IntPtr nn;
                PPL398_getDeviceInfo(DEVICE_TYPE_ID.PPL398_DEVICE, type, out nn);
                StringBuilder sb = new StringBuilder();
                // Only the maximum comes from the device; the minimum is fixed at 0, giving e.g.
                // "0,1023".
                sb.AppendFormat(@"{0},{1}", 0, nn.ToInt32());
                return sb.ToString();
            }
            else if (type == HW_GET_VENDOR)//Get Device TYPE
            {
                // The SDK writes into a 256-character buffer; longer values depend on the SDK
                // respecting that size.
                StringBuilder s = new StringBuilder(256);
                PPL398_getDeviceInfoString(DEVICE_TYPE_ID.PPL398_DEVICE, type, s);
                return s.ToString();
            }
            else if (type == HW_GET_PRODUCT)//Get Firmware
            {
                StringBuilder s = new StringBuilder(256);
                PPL398_getDeviceInfoString(DEVICE_TYPE_ID.PPL398_DEVICE, type, s);
                return s.ToString();
            }
            else if (type == HW_GET_DRV_VER)//Get Device version
            {
                IntPtr nn;
                PPL398_getDeviceInfo(DEVICE_TYPE_ID.PPL398_DEVICE, type, out nn);
                StringBuilder sb = new StringBuilder();
                int ver = nn.ToInt32();
                // The high 16 bits form the major number and the low 16 bits the minor, and the
                // format places argument 1 first. For example ver = 0x00020005 yields "2.5".
                sb.AppendFormat(@"{1}.{0}", ver & 0xFFFF, (ver >> 16) & 0xffff);
                return sb.ToString();
            }
            else if (type == HW_CLOSE)//GetInkCount
            {
                IntPtr nn;
                Int32 nInkIndex = -1;
                // This branch queries index -1 rather than the type value, then clears the pad's
                // ink before returning.
                PPL398_getDeviceInfo(DEVICE_TYPE_ID.PPL398_DEVICE, nInkIndex, out nn);
                PPL398_Clear(DEVICE_TYPE_ID.PPL398_DEVICE);
                // IntPtr.ToString renders the returned value as a decimal number string.
                return nn.ToString();
            }
            return null;
        }

        public override void SetClip(Int32 width, Int32 height)
        {
            // Negative margins leave the clip setting unchanged.
            if ((width < 0) || (height < 0))
            {
                return;
            }
            else
            {
                Int32 nClip = Convert.ToInt32(true);
                // Both margins at zero turn clipping off (flag 0). Any other non-negative pair,
                // such as (20, 0), turns it on (flag 1) with those margins.
                if ((width == 0) && (height == 0))
                {
                    nClip = Convert.ToInt32(false);
                }
                PPL398_SetSaveCenterImageClip(DEVICE_TYPE_ID.PPL398_DEVICE, nClip, (uint)width, (uint)height);
            }
        }

        /// <summary>
        /// Writes the current drawing as an image in SDK format type at the given dpi, resolving
        /// path the same way as SaveDeviceData and returning the full path on success or the SDK
        /// code as text.
        /// </summary>
        public override string SaveDrawImage(int type, int dpi, String path)
        {
            DebugWriter.WriteLog($"SaveDrawImage() : enter, type={type}");
            StringBuilder strpath = new StringBuilder();
            string substr = path.Substring(0, Math.Min(path.Length, 2));
            if ((path.Contains(@":\") == true) || (substr.CompareTo(@"\\") == 0))
            {
                strpath.Append($"{path}");
            }
            else
            {
                strpath.Append($@"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}\{path}");
            }
            int nResult = PPL398_SaveDrawingImage(DEVICE_TYPE_ID.PPL398_DEVICE, (uint)type, strpath, dpi);
            DebugWriter.WriteLog($"SaveDrawImage() : leave with nResult = {nResult}");
            if (nResult == 0)
            {
                return strpath.ToString();
            }
            else
            {
                return nResult.ToString();
            }
        }

        /// <summary>
        /// Polling read of the ink as a JSON array of PPSignEvent objects. It holds one INK event
        /// carrying the Base64 snapshot only when the snapshot differs from the one reported last
        /// time; otherwise it is "[]".
        /// </summary>
        public override string GetInks()
        {
            List<PPSignEvent> eventList = new List<PPSignEvent>();
            DebugWriter.WriteLog("GetInks() : enter...");
            try
            {
                IntPtr iEncodeContent = IntPtr.Zero;
                // Format 3 is fixed here; the caller cannot choose it as it can with Encode.
                iEncodeContent = PPL398_PacketsBase64Encode(DEVICE_TYPE_ID.PPL398_DEVICE, 3);
                // The zero check comes first so the string conversion never runs on a null
                // pointer; the same native text is converted again in the next line to update the
                // stored snapshot.
                if ((iEncodeContent != IntPtr.Zero) && (!Marshal.PtrToStringAnsi(iEncodeContent).Equals(lastEncodeContent)))
                {
                    lastEncodeContent = Marshal.PtrToStringAnsi(iEncodeContent);
                    PPSignEvent signEvent = new PPSignEvent();
                    signEvent.type = EventType.INK;
                    signEvent.base64Image = lastEncodeContent;
                    eventList.Add(signEvent);
                    DebugWriter.WriteLog($"GetInks() : lastEncodeContent = {lastEncodeContent}");
                }
                // The SDK buffer is freed whether or not a new event was produced, but only when a
                // pointer was actually returned.
                if (iEncodeContent != IntPtr.Zero)
                {
                    PPL398_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPL398_DEVICE, iEncodeContent);
                }
            }
            catch (Exception)
            {
                JsonConvert.SerializeObject(eventList);
            }
            DebugWriter.WriteLog($"GetInks() : eventList count = {eventList.Count}");
            // Serialisation happens after the try block, so an exception inside it still produces
            // a JSON array of whatever events were added before the failure.
            string strList = JsonConvert.SerializeObject(eventList);
            eventList.Clear();
            return strList;
        }

        public override string VersionID()
        {
            DebugWriter.WriteLog("VersionID() : enter...");
            // The buffer uses StringBuilder's default capacity, and the result is cut to at most
            // PPL398_SIGN_API_VERSION_LENGTH characters.
            StringBuilder s = new StringBuilder();
            PPL398_GetHWVersionID(DEVICE_TYPE_ID.PPL398_DEVICE, s);
            DebugWriter.WriteLog($"VersionID() : strRes = {s.ToString().Substring(0, Math.Min(s.Length, PPL398_SIGN_API_VERSION_LENGTH))}");
            return s.ToString().Substring(0, Math.Min(s.Length, PPL398_SIGN_API_VERSION_LENGTH));
        }

        public override string PenID()
        {
            uint idLen = 0;
            StringBuilder s = new StringBuilder(PPL398_SIGN_API_ID_BUFFER_LENGTH);
            // The SDK's returned length in idLen is not used; the whole builder contents are
            // returned.
            PPL398_GetHWPenID(DEVICE_TYPE_ID.PPL398_DEVICE, s, PPL398_SIGN_API_ID_BUFFER_LENGTH, ref idLen);
            DebugWriter.WriteLog($"PenID() : strRes = {s}");
            return s.ToString();
        }

        public override string PadID()
        {
            DebugWriter.WriteLog("PadID() : enter...");
            // One character more than the ID length leaves room for a terminating null from the
            // SDK; the result is then cut back to PPL398_SIGN_API_PAD_ID_LENGTH characters.
            StringBuilder s = new StringBuilder(PPL398_SIGN_API_PAD_ID_LENGTH + 1);
            PPL398_GetHWPadID(DEVICE_TYPE_ID.PPL398_DEVICE, s);
            DebugWriter.WriteLog($"PadID() : strRes = {s.ToString().Substring(0, Math.Min(s.Length, PPL398_SIGN_API_PAD_ID_LENGTH))}");
            return s.ToString().Substring(0, Math.Min(s.Length, PPL398_SIGN_API_PAD_ID_LENGTH));
        }

        public override void DisplayDeviceInfoInLCD(bool bShow)
        {
            // The bool is converted to the 1 or 0 flag the native function takes as an integer.
            PPL398_DisplayHWVersion(DEVICE_TYPE_ID.PPL398_DEVICE, (bShow ? 1 : 0));
        }

        public override void CloseLCD()
        {
            PPL398_CloseLed(DEVICE_TYPE_ID.PPL398_DEVICE);
        }

        public override void OpenLCD()
        {
            PPL398_OpenLed(DEVICE_TYPE_ID.PPL398_DEVICE);
        }

        public override int GetDeviceConfirmOrCancelKeyStatus()
        {
            // The raw SDK key status is logged and returned without interpretation.
            int nKeyStatus = PPL398_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID.PPL398_DEVICE);
            DebugWriter.WriteLog($"GetDeviceConfirmOrCancelKeyStatus() : nKeyStatus = {nKeyStatus}");
            return nKeyStatus;
        }

        /// <summary>
        /// Saves the recorded drawing video with encoding type and fpsIndex, resolving path like
        /// the other save methods, and returns the full path on success or the SDK code as text.
        /// </summary>
        public override string SaveDrawVideo(Int32 type, Int32 fpsIndex, string path)
        {
            StringBuilder strpath = new StringBuilder();
            string substr = path.Substring(0, Math.Min(path.Length, 2));
            if ((path.Contains(@":\") == true) || (substr.CompareTo(@"\\") == 0))
            {
                strpath.Append($"{path}");
            }
            else
            {
                strpath.Append($@"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}\{path}");
            }
            int nResult = PPL398_SaveDrawingVideo(DEVICE_TYPE_ID.PPL398_DEVICE, type, fpsIndex, strpath);
            if (nResult == 0)
            {
                return strpath.ToString();
            }
            else
            {
                return nResult.ToString();
            }
        }

        /// <summary>
        /// Returns a JSON array with at most one event that carries the video as Base64 together
        /// with its character length; when the SDK returns no data the result is "[]". The event
        /// reuses EventType.INK.
        /// </summary>
        public override string GetDrawingVideoBase64Data()
        {
            List<PPSignEvent> eventList = new List<PPSignEvent>();
            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : enter...");
            try
            {
                IntPtr iEncodeContent = IntPtr.Zero;
                iEncodeContent = PPL398_GetDrawingVideoBase64Data(DEVICE_TYPE_ID.PPL398_DEVICE);
                if (iEncodeContent != IntPtr.Zero)
                {
                    string s = Marshal.PtrToStringAnsi(iEncodeContent);
                    PPSignEvent signEvent = new PPSignEvent();
                    signEvent.type = EventType.INK;
                    signEvent.base64Image = s;
                    signEvent.base64ImageLength = s.Length;
                    eventList.Add(signEvent);
                    DebugWriter.WriteLog($"GetDrawingVideoBase64Data() : data size = {s.Length}");
                }
                else
                {
                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : iEncodeContent==IntPtr.Zero !");
                }
                // The video buffer is released with its own free function, and only when the SDK
                // returned a pointer.
                if (iEncodeContent != IntPtr.Zero)
                {
                    PPL398_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID.PPL398_DEVICE, iEncodeContent);
                }
            }
            catch (Exception)
            {
                JsonConvert.SerializeObject(eventList);
            }
            DebugWriter.WriteLog($"GetDrawingVideoBase64Data() : eventList count = {eventList.Count}");
            string strList = JsonConvert.SerializeObject(eventList);
            eventList.Clear();
            return strList;
        }

        public override string EnableSaveVideoData(bool bEnable)
        {
            // An SDK result of 0 maps to "true" and any other code to "false".
            int nResult = PPL398_EnableSaveVideoData(DEVICE_TYPE_ID.PPL398_DEVICE, bEnable);
            if (nResult != 0)
            {
                return "false";
            }
            else
            {
                return "true";
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of str with MD5 and returns the 16-byte digest as 32 uppercase
        /// hex characters, with BitConverter's dashes removed.
        /// </summary>
        private String ToMD5(String str)
        {
            using (MD5 m = MD5.Create())
            {
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(str);
                byte[] newBuffer = m.ComputeHash(buffer);
                return BitConverter.ToString(newBuffer).Replace("-", String.Empty).ToUpper();
            }
        }

        public override string GetSVGImageBase64Data()
        {
            // Same copy-then-free pattern as Encode: the SVG Base64 text is copied to managed
            // memory before the SDK buffer is freed, and a zero pointer yields null.
            IntPtr iEncodeContent = PPL398_GetSVGImageBase64Data(DEVICE_TYPE_ID.PPL398_DEVICE);
            String strEncodeContent = Marshal.PtrToStringAnsi(iEncodeContent);
            PPL398_FreeSVGImageBase64Data(DEVICE_TYPE_ID.PPL398_DEVICE, iEncodeContent);
            return strEncodeContent;
        }
    }
}
