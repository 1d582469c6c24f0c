/*
 * Wraps the native PPSignToolSDK signing-pad library for the PPL401F device behind
 * SignObjInterface overrides, turning native status codes, pointers and text buffers into strings,
 * JSON and booleans for callers. Apart from InitialDevice, which takes the device ID from its
 * caller, and About, which needs none, every method addresses the fixed PPL401F_DEVICE ID. Native
 * strings returned as pointers are copied with Marshal.PtrToStringAnsi before the matching native
 * free function is called, so that order must be kept. Ink, video and fingerprint data are
 * returned as JSON lists of events; two instance fields suppress repeat ink and fingerprint events
 * between polls, and a static field carries the last decode path to GetDecodeFilePath.
 */
using System;
using System.Text;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Newtonsoft.Json;

namespace MireLio
{
    /// <summary>
    /// Each override is a thin adapter over one or a few native calls; the code treats a native
    /// return of 0 as success, which is why several methods map 0 to "true" and anything else to
    /// "false" or to the code itself as text.
    /// </summary>
    class SignObjL401F : SignObjInterface
    {

        #region Description of the DLL function call

        //初始化
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_InitialDevice", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PPL401F_InitialDevice(DEVICE_TYPE_ID deviceID, IntPtr hWnd, int x, int y, int ulCanvasWidth, int ulCanvasHeight);

        //反初始化
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_UnInitialDevice", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL401F_UnInitialDevice(DEVICE_TYPE_ID deviceID);

        //获取是否插入签批板
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_getDeviceInfo", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]  
        public static extern int PPL401F_getDeviceInfo(DEVICE_TYPE_ID deviceID, int nIndex, out IntPtr lpOutput);

        //获取设备兼容X,Y坐标
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_getDeviceInfo", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_getDeviceInfoPPAXIS(DEVICE_TYPE_ID deviceID, int nIndex, out tagPPAXIS lpOutput);

        //获得指定设备的信息
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_getDeviceInfo", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_getDeviceInfoString(DEVICE_TYPE_ID deviceID, int nIndex, StringBuilder lpOutput);

        //获得设备的PADID
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetHWPadID", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_GetHWPadID(DEVICE_TYPE_ID deviceID, StringBuilder padID);

        //获得设备笔的ID
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetHWPenID", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_GetHWPenID(DEVICE_TYPE_ID deviceID, StringBuilder buffer, uint bufferLen, ref uint idLen);

        //获得设备的VersionID
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetHWVersionID", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_GetHWVersionID(DEVICE_TYPE_ID deviceID, StringBuilder version);

        //获取输入报告的数量
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetTotalPacketsNumber", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_GetTotalPacketsNumber(DEVICE_TYPE_ID deviceID);

        //获得指定Index的数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_getPackets", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_getPackets(DEVICE_TYPE_ID deviceID, ref tagPACKETS InputReport);

        //保存签字或签章图片
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_SaveDrawingImage", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_SaveDrawingImage(DEVICE_TYPE_ID deviceID, uint ulFormat, StringBuilder ImageName, int dpi);

        //清除信息
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_Clear", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_Clear(DEVICE_TYPE_ID deviceID);

        //获取编码字符串
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_PacketsBase64Encode", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL401F_PacketsBase64Encode(DEVICE_TYPE_ID deviceID, int ulFormat);

        //释放编码信息分配的内存
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_PacketsBase64EncodeFree", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL401F_PacketsBase64EncodeFree(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        //保存图片文件(解码字符串)
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_Base64Decode", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_Base64Decode(DEVICE_TYPE_ID deviceID, uint ulFormat, StringBuilder EncodeStr, StringBuilder SaveFileStr);

        //获取解码文件的总数量（只有pdf文件才起作用，其他类型暂时返回0）
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetTotalDecodePacketsNumber", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID deviceID);

        //获取解码文件中签章或文档坐标数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetDecodePacketsData", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_GetDecodePacketsData(DEVICE_TYPE_ID deviceID, int lIndex, int lGetInkDataType);

        //设置笔迹颜色
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_SetPenColor", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_SetPenColor(DEVICE_TYPE_ID deviceID, uint ulR, uint ulG, uint ulB);

        //设置笔的类型
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_SetPenStyle", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_SetPenStyle(DEVICE_TYPE_ID deviceID, uint ulPenID);

        //设置笔迹宽度
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_SetPenWidth", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_SetPenWidth(DEVICE_TYPE_ID deviceID, uint ulWidth);

        //设置裁剪空白  
        //如果bClipBlank=1,需要将ulHorMargin和ulVerMargin都设置为0
        //如果ulHorMargin==0,Right和Left都裁剪至空白处
        //如果ulVerMargin==0,Top和Bottom都截剪至空白处

