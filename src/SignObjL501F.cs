/*
 * Connects the program's signing interface to a native signature-pad library through P/Invoke.
 * Every override forwards to a PPL501F_ export and always targets the PPL501F_DEVICE id. Most
 * overrides turn native results into strings, such as JSON arrays, "true"/"false", a saved file
 * path, or a numeric error code as text. Buffers returned by the library as pointers are copied
 * into managed strings and then handed back to the matching Free export. Two instance fields
 * remember the last ink and fingerprint encodings so that polling only reports changes. A static
 * field keeps the path of the last decode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace MireLio
{
    /// <summary>
    /// Implements SignObjInterface for one device type. Callers are expected to call InitialDevice
    /// first; none of the methods here check that the device was initialised.
    /// </summary>
    class SignObjL501F : SignObjInterface
    {
        /// <summary>
        /// Static, so it is shared by every instance. Decode sets it before the native decode runs,
        /// even if that decode fails, and GetDecodeFilePath returns it. It is null until Decode has
        /// been called once.
        /// </summary>
        static private string g_decodeFilePath;

        /// <summary>
        /// Holds the last ink encoding that GetInks reported. A new INK event is emitted only when
        /// the current encoding differs from this value, and Clear does not reset it.
        /// </summary>
        string lastEncodeContent = "";
        /// <summary>
        /// Plays the same role as lastEncodeContent for GetFingerPrintImage, which uses it to
        /// suppress repeated FP events.
        /// </summary>
        string lastFPEncodeContent = "";

        /// <summary>
        /// Returns a bool from the native side. The x and y arguments position the signing canvas
        /// inside hWnd, and the last two set its size.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_InitialDevice", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool PPL501F_InitialDevice(DEVICE_TYPE_ID deviceID, IntPtr hWnd, int x, int y, int ulCanvasWidth, int ulCanvasHeight);

        /// <summary>
        /// Returns a pointer-sized result. UninitialDevice treats IntPtr.Zero as success.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_UnInitialDevice", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern IntPtr PPL501F_UnInitialDevice(DEVICE_TYPE_ID deviceID);

        /// <summary>
        /// This is the first of three imports that bind the same native export,
        /// PPL501F_getDeviceInfo, with different marshalling for the output argument. This one
        /// reads it as a raw pointer-sized integer and is used for status, battery and
        /// driver-version queries.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_getDeviceInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_getDeviceInfo(DEVICE_TYPE_ID deviceID, int nIndex, out IntPtr lpOutput);

        /// <summary>
        /// Uses the same export, but the output is marshalled into a tagPPAXIS struct.
        /// GetDeviceInfo uses it for the axis-range queries.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_getDeviceInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_getDeviceInfoPPAXIS(DEVICE_TYPE_ID deviceID, int nIndex, out tagPPAXIS lpOutput);

        /// <summary>
        /// Uses the same export again, this time writing text into a caller-sized StringBuilder.
        /// GetDeviceInfo passes 256-character buffers for the vendor and product queries.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_getDeviceInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_getDeviceInfoString(DEVICE_TYPE_ID deviceID, int nIndex, StringBuilder lpOutput);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetHWPadID", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_GetHWPadID(DEVICE_TYPE_ID deviceID, StringBuilder padID);

        /// <summary>
        /// Takes the buffer together with its capacity, and reports the ID length back through
        /// idLen. PenID ignores that length and relies on the buffer text.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetHWPenID", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_GetHWPenID(DEVICE_TYPE_ID deviceID, StringBuilder buffer, uint bufferLen, ref uint idLen);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetHWVersionID", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_GetHWVersionID(DEVICE_TYPE_ID deviceID, StringBuilder version);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetTotalPacketsNumber", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_GetTotalPacketsNumber(DEVICE_TYPE_ID deviceID);

        /// <summary>
        /// Fills the struct passed by ref. GetPointer passes the packet index in the struct's btn
        /// field before the call.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_getPackets", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_getPackets(DEVICE_TYPE_ID deviceID, ref tagPACKETS InputReport);

        /// <summary>
        /// Uses CharSet.Unicode, so the StringBuilder path is marshalled as UTF-16. This import and
        /// the other Unicode ones are the calls that take file paths.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_SaveDrawingImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_SaveDrawingImage(DEVICE_TYPE_ID deviceID, uint ulFormat, StringBuilder ImageName, int dpi);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_Clear", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_Clear(DEVICE_TYPE_ID deviceID);

        /// <summary>
        /// Returns a native buffer that must be released with PPL501F_PacketsBase64EncodeFree after
        /// it has been copied into a managed string.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_PacketsBase64Encode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern IntPtr PPL501F_PacketsBase64Encode(DEVICE_TYPE_ID deviceID, int ulFormat);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_PacketsBase64EncodeFree", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void PPL501F_PacketsBase64EncodeFree(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        /// <summary>
        /// Decodes EncodeStr and writes the output to SaveFileStr. Decode follows this call by
        /// reading the decoded packets with the two imports below.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_Base64Decode", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_Base64Decode(DEVICE_TYPE_ID deviceID, uint ulFormat, StringBuilder EncodeStr, StringBuilder SaveFileStr);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetTotalDecodePacketsNumber", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID deviceID);

        /// <summary>
        /// Returns one integer field of decoded packet lIndex per call, selected by
        /// lGetInkDataType. Decode calls it three times per packet.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetDecodePacketsData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_GetDecodePacketsData(DEVICE_TYPE_ID deviceID, int lIndex, int lGetInkDataType);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_SetPenColor", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_SetPenColor(DEVICE_TYPE_ID deviceID, uint ulR, uint ulG, uint ulB);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_SetPenStyle", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_SetPenStyle(DEVICE_TYPE_ID deviceID, uint ulPenID);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_SetPenWidth", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_SetPenWidth(DEVICE_TYPE_ID deviceID, uint ulWidth);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_ReadDeviceData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_ReadDeviceData(DEVICE_TYPE_ID deviceID, StringBuilder CertPathOut, int nIndex);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_SaveDeviceData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_SaveDeviceData(DEVICE_TYPE_ID deviceID, StringBuilder CertPath, int nIndex);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_ClearDeviceData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_ClearDeviceData(DEVICE_TYPE_ID deviceID, int index);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_SetSaveCenterImageClip", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_SetSaveCenterImageClip(DEVICE_TYPE_ID deviceID, int bClipBlank, uint ulHorMargin, uint ulVerMargin);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_AboutBox", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void PPL501F_AboutBox();

        /// <summary>
        /// Returns a native ANSI string for ink point lIndex. Each string must be released with
        /// PPL501F_FreeInkPointTime.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetInkPointTime", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern IntPtr PPL501F_GetInkPointTime(DEVICE_TYPE_ID deviceID, int lIndex);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_FreeInkPointTime", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void PPL501F_FreeInkPointTime(DEVICE_TYPE_ID deviceID, IntPtr pTimeString);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetDeviceConfirmOrCancelKeyStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_SaveDrawingVideo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_SaveDrawingVideo(DEVICE_TYPE_ID deviceID, int nVideoEncodingFormat, int nVideoFPSIndex, StringBuilder strVideoOutputFilePath);

        /// <summary>
        /// Returns a native buffer that has to be released with PPL501F_FreeDrawingVideoBase64Data.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetDrawingVideoBase64Data", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern IntPtr PPL501F_GetDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID); 

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_FreeDrawingVideoBase64Data", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void PPL501F_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_EnableSaveVideoData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_EnableSaveVideoData(DEVICE_TYPE_ID deviceID, bool bEnable);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_JS_SetDisplayedFPImageAt", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int PPL501F_JS_SetDisplayedFPImageAt(DEVICE_TYPE_ID deviceID, int lCanvasWidth, int lCanvasHeight, int lFPLeft, int lFPTop, int lFPWidth, int lFPHeight);

        /// <summary>
        /// Returns a native buffer that has to be released with PPL501F_FreeFPImageBase64Data. When
        /// bFPImageOnly is true, only the fingerprint image is requested.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetFPImageBase64Data", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern IntPtr PPL501F_GetFPImageBase64Data(DEVICE_TYPE_ID deviceID, int nImageType, bool bFPImageOnly);
    
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_FreeFPImageBase64Data", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void PPL501F_FreeFPImageBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        /// <summary>
        /// Returns a native buffer that has to be released with PPL501F_FreeSVGImageBase64Data.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_GetSVGImageBase64Data", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern IntPtr PPL501F_GetSVGImageBase64Data(DEVICE_TYPE_ID deviceID);

        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL501F_FreeSVGImageBase64Data", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void PPL501F_FreeSVGImageBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        /// <summary>
        /// Casts the caller's id to DEVICE_TYPE_ID for this call only; every later call uses
        /// PPL501F_DEVICE. The canvas is always placed at 0,0 inside hWnd with the given width and
        /// height.
        /// </summary>
        public override bool InitialDevice(int id, IntPtr hWnd, int width, int height)
        {
            return PPL501F_InitialDevice((DEVICE_TYPE_ID)id, hWnd, 0, 0, width, height);
        }

        /// <summary>
        /// Reports a device as valid only when the HW_GET_STATUS query writes 0 into stateId. The
        /// call's own int return value is not checked.
        /// </summary>
        public override bool IsValid()
        {
            IntPtr stateId;
            PPL501F_getDeviceInfo(DEVICE_TYPE_ID.PPL501F_DEVICE, HW_GET_STATUS, out stateId);
            if (0 == stateId.ToInt32())
            {
                return true;
            }
            return false;
        }

        public override bool UninitialDevice()
        {
            // Any non-zero pointer from the native uninitialise counts as failure.
            if (PPL501F_UnInitialDevice(DEVICE_TYPE_ID.PPL501F_DEVICE) != IntPtr.Zero)
            {
                return false;
            }
            return true;
        }

        public override void Clear()
        {
            PPL501F_Clear(DEVICE_TYPE_ID.PPL501F_DEVICE);
        }

        public override int GetSize()
        {
            return PPL501F_GetTotalPacketsNumber(DEVICE_TYPE_ID.PPL501F_DEVICE);
        }

        /// <summary>
        /// Reads every recorded packet and serialises the points as a JSON array of Ink. Packets
        /// whose native read fails are skipped. A count of zero or less gives "[]". If an exception
        /// is thrown, the method returns the initial empty string instead of a JSON array.
        /// </summary>
        public override string GetPointer()
        {
            List<Ink> pointerList = new List<Ink>();
            int numPackets = GetSize();
            string json = "";
            try
            {
                for (int i = 0; i < numPackets; ++i)
                {
                    tagPACKETS inputPacket = new tagPACKETS();
                    // Packs the loop index into btn, which is how getPackets receives the packet
                    // index.
                    inputPacket.btn = i;
                    int ret = PPL501F_getPackets(DEVICE_TYPE_ID.PPL501F_DEVICE, ref inputPacket);
                    // Fetches the timestamp before checking ret, so the string is retrieved for
                    // every index, and it is freed below whether or not the packet was used.
                    IntPtr pTimeString = PPL501F_GetInkPointTime(DEVICE_TYPE_ID.PPL501F_DEVICE, i);
                    if (ret == 0)
                    {
                        Ink p = new Ink();
                        p.pressure = inputPacket.Press;
                        p.x = inputPacket.X;
                        p.y = inputPacket.Y;
                        p.bStrokeEnd = inputPacket.bStrokeEnd;
                        // PtrToStringAnsi copies the native text into a managed string. The copy
                        // has to happen before PPL501F_FreeInkPointTime releases the buffer.
                        p.Time = Marshal.PtrToStringAnsi(pTimeString);
                        pointerList.Add(p);
                    } 
                    PPL501F_FreeInkPointTime(DEVICE_TYPE_ID.PPL501F_DEVICE, pTimeString);
                }
                json = JsonConvert.SerializeObject(pointerList);
                pointerList.Clear();
            }
            catch (Exception){
            }
            return json;
        }

        /// <summary>
        /// Casts to uint without a range check, so a negative width reaches the library as a large
        /// unsigned value. SetPenStyle and SetPenColor cast the same way.
        /// </summary>
        public override void SetPenWidth(int width)
        {
            PPL501F_SetPenWidth(DEVICE_TYPE_ID.PPL501F_DEVICE, (uint)width);
        }

        public override void SetPenStyle(int style)
        {
            PPL501F_SetPenStyle(DEVICE_TYPE_ID.PPL501F_DEVICE, (uint)style);
        }

        public override void SetPenColor(int R, int G, int B)
        {
            PPL501F_SetPenColor(DEVICE_TYPE_ID.PPL501F_DEVICE, (uint)R, (uint)G, (uint)B);
        }

        /// <summary>
        /// Resolves the target path the same way SaveDrawImage, ReadDeviceData, SaveDrawVideo and
        /// SaveFPImage do. On a native return of 0 it returns the resolved path; otherwise it
        /// returns the return code as decimal text, so callers must tell a path from a number. The
        /// path must not be null because its Length is read first.
        /// </summary>
        public override string SaveDeviceData(string path, int index)
        {
            StringBuilder myPath = new StringBuilder();
            // Takes at most the first two characters, so short paths such as "" or "a" do not
            // throw.
            string pre_path = path.Substring(0, Math.Min(path.Length, 2));
            // A path is used as given if it contains ":\" anywhere or starts with "\\". Otherwise
            // it is joined to the user's Personal folder, so "sig.dat" becomes
            // "<Personal>\sig.dat".
            if ((path.Contains(":\\"))
                || pre_path.CompareTo(@"\\") == 0)
            {
                myPath.Append(path);
            }
            else
            {
                myPath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);
            }
            int ret = PPL501F_SaveDeviceData(DEVICE_TYPE_ID.PPL501F_DEVICE, myPath, index);
            if (ret == 0)
            {
                return myPath.ToString();
            }
            return ret.ToString();
        }

        /// <summary>
        /// Uses the same path resolution and return convention as SaveDeviceData. The StringBuilder
        /// is passed as the native CertPathOut argument, and its contents after the call are what
        /// gets returned on success.
        /// </summary>
        public override string ReadDeviceData(string path, int index)
        {
            StringBuilder myPath = new StringBuilder();
            string pre_path = path.Substring(0, Math.Min(path.Length, 2));
            if ((path.Contains(":\\"))
                || pre_path.CompareTo(@"\\") == 0)
            {
                myPath.Append(path);
            }
            else
            {
                myPath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);
            }
            int ret = PPL501F_ReadDeviceData(DEVICE_TYPE_ID.PPL501F_DEVICE, myPath, index);
            if (ret == 0)
            {
                return myPath.ToString();
            }
            return ret.ToString();
        }

        /// <summary>
        /// Returns the native result code as text, including "0" on success.
        /// </summary>
        public override string ClearDeviceData(int index)
        {
            int ret = PPL501F_ClearDeviceData(DEVICE_TYPE_ID.PPL501F_DEVICE, index);
            return ret.ToString();
        }

        /// <summary>
        /// Copies the native encoding into a managed string and then frees the native buffer. The
        /// order matters, because reading after the free would use released memory.
        /// </summary>
        public override string Encode(int type)
        {
            IntPtr strPtr = PPL501F_PacketsBase64Encode(DEVICE_TYPE_ID.PPL501F_DEVICE, type);
            string encodeString = Marshal.PtrToStringAnsi(strPtr);
            PPL501F_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPL501F_DEVICE, strPtr);
            return encodeString;
        }

        /// <summary>
        /// Unlike the other path-taking methods, always joins path to the Personal folder without
        /// checking whether it is absolute. The return value of the native decode is ignored. Only
        /// type 6 produces a result: a JSON array of NoPressureInk built from the decoded packets.
        /// Every other type returns null after the decode has still run.
        /// </summary>
        public override string Decode(int type, string encodeString, string path)
        {
            StringBuilder encode = new StringBuilder(encodeString);
            StringBuilder saveFilePath = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);
            // The path is recorded before decoding, so GetDecodeFilePath reflects this call even
            // if the native decode fails.
            g_decodeFilePath = saveFilePath.ToString();
            PPL501F_Base64Decode(DEVICE_TYPE_ID.PPL501F_DEVICE, (uint)type, encode, saveFilePath);

            if (type == 6)
            {
                string json = "";
                List<NoPressureInk> inkList = new List<NoPressureInk>();
                int numPackets = PPL501F_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID.PPL501F_DEVICE);
                try
                {
                    for (int i = 0; i < numPackets; ++i)
                    {
                        // The three selectors 1, 2 and 3 are read into x, y and the stroke-end
                        // flag for packet i. A non-zero third value marks the end of a stroke.
                        int x = PPL501F_GetDecodePacketsData(DEVICE_TYPE_ID.PPL501F_DEVICE, i, 1);
                        int y = PPL501F_GetDecodePacketsData(DEVICE_TYPE_ID.PPL501F_DEVICE, i, 2);
                        int b = PPL501F_GetDecodePacketsData(DEVICE_TYPE_ID.PPL501F_DEVICE, i, 3);
                        NoPressureInk p = new NoPressureInk();
                        p.x = x;
                        p.y = y;
                        p.bStrokeEnd = b != 0 ? true : false;
                        inkList.Add(p);
                    }
                    json = JsonConvert.SerializeObject(inkList);
                    inkList.Clear();
                }
                catch (Exception)
                {
                }
                // Returns an empty string if serialisation or a native call threw, and "[]" when
                // no packets were decoded.
                return json;
            }
            else
            {
                return null;
            }
        }

        public override String GetDecodeFilePath()
        {
            return g_decodeFilePath;
        }

        public override void About()
        {
            PPL501F_AboutBox();
        }

        /// <summary>
        /// Dispatches on the HW_GET_* code and formats each answer as a string. Codes that match no
        /// branch return null.
        /// </summary>
        public override string GetDeviceInfo(int type)
        {
            if (type == HW_GET_STATUS) /// check connection state
            {
                IntPtr stateId;
                PPL501F_getDeviceInfo(DEVICE_TYPE_ID.PPL501F_DEVICE, type, out stateId);
                if (0 == stateId.ToInt32())
                {
                    return "true";
                }
                return "false";
                
            }
            else if (type == HW_GET_AXIS_X) /// get x range
            {
                tagPPAXIS xRange;
                PPL501F_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPL501F_DEVICE, type, out xRange);
                StringBuilder builder = new StringBuilder();
                // Formats the range as "min,max", for example "0,4095" when axMin is 0 and axMax
                // is 4095.
                builder.AppendFormat("{0},{1}", xRange.axMin, xRange.axMax);
                return builder.ToString();

            }
            else if (type == HW_GET_AXIS_Y) /// y range
            {
                tagPPAXIS yRange;
                PPL501F_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPL501F_DEVICE, type, out yRange);
                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("{0},{1}", yRange.axMin, yRange.axMax);
                return builder.ToString();
            }
            else if (type == HW_GET_PRESSURE) /// get battery level
            {
                IntPtr batteryLevel;
                PPL501F_getDeviceInfo(DEVICE_TYPE_ID.PPL501F_DEVICE, type, out batteryLevel);
                StringBuilder builder = new StringBuilder();
                // Returns a pair whose first part is always 0, followed by the value the native
                // query wrote, for example "0,80".
                builder.AppendFormat("{0},{1}", 0, batteryLevel.ToInt32());
                return builder.ToString();
            }
            else if(type == HW_GET_VENDOR) /// get firmware id
            {
                StringBuilder firmWareID = new StringBuilder(256);
                PPL501F_getDeviceInfoString(DEVICE_TYPE_ID.PPL501F_DEVICE, type, firmWareID);
                return firmWareID.ToString();
            }
            else if(type == HW_GET_PRODUCT) /// get com port
            {
                StringBuilder comPort = new StringBuilder(256);
                PPL501F_getDeviceInfoString(DEVICE_TYPE_ID.PPL501F_DEVICE, type, comPort);
                return comPort.ToString();
            }
            else if(type == HW_GET_DRV_VER) /// get driver version
            {
                IntPtr driverVersion;
                PPL501F_getDeviceInfo(DEVICE_TYPE_ID.PPL501F_DEVICE, type, out driverVersion);
                StringBuilder builder = new StringBuilder();
                int version = driverVersion.ToInt32();
                // The high 16 bits print first and the low 16 bits second. For example, 0x00020005
                // gives high 2 and low 5, which prints "2.5".
                builder.AppendFormat("{1}.{0}", version & 0xFFFF, (version >> 16) & 0xFFFF);
                return builder.ToString();
            }
            else if (type == HW_CLOSE)// check signal
            {
                IntPtr stateId;
                int nVal = -1;
                // Queries info index -1 rather than the HW_CLOSE code, then clears the canvas. It
                // returns the raw pointer value as decimal text.
                PPL501F_getDeviceInfo(DEVICE_TYPE_ID.PPL501F_DEVICE, nVal, out stateId);
                PPL501F_Clear(DEVICE_TYPE_ID.PPL501F_DEVICE);
                return stateId.ToString();
            }
            return null;
        }

        /// <summary>
        /// Negative sizes leave the clip setting unchanged. Passing 0,0 turns blank clipping off.
        /// Any other pair turns it on with width as the horizontal margin and height as the
        /// vertical margin, so SetClip(10, 0) sends clip 1 with margins 10 and 0.
        /// </summary>
        public override void SetClip(int width, int height)
        {
            if (width < 0 || height < 0)
            {
                return;
            }
            int clip = Convert.ToInt32(true);
            if (width == 0 && height == 0)
            {
                clip = Convert.ToInt32(false);
            }
            PPL501F_SetSaveCenterImageClip(DEVICE_TYPE_ID.PPL501F_DEVICE, clip, (uint)width, (uint)height);
        }

        /// <summary>
        /// Uses the shared path resolution and returns either the saved path or the native error
        /// code as text. The type argument is passed to the library unchanged as the image format.
        /// </summary>
        public override string SaveDrawImage(int type, int dpi, string path)
        {
            StringBuilder myPath = new StringBuilder();
            string pre_path = path.Substring(0, Math.Min(path.Length, 2));
            if ((path.Contains(":\\"))
                || pre_path.CompareTo(@"\\") == 0)
            {
                myPath.Append(path);
            }
            else
            {
                myPath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);
            }
            int ret = PPL501F_SaveDrawingImage(DEVICE_TYPE_ID.PPL501F_DEVICE, (uint)type, myPath, dpi);
            if (ret == 0)
            {
                return myPath.ToString();
            }
            return ret.ToString();
        }

        /// <summary>
        /// Polls the current ink encoding using the fixed format 3 and returns a JSON array of
        /// PPSignEvent. The array holds one INK event when the encoding changed since the last
        /// report, and is empty otherwise. A null native pointer also yields "[]".
        /// </summary>
        public override string GetInks()
        {
            List<PPSignEvent> eventList = new List<PPSignEvent>();

            DebugWriter.WriteLog("GetInks() : enter...");
            try
            {
                IntPtr encodedContent = IntPtr.Zero;
                encodedContent = PPL501F_PacketsBase64Encode(DEVICE_TYPE_ID.PPL501F_DEVICE, 3);
                // The native string is converted twice, once for the comparison and once for
                // storage. Both copies are taken before the buffer is freed below.
                if (encodedContent != IntPtr.Zero && !Marshal.PtrToStringAnsi(encodedContent).Equals(lastEncodeContent))
                {
                    lastEncodeContent = Marshal.PtrToStringAnsi(encodedContent);
                    PPSignEvent ei = new PPSignEvent();
                    ei.type = EventType.INK;
                    ei.base64Image = lastEncodeContent;
                    ei.base64ImageLength = lastEncodeContent.Length;
                    eventList.Add(ei);
                    DebugWriter.WriteLog("GetInks() : lastEncodeContent length = " + lastEncodeContent.Length.ToString());
                }
                // Frees the buffer only when the library returned one, whether or not an event was
                // produced.
                if (encodedContent != IntPtr.Zero)
                {
                    PPL501F_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPL501F_DEVICE, encodedContent);
                }
            }
            catch (Exception)
            {
                // The serialised result here is discarded. After an exception, the method still
                // falls through and returns whatever events had been collected.
                JsonConvert.SerializeObject(eventList);
            }
            DebugWriter.WriteLog("GetInks() : eventList count = " + eventList.Count.ToString());           
            string json = JsonConvert.SerializeObject(eventList);
            eventList.Clear();
            return json;
        }

        /// <summary>
        /// Passes a default-capacity StringBuilder and truncates the result to
        /// PPL501F_SIGN_API_VERSION_LENGTH characters. Shorter text is returned whole.
        /// </summary>
        public override string VersionID()
        {
            StringBuilder version = new StringBuilder();
            PPL501F_GetHWVersionID(DEVICE_TYPE_ID.PPL501F_DEVICE, version);
            return version.ToString().Substring(0, Math.Min(version.Length, PPL501F_SIGN_API_VERSION_LENGTH));
        }

        /// <summary>
        /// Sizes the buffer to PPL501F_SIGN_API_ID_BUFFER_LENGTH and passes that same value as its
        /// capacity. The reported penLength is not used.
        /// </summary>
        public override string PenID()
        {
            uint penLength = 0;
            StringBuilder penID = new StringBuilder(PPL501F_SIGN_API_ID_BUFFER_LENGTH);
            PPL501F_GetHWPenID(DEVICE_TYPE_ID.PPL501F_DEVICE, penID, PPL501F_SIGN_API_ID_BUFFER_LENGTH, ref penLength);
            return penID.ToString();
        }

        public override string PadID()
        {
            // Allocates one extra character beyond the pad ID length, then trims the text back to
            // at most PPL501F_SIGN_API_PAD_ID_LENGTH characters.
            StringBuilder padID = new StringBuilder(PPL501F_SIGN_API_PAD_ID_LENGTH + 1);
            PPL501F_GetHWPadID(DEVICE_TYPE_ID.PPL501F_DEVICE, padID);
            return padID.ToString().Substring(0, Math.Min(padID.Length, PPL501F_SIGN_API_PAD_ID_LENGTH));
        }

        /// <summary>
        /// Returns the native key status unchanged after logging it, so any interpretation of the
        /// value is left to the caller.
        /// </summary>
        public override int GetDeviceConfirmOrCancelKeyStatus()
        {
            int nKeyStatus = PPL501F_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID.PPL501F_DEVICE);
            DebugWriter.WriteLog("GetDeviceConfirmOrCancelKeyStatus() : nKeyStatus = " + nKeyStatus.ToString());
            return nKeyStatus;
        }

        #region Drawing Video Interface

        /// <summary>
        /// Uses the shared path resolution and the path-or-error-code return. The type and fpsIndex
        /// values are forwarded to the library as the encoding format and frame-rate index.
        /// </summary>
        public override string SaveDrawVideo(int type, int fpsIndex, string path)
        {
            StringBuilder myPath = new StringBuilder();
            string pre_path = path.Substring(0, Math.Min(path.Length, 2));
            if ((path.Contains(":\\"))
                || pre_path.CompareTo(@"\\") == 0)
            {
                myPath.Append(path);
            }
            else
            {
                myPath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);
            }
            int ret = PPL501F_SaveDrawingVideo(DEVICE_TYPE_ID.PPL501F_DEVICE, type, fpsIndex, myPath);
            if (ret == 0)
            {
                return myPath.ToString();
            }
            return ret.ToString();
        }

        /// <summary>
        /// Unlike GetInks, does no change detection. Every call that gets a non-null buffer returns
        /// one event, tagged EventType.INK, carrying the video data.
        /// </summary>
        public override string GetDrawingVideoBase64Data()
        {
            List<PPSignEvent> eventList = new List<PPSignEvent>();

            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : enter...");
            try
            {
                IntPtr encodedContent = IntPtr.Zero;

                encodedContent = PPL501F_GetDrawingVideoBase64Data(DEVICE_TYPE_ID.PPL501F_DEVICE);
                if(encodedContent != IntPtr.Zero)
                {
                    string encodeContent = Marshal.PtrToStringAnsi(encodedContent);

                    PPSignEvent ei = new PPSignEvent();
                    ei.type = EventType.INK;
                    ei.base64Image = encodeContent;
                    ei.base64ImageLength = encodeContent.Length;
                    eventList.Add(ei);

                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : data size = " + encodeContent.Length.ToString());
                }
                else
                {
                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : iEncodeContent==IntPtr.Zero !");
                }

                if (encodedContent != IntPtr.Zero)
                {
                    PPL501F_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID.PPL501F_DEVICE, encodedContent);
                }
            }
            catch (Exception)
            {
                JsonConvert.SerializeObject(eventList);
            }
            
            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : eventList count = " + eventList.Count.ToString());
            
            string json = JsonConvert.SerializeObject(eventList);
            eventList.Clear();
            return json;
        }

        /// <summary>
        /// Maps a native result of 0 to "true" and any other code to "false", so the specific error
        /// code is lost.
        /// </summary>
        public override string EnableSaveVideoData(bool bEnable)
        {
            int nRet = PPL501F_EnableSaveVideoData(DEVICE_TYPE_ID.PPL501F_DEVICE, bEnable);
            if(nRet == 0)
            { 
                return "true"; 
            }
            else
            {
                return "false";
            }
        }

        #endregion

        #region Set Saved Displayed Fingerprint Image API Entry

        /// <summary>
        /// Forwards the canvas size and fingerprint rectangle unchanged. It reports native result 0
        /// as "true" and anything else as "false".
        /// </summary>
        public override string SetDisplayedFPImageAt(int nCanvasWidth, int nCanvasHeight, int nLeft, int nTop, int nWidth, int nHeight)
        {
            int nRet = PPL501F_JS_SetDisplayedFPImageAt(DEVICE_TYPE_ID.PPL501F_DEVICE, nCanvasWidth, nCanvasHeight, nLeft, nTop, nWidth, nHeight);
            if (nRet == 0)
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }
        #endregion


        #region Get Real Time Fingerprint Image API Entry
        /// <summary>
        /// Follows the same pattern as GetInks, but with fingerprint data. It requests image type 3
        /// and deduplicates against lastFPEncodeContent. When the data changed, it emits one event
        /// tagged EventType.FP.
        /// </summary>
        public override string GetFingerPrintImage(bool bFPImageOnly)
        {
            List<PPSignEvent> eventList = new List<PPSignEvent>();

            DebugWriter.WriteLog("GetFingerPrintImage() : enter...");
            try
            {
                IntPtr encodedContent = IntPtr.Zero;
                encodedContent = PPL501F_GetFPImageBase64Data(DEVICE_TYPE_ID.PPL501F_DEVICE, 3, bFPImageOnly);
                if (encodedContent != IntPtr.Zero && !Marshal.PtrToStringAnsi(encodedContent).Equals(lastFPEncodeContent))
                {
                    lastFPEncodeContent = Marshal.PtrToStringAnsi(encodedContent);
                    PPSignEvent ei = new PPSignEvent();
                    ei.type = EventType.FP;
                    ei.base64Image = lastFPEncodeContent;
                    ei.base64ImageLength = lastFPEncodeContent.Length;
                    eventList.Add(ei);
                    DebugWriter.WriteLog("GetInks() : lastFPEncodeContent length = " + lastFPEncodeContent.Length.ToString());
                }
                if (encodedContent != IntPtr.Zero)
                {
                    PPL501F_FreeFPImageBase64Data(DEVICE_TYPE_ID.PPL501F_DEVICE, encodedContent);
                }
            }
            catch (Exception)
            {
                JsonConvert.SerializeObject(eventList);
            }
            DebugWriter.WriteLog("GetInks() : eventList count = " + eventList.Count.ToString());
            string json = JsonConvert.SerializeObject(eventList);
            eventList.Clear();
            return json;
        }
        #endregion


        #region Save Fingerprint Image API Entry

        /// <summary>
        /// Fetches the fingerprint image alone as base64 in the requested type, then has the
        /// library decode it into the resolved file path using that same type. It returns the path
        /// on success or the decode's error code as text. It returns a fixed message when no image
        /// data came back.
        /// </summary>
        public override string SaveFPImage(int type, int dpi, string path)
        {
            StringBuilder myPath = new StringBuilder();
            string pre_path = path.Substring(0, Math.Min(path.Length, 2));
            if ((path.Contains(":\\"))
                || pre_path.CompareTo(@"\\") == 0)
            {
                myPath.Append(path);
            }
            else
            {
                myPath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + path);
            }

            IntPtr encodedContent = IntPtr.Zero;
            encodedContent = PPL501F_GetFPImageBase64Data(DEVICE_TYPE_ID.PPL501F_DEVICE, type, true);
            if(encodedContent != IntPtr.Zero)
            {
                StringBuilder encodeString = new StringBuilder(Marshal.PtrToStringAnsi(encodedContent));
                int ret = PPL501F_Base64Decode(DEVICE_TYPE_ID.PPL501F_DEVICE, (uint)type, encodeString, myPath);

                // Frees the native buffer only after Base64Decode has run. The managed
                // StringBuilder already holds its own copy of the text.
                PPL501F_FreeFPImageBase64Data(DEVICE_TYPE_ID.PPL501F_DEVICE, encodedContent);

                if (ret == 0)
                {
                    return myPath.ToString();
                }
                return ret.ToString();
            }

            return "Failed to get FingerPrint image base64 data !";
        }
        #endregion

        #region Get SVG API Entry

        /// <summary>
        /// Copies and frees the SVG buffer without checking for IntPtr.Zero. For a zero pointer,
        /// PtrToStringAnsi returns null, so the caller receives null.
        /// </summary>
        public override string GetSVGImageBase64Data()
        {
            IntPtr encodedSVGStr = PPL501F_GetSVGImageBase64Data(DEVICE_TYPE_ID.PPL501F_DEVICE);
            string encodeSVGString = Marshal.PtrToStringAnsi(encodedSVGStr);
            PPL501F_FreeSVGImageBase64Data(DEVICE_TYPE_ID.PPL501F_DEVICE, encodedSVGStr);
            return encodeSVGString;
        }
        #endregion

    }
}
