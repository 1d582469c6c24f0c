/*
 * Wraps the native signature-pad library for one device kind. Each SignObjInterface override
 * forwards to a P/Invoke entry point with the fixed PPE640_DEVICE id and turns the native result
 * into a bool, a string or JSON text. InitialDevice sets up the canvas that the capture, encode,
 * save and info calls work on, and UninitialDevice ends that session. Captured points are read one
 * packet at a time and serialized with Json.NET into Ink or NoPressureInk arrays, while encoded
 * data comes back as PPSignEvent arrays. Native buffers are copied to managed strings, then handed
 * to the matching Free function.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace MireLio
{
    class SignObjE640 : SignObjInterface
    {
        /// <summary>
        /// Path built by the most recent Decode call; because it is static it is shared by every
        /// instance, and GetDecodeFilePath returns null until some Decode has run.
        /// </summary>
        static String g_decodeFilePath;
        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PPE640_InitialDevice(DEVICE_TYPE_ID deviceID, IntPtr hWnd, Int32 x, Int32 y, Int32 ulCanvasWidth, Int32 ulCanvasHeight);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPE640_UnInitialDevice(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_getDeviceInfo(DEVICE_TYPE_ID deviceID, Int32 nIndex, out IntPtr lpOutput);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_GetHWPadID(DEVICE_TYPE_ID deviceID, StringBuilder padID);

        /// <summary>
        /// Second binding of the same native export getDeviceInfo, marshaling the output as a
        /// tagPPAXIS struct so axis queries can read axMin and axMax.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPE640_getDeviceInfo", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_getDeviceInfoPPAXIS(DEVICE_TYPE_ID deviceID, Int32 nIndex, out tagPPAXIS lpOutput);

        /// <summary>
        /// Third binding of getDeviceInfo, for queries whose output is text written into a
        /// caller-sized StringBuilder.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPE640_getDeviceInfo", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_getDeviceInfoString(DEVICE_TYPE_ID deviceID, Int32 nIndex, StringBuilder lpOutput);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_GetTotalPacketsNumber(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_getPackets(DEVICE_TYPE_ID deviceID, ref tagPACKETS InputReport);

        /// <summary>
        /// Declared with the Unicode charset, so the file path StringBuilder is marshaled as wide
        /// characters, unlike the Ansi declarations around it.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_SaveDrawingImage(DEVICE_TYPE_ID deviceID, UInt32 ulFormat, StringBuilder ImageName, int dpi);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_Clear(DEVICE_TYPE_ID deviceID);

        /// <summary>
        /// Returns a native buffer holding an ANSI Base64 string; each caller copies it and then
        /// releases it through PPE640_PacketsBase64EncodeFree.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPE640_PacketsBase64Encode(DEVICE_TYPE_ID deviceID, Int32 ulFormat);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPE640_PacketsBase64EncodeFree(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_Base64Decode(DEVICE_TYPE_ID deviceID, UInt32 ulFormat, StringBuilder EncodeStr, StringBuilder SaveFileStr);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_GetDecodePacketsData(DEVICE_TYPE_ID deviceID, Int32 lIndex, Int32 lGetInkDataType);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_SetPenColor(DEVICE_TYPE_ID deviceID, UInt32 ulR, UInt32 ulG, UInt32 ulB);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_SetPenStyle(DEVICE_TYPE_ID deviceID, UInt32 ulPenID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_SetPenWidth(DEVICE_TYPE_ID deviceID, UInt32 ulWidth);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_SetSaveCenterImageClip(DEVICE_TYPE_ID deviceID, Int32 bClipBlank, UInt32 ulHorMargin, UInt32 ulVerMargin);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPE640_AboutBox();

        /// <summary>
        /// Returns a native ANSI time string for ink point lIndex, which GetPointer releases with
        /// PPE640_FreeInkPointTime.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPE640_GetInkPointTime(DEVICE_TYPE_ID deviceID, Int32 lIndex);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPE640_FreeInkPointTime(DEVICE_TYPE_ID deviceID, IntPtr pTimeString);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPE640_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID deviceID);

        /// <summary>
        /// Unicode like the image saver, so the output path is passed as wide characters.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPE640_SaveDrawingVideo(DEVICE_TYPE_ID deviceID, Int32 nVideoEncodingFormat, Int32 nVideoFPSIndex, StringBuilder strVideoOutputFilePath);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPE640_GetDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPE640_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 PPE640_EnableSaveVideoData(DEVICE_TYPE_ID deviceID, bool bEnable);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPE640_GetSVGImageBase64Data(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPE640_FreeSVGImageBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        public override bool InitialDevice(int id, IntPtr hWnd, int width, int height)
        {
            // The canvas is placed at offset 0,0 inside the given window and sized width by
            // height; id is cast to DEVICE_TYPE_ID here, while every other call uses
            // PPE640_DEVICE.
            return PPE640_InitialDevice((DEVICE_TYPE_ID)id, hWnd, 0, 0, width, height);
        }

        public override bool IsValid()
        {
            IntPtr valid;

            PPE640_getDeviceInfo(DEVICE_TYPE_ID.PPE640_DEVICE, HW_GET_STATUS, out valid);

            // A zero status from the HW_GET_STATUS query is read as a usable device; any other
            // value as not valid.
            if (valid.ToInt32() == 0)
            {
                return true;
            }
            else
                return false;
        }

        public override bool UninitialDevice()
        {
            // The native call signals failure by returning a non-null pointer, so only IntPtr.Zero
            // maps to true.
            if (PPE640_UnInitialDevice(DEVICE_TYPE_ID.PPE640_DEVICE) != IntPtr.Zero)
            {
                return false;
            }
            return true;
        }

        public override void Clear()
        {
            PPE640_Clear(DEVICE_TYPE_ID.PPE640_DEVICE);
        }

        public override int GetSize()
        {
            return PPE640_GetTotalPacketsNumber(DEVICE_TYPE_ID.PPE640_DEVICE);
        }

        /// <summary>
        /// Builds a JSON array of Ink objects from the captured packets, dropping packets whose
        /// read fails; an empty capture gives "[]", and any exception leaves the empty string
        /// instead of partial JSON.
        /// </summary>
        public override String GetPointer()
        {
            List<Ink> jl = new List<Ink>();
            // size is read once, so packets captured while the loop runs are not included.
            int size = GetSize();
            String jlstr = "";
            try
            {
                for (int i = 0; i < size; i++)//record every packet data
                {
                    tagPACKETS pp;
                    pp = new tagPACKETS();

                    // The loop index is the only input placed in the struct before the ref call
                    // fills it.
                    pp.btn = i;

                    int res = PPE640_getPackets(DEVICE_TYPE_ID.PPE640_DEVICE, ref pp);

                    // The time string is fetched for every index and freed at the end of each
                    // pass, whether or not res was zero.
                    IntPtr ip = PPE640_GetInkPointTime(DEVICE_TYPE_ID.PPE640_DEVICE, i);
                    if (res == 0)
                    {
                        Ink ps = new Ink();
                        ps.pressure = pp.Press;
                        ps.x = pp.X;
                        ps.y = pp.Y;
                        ps.bStrokeEnd = pp.bStrokeEnd;
                        // Copied into a managed string here, before the free call below releases
                        // the native buffer.
                        ps.Time = Marshal.PtrToStringAnsi(ip);

                        jl.Add(ps);
                    }
                    PPE640_FreeInkPointTime(DEVICE_TYPE_ID.PPE640_DEVICE, ip);

                }
                jlstr = JsonConvert.SerializeObject(jl);

                jl.Clear();
            }
            catch (Exception)
            {
            }
            
            return jlstr;
        }

        public override void SetPenWidth(int width)
        {
            PPE640_SetPenWidth(DEVICE_TYPE_ID.PPE640_DEVICE, (uint)width);
        }

        public override void SetPenStyle(int style)
        {
            PPE640_SetPenStyle(DEVICE_TYPE_ID.PPE640_DEVICE, (uint)style);
        }


        public override void SetPenColor(int R, int G, int B)
        {
            PPE640_SetPenColor(DEVICE_TYPE_ID.PPE640_DEVICE, (uint)R, (uint)G, (uint)B);
        }

        public override String Encode(int type)
        {
            IntPtr iEncodeContent = PPE640_PacketsBase64Encode(DEVICE_TYPE_ID.PPE640_DEVICE, type);
            // The ANSI string is copied before the buffer is freed; swapping these two steps would
            // read released memory. type is passed to the native side unchanged as the format
            // value.
            String str = Marshal.PtrToStringAnsi(iEncodeContent);
            PPE640_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPE640_DEVICE, iEncodeContent);
            return str;
        }

        public override String Decode(int type, String encodeString, String path)
        {
            StringBuilder encodeStr = new StringBuilder(encodeString);
            // Unlike SaveDrawImage, the target is always relative to the Personal folder, so path
            // "sig.dat" becomes "<Personal>\sig.dat".
            StringBuilder savefilePath = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);
            // Stored before decoding, so GetDecodeFilePath reports this path even when the native
            // decode fails.
            g_decodeFilePath = savefilePath.ToString();
            PPE640_Base64Decode(DEVICE_TYPE_ID.PPE640_DEVICE, (uint)type, encodeStr, savefilePath);

            // Only format 6 is turned into a point list; every other format returns null after the
            // native decode call.
            if (type == 6)
            {
                String jlstr = "";

                List<NoPressureInk> jl = new List<NoPressureInk>();
                int size = PPE640_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID.PPE640_DEVICE);

                // Exceptions are swallowed, leaving jlstr as the empty string rather than partial
                // JSON.
                try
                {

                    for (int i = 0; i < size; i++)//record every packet data
                    {

                        // Selectors 1, 2 and 3 fetch the x, y and stroke values of decoded packet
                        // i.
                        int x = PPE640_GetDecodePacketsData(DEVICE_TYPE_ID.PPE640_DEVICE, i, 1);
                        int y = PPE640_GetDecodePacketsData(DEVICE_TYPE_ID.PPE640_DEVICE, i, 2);
                        int stroke = PPE640_GetDecodePacketsData(DEVICE_TYPE_ID.PPE640_DEVICE, i, 3);
                        {
                            NoPressureInk ps = new NoPressureInk();
                            ps.x = x;
                            ps.y = y;
                            // Any non-zero stroke value marks the end of a stroke.
                            ps.bStrokeEnd = (stroke != 0) ? true : false;
                            jl.Add(ps);
                        }

                    }
                    jlstr = JsonConvert.SerializeObject(jl);

                    jl.Clear();
                }
                catch (Exception)
                {

                }
               
                return jlstr;
            }

            return null;
        }

        public override String GetDecodeFilePath()
        {
            return g_decodeFilePath;
        }

        public override void About()
        {
            PPE640_AboutBox();
        }

        /// <summary>
        /// Each known query has one reply shape: status gives "true" or "false", the axes and
        /// pressure give "min,max", vendor and product give text, HW_GET_DRV_VER gives "high.low",
        /// and HW_CLOSE gives a pointer value as text. Any other type returns null.
        /// </summary>
        public override String GetDeviceInfo(int type)
        {
            if (type == HW_GET_STATUS)
            {
                IntPtr valid;

                PPE640_getDeviceInfo(DEVICE_TYPE_ID.PPE640_DEVICE, type, out valid);

                if (valid.ToInt32() == 0)
                {
                    return "true";
                }
                else
                    return "false";
            }
            else if (type == HW_GET_AXIS_X)
            {
                tagPPAXIS axis;

                // Axis queries use the tagPPAXIS binding, and the reply is formatted as
                // "axMin,axMax".
                PPE640_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPE640_DEVICE, type, out axis);

                StringBuilder info = new StringBuilder();

                info.AppendFormat("{0},{1}", axis.axMin, axis.axMax);


                return info.ToString();
            }

            else if (type == HW_GET_AXIS_Y)
            {
                tagPPAXIS axis;

                PPE640_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPE640_DEVICE, type, out axis);

                StringBuilder info = new StringBuilder();

                info.AppendFormat("{0},{1}", axis.axMin, axis.axMax);

                return info.ToString();
            }
            else if (type == HW_GET_PRESSURE)
            {
                IntPtr max;

                PPE640_getDeviceInfo(DEVICE_TYPE_ID.PPE640_DEVICE, type, out max);

                StringBuilder info = new StringBuilder();
                // The minimum is fixed at 0 here, so the reply looks like "0,max".
                info.AppendFormat("{0},{1}", 0, max.ToInt32());
                return info.ToString();
            }
            else if (type == HW_GET_VENDOR)
            {
                // A 256-character buffer that the native call fills in place.
                StringBuilder sn = new StringBuilder(256);
                PPE640_getDeviceInfoString(DEVICE_TYPE_ID.PPE640_DEVICE, type, sn);
                return sn.ToString();
            }

            else if (type == HW_GET_PRODUCT)
            {
                StringBuilder ver = new StringBuilder(256);
                PPE640_getDeviceInfoString(DEVICE_TYPE_ID.PPE640_DEVICE, type, ver);
                return ver.ToString();
            }

            else if (type == HW_GET_DRV_VER)
            {
                IntPtr pVer;
                PPE640_getDeviceInfo(DEVICE_TYPE_ID.PPE640_DEVICE, type, out pVer);
                StringBuilder info = new StringBuilder();
                int myVer = pVer.ToInt32();
                // The high 16 bits are printed first: a value of 0x0003000A gives "3.10".
                info.AppendFormat("{1}.{0}", myVer & 0xFFFF, myVer >> 16 & 0xFFFF);
                return info.ToString();
            }

            else if (type == HW_CLOSE)
            {
                IntPtr p;
                Int32 param = -1;
                // The query is sent with index -1 rather than HW_CLOSE itself, and then the canvas
                // is cleared.
                PPE640_getDeviceInfo(DEVICE_TYPE_ID.PPE640_DEVICE, param, out p);

                PPE640_Clear(DEVICE_TYPE_ID.PPE640_DEVICE);
                return p.ToString();
            }

            return null;
        }
    

        /// <summary>
        /// Negative sizes are ignored. 0,0 turns clipping off, and any other pair turns it on with
        /// width and height as horizontal and vertical margins; for example, SetClip(10, 0) enables
        /// clipping with margins 10 and 0.
        /// </summary>
        public override void SetClip(int width, int height)
        {
            if (width < 0 || height < 0)
                return;
            int bClip = Convert.ToInt32(true);
            if (width == 0 && height == 0)
                bClip = Convert.ToInt32(false);

            PPE640_SetSaveCenterImageClip(DEVICE_TYPE_ID.PPE640_DEVICE, bClip, (uint)width, (uint)height);
        }

        public override String SaveDrawImage(int type, int dpi, String path)
        {
            StringBuilder savefilePath = new StringBuilder();
            // pre holds at most the first two characters, so paths shorter than two characters do
            // not throw.
            String pre = path.Substring(0, Math.Min(path.Length, 2));
            // A path containing ":\" (drive-rooted) or starting with "\\" (UNC) is used as given.
            // Anything else goes under the Personal folder, so "sign.png" becomes
            // "<Personal>\sign.png".
            if (path.Contains(":\\") || pre.CompareTo("\\\\") == 0)
            {
                savefilePath.Append(path);
            }
            else
                savefilePath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);
            int result = PPE640_SaveDrawingImage(DEVICE_TYPE_ID.PPE640_DEVICE, (uint)type, savefilePath, dpi);

            // On success the full path is returned; otherwise the native code is returned as a
            // decimal string, so callers tell the two apart by their text.
            if (result == 0)
            {
                return savefilePath.ToString();
            }
            return result.ToString();
        }

        /// <summary>
        /// Base64 text from the previous GetInks call, kept per instance so repeated polls report
        /// only changed ink.
        /// </summary>
        private String lastEncodeContent = "";
        /// <summary>
        /// Polls the encoded ink in format 3. Returns a JSON array with one INK event when the text
        /// differs from the last poll, or "[]" when it is unchanged or the native call returned
        /// null; ImageLength stays 0 here.
        /// </summary>
        public override String GetInks()
        {
            DebugWriter.WriteLog("GetInks() : enter...");

            List<PPSignEvent> evList = new List<PPSignEvent>();

            try
            {
                IntPtr iEncodeContent = IntPtr.Zero;
                iEncodeContent = PPE640_PacketsBase64Encode(DEVICE_TYPE_ID.PPE640_DEVICE, 3);

                if (iEncodeContent != IntPtr.Zero)
                {
                    // The native buffer is read as ANSI twice, once to compare and once to store.
                    if (!Marshal.PtrToStringAnsi(iEncodeContent).Equals(lastEncodeContent))
                    {
                        lastEncodeContent = Marshal.PtrToStringAnsi(iEncodeContent);
                        PPSignEvent ev = new PPSignEvent();
                        ev.type = EventType.INK;
                        ev.base64Image = lastEncodeContent;

                        evList.Add(ev);

                        DebugWriter.WriteLog("GetInks() : lastEncodeContent = " + lastEncodeContent);
                    }
                }

                // Freed only when non-null, and only after the string has been copied.
                if (iEncodeContent != IntPtr.Zero)
                {
                    PPE640_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPE640_DEVICE, iEncodeContent);

                }


            }
            catch (Exception)
            {
                // The result of this call is discarded; the JSON returned below is built from
                // whatever events were added before the exception.
                JsonConvert.SerializeObject(evList);
            }

            DebugWriter.WriteLog("GetInks() : eventList count = " + evList.Count);

            String jsonStringEvent = JsonConvert.SerializeObject(evList);

            evList.Clear();

            return jsonStringEvent;
        }

        public override String PadID()
        {
            // The buffer capacity is one more than PPE640_SIGN_API_PAD_ID_LENGTH, and the result
            // is cut to at most that length.
            StringBuilder id = new StringBuilder(PPE640_SIGN_API_PAD_ID_LENGTH + 1);
            PPE640_GetHWPadID(DEVICE_TYPE_ID.PPE640_DEVICE, id);
            return id.ToString().Substring(0, Math.Min(id.Length, PPE640_SIGN_API_PAD_ID_LENGTH));
        }
        public override int GetDeviceConfirmOrCancelKeyStatus()
        {
            // The raw native status is returned unchanged and also logged when debug mode is on.
            int iKeyStatus = PPE640_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID.PPE640_DEVICE);

            DebugWriter.WriteLog("GetDeviceConfirmOrCancelKeyStatus() : nKeyStatus = " + iKeyStatus);

            return iKeyStatus;
        }
        public override String SaveDrawVideo(int type, int fpsIndex, String path)
        {
            StringBuilder strSaveFile = new StringBuilder();
            // The path is resolved the same way as in SaveDrawImage, and the result is either the
            // full path on zero or the native code as text; type and fpsIndex pass to the native
            // side unchanged.
            String pre = path.Substring(0, Math.Min(path.Length, 2));
            if (path.Contains(":\\") || pre.CompareTo("\\\\") == 0)
            {
                strSaveFile.Append(path);
            }
            else
                strSaveFile.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);
            int result = PPE640_SaveDrawingVideo(DEVICE_TYPE_ID.PPE640_DEVICE, type, fpsIndex, strSaveFile);

            if (result == 0)
            {
                return strSaveFile.ToString();
            }
            return result.ToString();
        }

        /// <summary>
        /// Unlike GetInks, nothing is compared with earlier data: each non-null buffer yields one
        /// INK event whose ImageLength is the character count of its Base64 text. An empty array
        /// means the native call returned null or an exception occurred.
        /// </summary>
        public override String GetDrawingVideoBase64Data()
        {
            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : enter...");

            List<PPSignEvent> evList = new List<PPSignEvent>();

            try
            {
                IntPtr iEncodeContent = IntPtr.Zero;
                iEncodeContent = PPE640_GetDrawingVideoBase64Data(DEVICE_TYPE_ID.PPE640_DEVICE);

                if (iEncodeContent != IntPtr.Zero)
                {
                    string dataStr = Marshal.PtrToStringAnsi(iEncodeContent);
                    PPSignEvent ev = new PPSignEvent();
                    ev.type = EventType.INK;
                    ev.base64Image = dataStr;
                    ev.base64ImageLength = dataStr.Length;

                    evList.Add(ev);

                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : data size = " + dataStr.Length);

                }
                else
                {
                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : iEncodeContent==IntPtr.Zero !");
                }

                if (iEncodeContent != IntPtr.Zero)
                {
                    // Released through the video-specific free function that pairs with
                    // PPE640_GetDrawingVideoBase64Data.
                    PPE640_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID.PPE640_DEVICE, iEncodeContent);

                }
            }
            catch (Exception)
            {
                JsonConvert.SerializeObject(evList);
            }

            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : eventList count = " + evList.Count);

            String jsonStringEvent = JsonConvert.SerializeObject(evList);

            evList.Clear();

            return jsonStringEvent;
        }

        public override String EnableSaveVideoData(bool bEnable)
        {
            int result = PPE640_EnableSaveVideoData(DEVICE_TYPE_ID.PPE640_DEVICE, bEnable);

            // A zero native result means success and maps to "true"; any other value maps to
            // "false".
            if (result != 0)
            {
                return "false";
            }
            return "true";
        }

        public override String GetSVGImageBase64Data()
        {

            IntPtr iEncodeContent = IntPtr.Zero;
            iEncodeContent = PPE640_GetSVGImageBase64Data(DEVICE_TYPE_ID.PPE640_DEVICE);
            // The SVG Base64 text is copied before the matching free call releases the native
            // buffer.
            String dataStr = Marshal.PtrToStringAnsi(iEncodeContent);

            PPE640_FreeSVGImageBase64Data(DEVICE_TYPE_ID.PPE640_DEVICE, iEncodeContent);

            return dataStr;
        }
    }
}