        //如果bClipBlank=0,是不裁剪
        //ulHorMargin和ulVerMargin = 0 等于裁剪至空白处
        //ulHorMargin和ulVerMargin = -1 会导致ulHorMargin和ulVerMargin还是设置前的大小
        //ulHorMargin和ulVerMargin = 具体的数值，根据相应的数值进行裁剪和留白
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_SetSaveCenterImageClip", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_SetSaveCenterImageClip(DEVICE_TYPE_ID deviceID, int bClipBlank, uint ulHorMargin, uint ulVerMargin);   

        //版本信息
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_AboutBox", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL401F_AboutBox();

        //获取当前点迹的点迹时间
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetInkPointTime", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL401F_GetInkPointTime(DEVICE_TYPE_ID deviceID, int lIndex);

        //释放点迹时间分配的内存
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_FreeInkPointTime", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL401F_FreeInkPointTime(DEVICE_TYPE_ID deviceID, IntPtr pTimeString);

        //获得绘制区域设置的确认或者取消的状态
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetDeviceConfirmOrCancelKeyStatus", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID deviceID);

        //保存录像文件
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_SaveDrawingVideo", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_SaveDrawingVideo(DEVICE_TYPE_ID deviceID, int nVideoEncodingFormat, int nVideoFPSIndex, StringBuilder strVideoOutputFilePath);

        //获取录像文件的BASE64编码数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetDrawingVideoBase64Data", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL401F_GetDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID);

        //释放录像文件的BASE64编码数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_FreeDrawingVideoBase64Data", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL401F_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        //设置是否保存录像数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_EnableSaveVideoData", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_EnableSaveVideoData(DEVICE_TYPE_ID deviceID, bool bEnable);

        //获取正在显示的指纹图像的点迹坐标
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_JS_SetDisplayedFPImageAt", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_JS_SetDisplayedFPImageAt(DEVICE_TYPE_ID deviceID, int lCanvasWidth, int lCanvasHeight, int lFPLeft, int lFPTop, int lFPWidth, int lFPHeight);

        // 获取BASE64编码格式的指纹图像数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetFPImageBase64Data", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL401F_GetFPImageBase64Data(DEVICE_TYPE_ID deviceID, int nImageType, bool bFPImageOnly);

        //释放BASE64编码格式的指纹图像数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_FreeFPImageBase64Data", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL401F_FreeFPImageBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        //获取BASE64编码格式的SVG图像数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetSVGImageBase64Data", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL401F_GetSVGImageBase64Data(DEVICE_TYPE_ID deviceID);

        //释放BASE64编码格式的SVG图像数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_FreeSVGImageBase64Data", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL401F_FreeSVGImageBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        //获取编BASE64编码格式的指纹特征数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_GetFPFeatureBase64Data", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPL401F_GetFPFeatureBase64Data(DEVICE_TYPE_ID deviceID);

        //释放编BASE64编码格式的指纹特征数据
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_FreeFPFeatureBase64Data", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPL401F_FreeFPFeatureBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);

        //发送字符串到签批设备进行显示
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPL401F_SendTextToDevice", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPL401F_SendTextToDevice(DEVICE_TYPE_ID deviceID, ref DisplayStringList displayStringList, byte cbR, byte cbG, byte cbB);

        #endregion

        /// <summary>
        /// Static, so the path set by Decode is shared by every instance of this class; it stays
        /// null until Decode first runs and is never reset.
        /// </summary>
        private static string g_decodeFilePath;

        /// <summary>
        /// Last ink Base64 text reported by GetInks. Because it starts empty, the first non-empty
        /// encoding is always reported, and an identical encoding on a later poll yields no event.
        /// </summary>
        private string lastEncodeContent = "";
        /// <summary>
        /// Plays the same role for GetFingerPrintImage: the previous fingerprint image text,
        /// compared on each poll so that an unchanged image is not reported twice.
        /// </summary>
        private string lastFPEncodeContent = "";

        public override bool InitialDevice(int id, IntPtr hWnd, int width, int height)
        {
            // The canvas always starts at 0,0 of the host window and spans width by height. The
            // int id is cast unchecked to DEVICE_TYPE_ID, while the other methods here always
            // address PPL401F_DEVICE.
            return PPL401F_InitialDevice((DEVICE_TYPE_ID)id, hWnd, 0, 0, width, height);
        }

        public override bool IsValid()
        {
            IntPtr intPtr;
            // The native return value is not used; the status is read from the pointer-sized out
            // value, and only 0 there makes IsValid return true.
            PPL401F_getDeviceInfo(DEVICE_TYPE_ID.PPL401F_DEVICE, HW_GET_STATUS, out intPtr);
            int status = intPtr.ToInt32();
            if (status == 0) return true;
            else return false;
        }

        public override bool UninitialDevice()
        {
            // The native call returns a pointer; a null pointer is treated as success and any
            // non-null value as failure.
            if (PPL401F_UnInitialDevice(DEVICE_TYPE_ID.PPL401F_DEVICE) != IntPtr.Zero) return false;
            return true;
        }

        public override void Clear()
        {
            // Clears the native drawing. The return code is not read. GetDeviceInfo's HW_CLOSE
            // branch also calls this.
            PPL401F_Clear(DEVICE_TYPE_ID.PPL401F_DEVICE);
        }

        public override int GetSize()
        {
            // Count of ink points held by the native side. GetPointer uses it as its loop bound,
            // so a value of 0 or less gives an empty JSON array.
            return PPL401F_GetTotalPacketsNumber(DEVICE_TYPE_ID.PPL401F_DEVICE);
        }

        public override string GetPointer()
        {
            // Builds a JSON array of every ink point with pressure, position, stroke-end flag and
            // timestamp, fetching each index from the native side one at a time. A point whose
            // packet read fails is skipped, so the array can be shorter than GetSize. If an
            // exception is thrown, json keeps its initial empty string and that is what callers
            // receive instead of "[]".
            List<Ink> inkList = new List<Ink>();

            int totalInkPoint = GetSize();

            string json = "";

            try
            {
                for (int i = 0; i < totalInkPoint; ++i)
                {
                    tagPACKETS packets = new tagPACKETS();
                    // The index is stored before the call because getPackets takes the struct by
                    // ref and fills that same struct with the point's data.
                    packets.btn = i;//对應的點迹的序號

                    int result = PPL401F_getPackets(DEVICE_TYPE_ID.PPL401F_DEVICE, ref packets);

                    // Fetched for every index, even when the packet read failed, and each one is
                    // released at the end of the iteration.
                    IntPtr time = PPL401F_GetInkPointTime(DEVICE_TYPE_ID.PPL401F_DEVICE, i);

                    if (result == 0)
                    {
                        Ink ink = new Ink();
                        ink.pressure = packets.Press;
                        ink.x = packets.X;
                        ink.y = packets.Y;
                        ink.bStrokeEnd = packets.bStrokeEnd;
                        // Copies the native timestamp text into a managed string now, before
                        // FreeInkPointTime releases it below.
                        ink.Time = Marshal.PtrToStringAnsi(time);
                        inkList.Add(ink);
                    }

                    // Runs on every iteration whether or not the point was kept, pairing each
                    // GetInkPointTime call with one free.
                    PPL401F_FreeInkPointTime(DEVICE_TYPE_ID.PPL401F_DEVICE, time);
                }

                json = JsonConvert.SerializeObject(inkList);
                // Serialization has already copied the data into json, so clearing the list does
                // not change the result.
                inkList.Clear();
            }
            catch (Exception)
            {

            }

            return json;
        }

        public override void SetPenWidth(int width)
        {
            // Forwarded as uint with no range check; the native return code is not read.
            PPL401F_SetPenWidth(DEVICE_TYPE_ID.PPL401F_DEVICE, (uint)width);
        }

        public override void SetPenStyle(int style)
        {
            // The style ID is passed through as uint; this class gives no meaning to particular
            // IDs.
            PPL401F_SetPenStyle(DEVICE_TYPE_ID.PPL401F_DEVICE, (uint)style);
        }

        public override string Encode(int type)
        {
            // Asks the native side to encode the current ink in the given format.
            IntPtr p = PPL401F_PacketsBase64Encode(DEVICE_TYPE_ID.PPL401F_DEVICE, type);
            // Copied before the free on the next line, after which the native buffer must not be
            // read; a null pointer yields a null string.
            string encode = Marshal.PtrToStringAnsi(p);
            PPL401F_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPL401F_DEVICE, p);

            return encode;
        }

        /// <summary>
        /// Decodes a Base64 string into a file under the user's Documents folder
        /// (SpecialFolder.Personal), always joining folder and path with a backslash, so path is
        /// treated as relative: "out\a.bin" becomes "&lt;Documents&gt;\out\a.bin". For type 6 it
        /// then returns the decoded points as a JSON array of x, y and stroke end; every other type
        /// returns null once the native call has run.
        /// </summary>
        public override string Decode(int type, string encodeString, string path)
        {
            StringBuilder sbEncodeString = new StringBuilder(encodeString);
            StringBuilder sbPath = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + path);
            // Stored before the native call, and the decode's return code is not consulted, so
            // GetDecodeFilePath returns the requested path whatever the outcome.
            g_decodeFilePath = sbPath.ToString();

            PPL401F_Base64Decode(DEVICE_TYPE_ID.PPL401F_DEVICE, (uint)type, sbEncodeString, sbPath);

            if (type == 6)
            {
                string json = "";
                List<NoPressureInk> noPressureInkList = new List<NoPressureInk>();
                // Number of decoded points the native side holds after the decode above; the loop
                // bound for reading them back.
                int pdfCount = PPL401F_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID.PPL401F_DEVICE);

                try
                {
                    for (int i = 0; i < pdfCount; ++i)
                    {
                        // Each point takes three native calls for the same index, with data type 1
                        // giving x, 2 giving y and 3 the stroke-end flag.
                        int getX = PPL401F_GetDecodePacketsData(DEVICE_TYPE_ID.PPL401F_DEVICE, i, 1);
                        int getY = PPL401F_GetDecodePacketsData(DEVICE_TYPE_ID.PPL401F_DEVICE, i, 2);
                        int getStrokeEnd = PPL401F_GetDecodePacketsData(DEVICE_TYPE_ID.PPL401F_DEVICE, i, 3);

                        NoPressureInk noPressureInk = new NoPressureInk();

                        noPressureInk.x = getX;
                        noPressureInk.y = getY;
                        // Any nonzero stroke-end value counts as true: 0 gives false, while 1 or
                        // -1 give true.
                        noPressureInk.bStrokeEnd = getStrokeEnd == 0 ? false : true;

                        noPressureInkList.Add(noPressureInk);
                    }

                    json = JsonConvert.SerializeObject(noPressureInkList);
                    noPressureInkList.Clear();
                }
                catch(Exception)
                {

                }

                // Empty string if serialization threw, "[]" if the count was 0 or less.
                return json;
            }

            return null;
        }

        public override string GetDecodeFilePath()
        {
            // Null until Decode has run, since the field is static and only Decode sets it.
            return g_decodeFilePath;
        }

        public override void About()
        {
            // Calls the SDK's about function, the one native call here that takes no device ID.
            PPL401F_AboutBox();
        }

        public override string GetDeviceInfo(int type)
        {
            // Each info index has its own output format: "true"/"false" for status, "min,max" for
            // axis ranges, "0,max" for pressure, plain text for vendor and product, "high.low" for
            // the driver version, and the pointer value as decimal text for HW_CLOSE. Any other
            // index returns null, and no branch reads the native call's return code.
            if (type == HW_GET_STATUS)
            {
                IntPtr pnStatus;
                PPL401F_getDeviceInfo(DEVICE_TYPE_ID.PPL401F_DEVICE, type, out pnStatus);

                int status = pnStatus.ToInt32();

                // Same test as IsValid, returned as text instead of a bool.
                return status == 0 ? "true" : "false";
            }
            else if (type == HW_GET_AXIS_X)
            {
                tagPPAXIS minMax;
                // Uses the import that marshals the same native entry point's out value as a
                // tagPPAXIS; axMin 0 and axMax 500, for instance, give "0,500".
                PPL401F_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPL401F_DEVICE, type, out minMax);

                StringBuilder minMaxStr = new StringBuilder();
                minMaxStr.AppendFormat("{0},{1}", minMax.axMin, minMax.axMax);
                return minMaxStr.ToString();
            }
            else if (type == HW_GET_AXIS_Y)
            {
                tagPPAXIS minMax;
                // Same as the X branch with the Y index.
                PPL401F_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPL401F_DEVICE, type, out minMax);

                StringBuilder minMaxStr = new StringBuilder();
                minMaxStr.AppendFormat("{0},{1}", minMax.axMin, minMax.axMax);
                return minMaxStr.ToString();
            }
            else if (type == HW_GET_PRESSURE)
            {
                IntPtr pressureLevels;
                PPL401F_getDeviceInfo(DEVICE_TYPE_ID.PPL401F_DEVICE, type, out pressureLevels);

                StringBuilder pressureLevelsStr = new StringBuilder();
                // The out pointer holds a level count, not an address; the lower bound is fixed at
                // 0, so 1024 levels give "0,1024".
                pressureLevelsStr.AppendFormat("{0},{1}", 0, pressureLevels.ToInt32());
                return pressureLevelsStr.ToString();
            }
            else if (type == HW_GET_VENDOR)
            {
                // 256-character buffer the native side writes into; ToString returns the text it
                // holds.
                StringBuilder fireWareVersion = new StringBuilder(256);
                PPL401F_getDeviceInfoString(DEVICE_TYPE_ID.PPL401F_DEVICE, type, fireWareVersion);
                return fireWareVersion.ToString();
            }
            else if (type == HW_GET_PRODUCT)
            {
                StringBuilder devStr = new StringBuilder(256);
                PPL401F_getDeviceInfoString(DEVICE_TYPE_ID.PPL401F_DEVICE, type, devStr);
                return devStr.ToString();
            }
            else if (type == HW_GET_DRV_VER)
            {
                IntPtr protocol;
                PPL401F_getDeviceInfo(DEVICE_TYPE_ID.PPL401F_DEVICE, type, out protocol);

                StringBuilder protocolStr = new StringBuilder();
                int protocolInt = protocol.ToInt32();
                // The value packs two 16-bit halves and the format places the high half first:
                // 0x00020005 gives "2.5".
                protocolStr.AppendFormat("{1}.{0}", (protocolInt & 0xFFFF), ((protocolInt >> 16) & 0xFFFF));
                return protocolStr.ToString();
            }
            else if (type == HW_CLOSE)
            {
                IntPtr pReserve = new IntPtr();
                int nIndex = -1;
                // Queried with index -1 rather than type; the out value is returned below as the
                // pointer's numeric text.
                PPL401F_getDeviceInfo(DEVICE_TYPE_ID.PPL401F_DEVICE, nIndex, out pReserve);

                //強制歸零所有圖像
                PPL401F_Clear(DEVICE_TYPE_ID.PPL401F_DEVICE);

                // IntPtr.ToString gives the numeric value, so a null pointer returns "0".
                return pReserve.ToString();
            }

            return null;
        }

        /// <summary>
        /// Sets the clipping used when images are saved: negative sizes return without any native
        /// call, (0,0) sends clip flag 0 with zero margins, and any other pair sends flag 1 with
        /// width as the horizontal and height as the vertical margin. Example: (20,10) sends
        /// 1,20,10; (0,5) sends 1,0,5.
        /// </summary>
        public override void SetClip(int width, int height)
        {
            // Negatives are rejected before the uint casts below, so the -1 value the native
            // comment describes cannot be passed from here.
            if (width < 0 || height < 0) return;

            int isClip = Convert.ToInt32(true);
            if (width == 0 && height == 0) isClip = Convert.ToInt32(false);

            PPL401F_SetSaveCenterImageClip(DEVICE_TYPE_ID.PPL401F_DEVICE,
                                           isClip,
                                           (uint)width,
                                           (uint)height);
        }

        /// <summary>
        /// Saves the drawn image in format type at dpi and returns either the full path written or
        /// the native error code as text, so callers tell the two apart by content. A path
        /// containing ":\" or starting with "\\" (drive or UNC) is kept as is; anything else goes
        /// under the Documents folder, so "sig.png" becomes "&lt;Documents&gt;\sig.png". An empty
        /// path resolves to the folder plus a trailing backslash, and a null path throws.
        /// </summary>
        public override string SaveDrawImage(int type, int dpi, string path)
        {
            StringBuilder pathSB = new StringBuilder();

            // Math.Min keeps Substring from throwing for paths shorter than two characters.
            string prefix = path.Substring(0, Math.Min(path.Length, 2));

            if (path.Contains(@":\") || prefix.CompareTo(@"\\") == 0)
            {
                pathSB.Append(path);
            }
            else
            {
                pathSB.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + path);
            }

            // The import marshals the path as a Unicode string; a return of 0 is read as success.
            int flag = PPL401F_SaveDrawingImage(DEVICE_TYPE_ID.PPL401F_DEVICE, (uint)type, pathSB, dpi);

            if (flag == 0)
            {
                return pathSB.ToString();
            }
            else
            {
                return flag.ToString();
            }
        }

        /// <summary>
        /// Polls the native side for the current ink encoded in format 3 and returns a JSON array
        /// holding one INK event with that Base64 text when it differs from the last one reported,
        /// or "[]" otherwise. Two polls with no new strokes in between therefore return one event,
        /// then none. The whole Base64 text is written to the log.
        /// </summary>
        public override string GetInks()
        {
            List<PPSignEvent> eventList = new List<PPSignEvent>();

            DebugWriter.WriteLog("GetInks() : enter...");

            try
            {
                IntPtr iEncodeContent = IntPtr.Zero;

                iEncodeContent = PPL401F_PacketsBase64Encode(DEVICE_TYPE_ID.PPL401F_DEVICE, 3);

                // A null pointer skips both this comparison and the free below; otherwise the text
                // is compared with the previous poll.
                if (iEncodeContent != IntPtr.Zero && !Marshal.PtrToStringAnsi(iEncodeContent).Equals(lastEncodeContent))
                {
                    // Copied again from the same native buffer, which is still allocated because
                    // it is freed only after this block.
                    lastEncodeContent = Marshal.PtrToStringAnsi(iEncodeContent);

                    PPSignEvent eventItem = new PPSignEvent();

                    eventItem.type = EventType.INK;
                    eventItem.base64Image = lastEncodeContent;
                    eventItem.base64ImageLength = lastEncodeContent.Length;

                    eventList.Add(eventItem);

                    DebugWriter.WriteLog("GetInks() : lastEncodeContent = " + lastEncodeContent);
                }

                if (iEncodeContent != IntPtr.Zero)
                {
                    // Released for every non-null result, whether or not an event was made.
                    PPL401F_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPL401F_DEVICE, iEncodeContent);
                }
            }
            catch (Exception)
            {
                JsonConvert.SerializeObject(eventList);
            }

            // After an exception, execution continues here and the list returned may be empty.
            DebugWriter.WriteLog("GetInks() : eventList count = " + eventList.Count);

            string json = JsonConvert.SerializeObject(eventList);
            eventList.Clear();

            return json;
        }

        public override string VersionID()
        {
            // Default StringBuilder capacity is passed to the native call.
            StringBuilder versionID = new StringBuilder();
            PPL401F_GetHWVersionID(DEVICE_TYPE_ID.PPL401F_DEVICE, versionID);
            // Cut to at most PPL401F_SIGN_API_VERSION_LENGTH characters, so a longer reply keeps
            // only its leading part.
            return versionID.ToString().Substring(0, Math.Min(versionID.Length, PPL401F_SIGN_API_VERSION_LENGTH));
        }

        public override string PenID() 
        {
            uint idLen = 0;

            StringBuilder penID   = new StringBuilder(PPL401F_SIGN_API_ID_BUFFER_LENGTH);
            // The same constant sets the buffer capacity and is passed as bufferLen, so the native
            // side is told the room the StringBuilder has; idLen receives a length, but the string
            // is returned whole.
            PPL401F_GetHWPenID(DEVICE_TYPE_ID.PPL401F_DEVICE, penID, PPL401F_SIGN_API_ID_BUFFER_LENGTH, ref idLen);
            return penID.ToString();
        }

        public override string PadID()
        {
            // One slot beyond the ID length for the native terminator; the result is then cut to
            // PPL401F_SIGN_API_PAD_ID_LENGTH characters.
            StringBuilder hwPadID = new StringBuilder(PPL401F_SIGN_API_PAD_ID_LENGTH + 1);
            PPL401F_GetHWPadID(DEVICE_TYPE_ID.PPL401F_DEVICE, hwPadID);
            return hwPadID.ToString().Substring(0, Math.Min(hwPadID.Length, PPL401F_SIGN_API_PAD_ID_LENGTH));
        }

        public override int GetDeviceConfirmOrCancelKeyStatus()
        {
            // Raw status from the native side, logged and returned unchanged; this class assigns
            // no meaning to its values.
            int nKeyStatus = PPL401F_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID.PPL401F_DEVICE);

            DebugWriter.WriteLog("GetDeviceConfirmOrCancelKeyStatus() : nKeyStatus = " + nKeyStatus);

            return nKeyStatus;
        }

        public override string SaveDrawVideo(int type, int fpsIndex, string path)
        {
            // Same path rule as SaveDrawImage; type and fpsIndex are passed through as the video
            // encoding format and frame-rate index, and the result is the written path on 0 or the
            // error code as text.
            StringBuilder pathSB = new StringBuilder();

            string prefix = path.Substring(0, Math.Min(path.Length, 2));

            if (path.Contains(@":\") || prefix.CompareTo(@"\\") == 0)
            {
                pathSB.Append(path);
            }
            else
            {
                pathSB.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + path);
            }

            int flag = PPL401F_SaveDrawingVideo(DEVICE_TYPE_ID.PPL401F_DEVICE, type, fpsIndex, pathSB);

            if (flag == 0)
            {
                return pathSB.ToString();
            }
            else
            {
                return flag.ToString();
            }
        }

        public override string GetDrawingVideoBase64Data()
        {
            // Returns a JSON array with one event holding the Base64 recording, or "[]" when the
            // native side returns a null pointer. Unlike GetInks there is no comparison with an
            // earlier result, so every call returns the full recording again, and the event is
            // tagged INK.
            List<PPSignEvent> eventList = new List<PPSignEvent>();

            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : enter...");

            try
            {
                IntPtr iEncodeContent = IntPtr.Zero;
                iEncodeContent = PPL401F_GetDrawingVideoBase64Data(DEVICE_TYPE_ID.PPL401F_DEVICE);

                if (iEncodeContent != IntPtr.Zero)
                {
                    string videoEncodeContent = Marshal.PtrToStringAnsi(iEncodeContent);

                    PPSignEvent eventItem = new PPSignEvent();

                    eventItem.type = EventType.INK;
                    eventItem.base64Image = videoEncodeContent;
                    eventItem.base64ImageLength = videoEncodeContent.Length;

                    eventList.Add(eventItem);

                    // Only the length is logged here, not the data itself.
                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : data size = " + videoEncodeContent.Length);

                }
				else
				{
                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : iEncodeContent==IntPtr.Zero !");
                }

                if (iEncodeContent != IntPtr.Zero)
                {
                    // Freed only when a buffer came back; videoEncodeContent already holds the
                    // managed copy.
                    PPL401F_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID.PPL401F_DEVICE, iEncodeContent);
                }
            }
            catch (Exception)
            {
                JsonConvert.SerializeObject(eventList);
            }

            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : eventList count = " + eventList.Count);

            string json = JsonConvert.SerializeObject(eventList);
            eventList.Clear();

            return json;
        }

        public override string EnableSaveVideoData(bool bEnable)
        {
            // Switches native saving of video data on or off; status 0 becomes "true", anything
            // else "false".
            int flag = PPL401F_EnableSaveVideoData(DEVICE_TYPE_ID.PPL401F_DEVICE, bEnable);

            return flag == 0 ? "true" : "false";
        }

        public override string SetDisplayedFPImageAt(int nCanvasWidth, int nCanvasHeight, int nLeft,
                                            int nTop, int nWidth, int nHeight)
        {
            // Passes the canvas size and the fingerprint rectangle (left, top, width, height)
            // unchanged; status 0 becomes "true".
            int flag = PPL401F_JS_SetDisplayedFPImageAt(DEVICE_TYPE_ID.PPL401F_DEVICE,
                                                                         nCanvasWidth,
                                                                         nCanvasHeight,
                                                                         nLeft,
                                                                         nTop,
                                                                         nWidth,
                                                                         nHeight);

            return flag == 0 ? "true" : "false";
        }

        // 获取BASE64编码格式的指纹图像数据
        public override string GetFingerPrintImage(bool bFPImageOnly)
        {
            // Works like GetInks for the fingerprint image: fetches it in format 3 with
            // bFPImageOnly passed through, adds one FP event only when the text differs from
            // lastFPEncodeContent, and otherwise returns "[]".
            List<PPSignEvent> eventList = new List<PPSignEvent>();

            DebugWriter.WriteLog("GetFingerPrintImage() : enter...");

            try
            {
                IntPtr iEncodeContent = IntPtr.Zero;

                iEncodeContent = PPL401F_GetFPImageBase64Data(DEVICE_TYPE_ID.PPL401F_DEVICE,
                                                 3,
                                                 bFPImageOnly);

                if (iEncodeContent != IntPtr.Zero
                    && !Marshal.PtrToStringAnsi(iEncodeContent).Equals(lastFPEncodeContent))
                {
                    // Remembered so the next poll skips an unchanged image.
                    lastFPEncodeContent = Marshal.PtrToStringAnsi(iEncodeContent);

                    PPSignEvent eventItem = new PPSignEvent();

                    eventItem.type = EventType.FP;
                    eventItem.base64Image = lastFPEncodeContent;
                    eventItem.base64ImageLength = lastFPEncodeContent.Length;

                    eventList.Add(eventItem);
                    DebugWriter.WriteLog("GetInks() : lastFPEncodeContent = " + lastFPEncodeContent);
                }

                if (iEncodeContent != IntPtr.Zero) {
                    // Freed whenever non-null, after the string copies above.
                    PPL401F_FreeFPImageBase64Data(DEVICE_TYPE_ID.PPL401F_DEVICE, iEncodeContent);
                }
            }
            catch (Exception)
            {
                JsonConvert.SerializeObject(eventList);
            }

            DebugWriter.WriteLog("GetInks() : eventList count = " + eventList.Count);

            string json = JsonConvert.SerializeObject(eventList);
            eventList.Clear();

            return json;
        }

        // 获取BASE64编码格式的指纹图像数据并保存到文件中
        public override string SaveFPImage(int type, int dpi, string path)
        {
            // Resolves path with the same rule as SaveDrawImage, fetches the fingerprint image as
            // Base64 in the requested type with the image-only flag set, then decodes that text
            // straight into the file using the same type. Returns the path on success, the
            // decode's error code as text on failure, or a fixed message when no image data came
            // back. It neither reads nor updates lastFPEncodeContent.
            StringBuilder pathSB = new StringBuilder();

            string prefix = path.Substring(0, Math.Min(path.Length, 2));

            if (path.Contains(@":\") || prefix.CompareTo(@"\\") == 0)
            {
                pathSB.Append(path);
            }
            else
            {
                pathSB.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + path);
            }

            IntPtr iEncodeContent = IntPtr.Zero;
            iEncodeContent = PPL401F_GetFPImageBase64Data(DEVICE_TYPE_ID.PPL401F_DEVICE,
                                             type,
                                             true);

            if (iEncodeContent != IntPtr.Zero)
            {
                StringBuilder imageBase64DataSB = new StringBuilder(Marshal.PtrToStringAnsi(iEncodeContent));
                // Decodes from the managed copy made above; the native buffer is freed right
                // after, before the result is checked.
                int flag = PPL401F_Base64Decode(DEVICE_TYPE_ID.PPL401F_DEVICE, (uint)type, imageBase64DataSB, pathSB);

                PPL401F_FreeFPImageBase64Data(DEVICE_TYPE_ID.PPL401F_DEVICE, iEncodeContent);

                if (flag == 0)
                {
                    return pathSB.ToString();
                }
                else
                {
                    return flag.ToString();
                }
			}
            else {
                return "Failed to get FingerPrint image base64 data !";
            }
        }

        public override string GetSVGImageBase64Data()
        {
            // Same copy-then-free order as Encode; a null pointer gives a null result.
            IntPtr iEncodeContent = PPL401F_GetSVGImageBase64Data(DEVICE_TYPE_ID.PPL401F_DEVICE);

            string encodeContent = Marshal.PtrToStringAnsi(iEncodeContent);

            PPL401F_FreeSVGImageBase64Data(DEVICE_TYPE_ID.PPL401F_DEVICE, iEncodeContent);

            return encodeContent;
        }

        //获取编BASE64编码格式的指纹特征数据
        public override string GetFPFeatureBase64Data()
        {
            // Same copy-then-free order for the fingerprint feature data.
            IntPtr iEncodeContent = PPL401F_GetFPFeatureBase64Data(DEVICE_TYPE_ID.PPL401F_DEVICE);

            string encodeContent = Marshal.PtrToStringAnsi(iEncodeContent);

            PPL401F_FreeFPFeatureBase64Data(DEVICE_TYPE_ID.PPL401F_DEVICE, iEncodeContent);

            return encodeContent;
        }

        public override void SetPenColor(int R, int G, int B)
        {
            // Formatted only for the log line, e.g. "(255, 0, 0)".
            string penColor = String.Format("({0}, {1}, {2})", R, G, B);

            DebugWriter.WriteLog("SetPenColor() : enter, RGB = " + penColor);

            // Each channel is cast to uint with no range check; the native return code is not
            // read.
            PPL401F_SetPenColor(DEVICE_TYPE_ID.PPL401F_DEVICE, (uint)R, (uint)G, (uint)B);
        }

        //发送字符串到签批设备进行显示
        public override String SendTextToDevice(ZENRINEXSignRequestData_SendTextToDevice sendTextToDevice)
        {
            // Each of the three input lists must hold exactly 14 entries, the fixed count sent to
            // the device; any other count returns "false" before anything is built or sent.
            if (sendTextToDevice.displayStringList.Count != 14)
            {
                return "false";
            }

            if (sendTextToDevice.displayStringAlignmentList.Count != 14)
            {
                return "false";
            }

            if (sendTextToDevice.displayStringFontSizeList.Count != 14)
            {
                return "false";
            }

            DisplayStringList displayStringList = DisplayStringList.Create();

            for (int i = 0; i < sendTextToDevice.displayStringList.Count; i++)
            {
                // Entry i of each list fills the same slot: text, alignment cast to AlignType, and
                // DisplayWidth taken from the font-size list.
                displayStringList.Items[i].Str = sendTextToDevice.displayStringList[i];
                displayStringList.Items[i].Align = (AlignType)sendTextToDevice.displayStringAlignmentList[i];
                displayStringList.Items[i].DisplayWidth = sendTextToDevice.displayStringFontSizeList[i];
            }

            // Always 14, matching the counts checked above.
            displayStringList.ActualLength = 14;


            byte byteDisplayStringColor_R = sendTextToDevice.byteDisplayStringColor_R;
            byte byteDisplayStringColor_G = sendTextToDevice.byteDisplayStringColor_G;
            byte byteDisplayStringColor_B = sendTextToDevice.byteDisplayStringColor_B;

            // The struct is passed by ref with the text colour as three bytes; status 0 becomes
            // "true".
            int flag = PPL401F_SendTextToDevice(DEVICE_TYPE_ID.PPL401F_DEVICE,
                                                ref displayStringList,
                                                byteDisplayStringColor_R,
                                                byteDisplayStringColor_G,
                                                byteDisplayStringColor_B);

            return flag == 0 ? "true" : "false";
        }
    }
}
