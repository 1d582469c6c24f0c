/*
 * Wraps the native signature-pad SDK for the LC700 device behind the SignObjInterface overrides,
 * declaring its P/Invoke entry points and turning their results into strings, ints or JSON. Every
 * override except InitialDevice targets the fixed id DEVICE_TYPE_ID.PPLC700_DEVICE; only
 * InitialDevice takes its id from the caller. Native buffers returned as IntPtr (encoded ink,
 * point times, video and SVG data) are copied into managed strings with Marshal.PtrToStringAnsi
 * and then handed back to the matching free function, so the copy must always come before the
 * free. The native getDeviceInfo export is imported three times under different managed names, so
 * its output can be read as a pointer-sized value, an axis struct or a caller-supplied string
 * buffer. Two pieces of state carry across calls: the static decode path that Decode sets and
 * GetDecodeFilePath reads, and the last encoded ink string that GetInks uses to report only
 * changes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace MireLio
{
    /// <summary>
    /// Parent SignObj's child
    /// </summary>
    class SignObjLC700 : SignObjInterface
    {
        /// <summary>
        /// Path of the most recent Decode output file, shared by all instances because it is
        /// static; it stays null until Decode runs once, and GetDecodeFilePath returns it as is.
        /// </summary>
        static string g_decodeFilePath;

        #region Dll Function
        /// <summary>
        /// 初始化DLL
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PPLC700_InitialDevice(DEVICE_TYPE_ID deviceID,IntPtr hWnd, int x, int y, int ulCanvasWidth, int ulCanvasHeight);
        /// <summary>
        /// 释放DLL
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPLC700_UnInitialDevice(DEVICE_TYPE_ID deviceID);
        /// <summary>
        /// 获取设备信息
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        /* Normal Function */
        public static extern int PPLC700_getDeviceInfo(DEVICE_TYPE_ID deviceID, int nIndex, out IntPtr lpOutput);      

        /// <summary>
        /// Writes the hardware pad ID into the caller's buffer; PadID sizes that buffer to
        /// PPLC700_SIGN_API_PAD_ID_LENGTH + 1 and trims the result afterwards.
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        /* Normal Function */
        public static extern int PPLC700_GetHWPadID(DEVICE_TYPE_ID deviceID, StringBuilder padID);
        /// <summary>
        /// get POINT (x,y) 顯示座標 (在螢幕小區域中的 point, 並不是 Monitor's resolution)
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPLC700_getDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_getDeviceInfoPPAXIS(DEVICE_TYPE_ID deviceID, int nIndex, out tagPPAXIS lpOutput);       
             
        /// <summary>
        ///  get 韌體設備名稱, 韌體版本
        ///  顯示訊息用
        /// </summary>
        [DllImport("PPSignToolSDK.dll", EntryPoint = "PPLC700_getDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_getDeviceInfoString(DEVICE_TYPE_ID deviceID, int nIndex, StringBuilder lpOutput);
        /// <summary>
        /// 獲取內存封包數量
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_GetTotalPacketsNumber(DEVICE_TYPE_ID deviceID);
        /// <summary>
        /// 讀取已經獲取到的坐標
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_getPackets(DEVICE_TYPE_ID deviceID, ref tagPACKETS InputReport);
        /// <summary>
        /// 存檔
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_SaveDrawingImage(DEVICE_TYPE_ID deviceID, uint ulFormat, StringBuilder ImageName, int dpi);
        /// <summary>
        /// 清除
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_Clear(DEVICE_TYPE_ID deviceID);
        /// <summary>
        /// 軌跡編碼
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPLC700_PacketsBase64Encode(DEVICE_TYPE_ID deviceID, int ulFormat);
        /// <summary>
        /// 清除軌跡編碼緩存
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPLC700_PacketsBase64EncodeFree(DEVICE_TYPE_ID deviceID, IntPtr pMem);
        /// <summary>
        /// 軌跡解碼
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_Base64Decode(DEVICE_TYPE_ID deviceID, uint ulFormat, StringBuilder EncodeStr, StringBuilder SaveFileStr);
        /// <summary>
        /// 獲取軌跡解碼數量
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID deviceID);
        /// <summary>
        ///  取得軌跡坐標 
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_GetDecodePacketsData(DEVICE_TYPE_ID deviceID, int lIndex, int lGetInkDataType);
        /// <summary>
        ///  設置顏色 
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_SetPenColor(DEVICE_TYPE_ID deviceID, uint ulR, uint ulG, uint ulB);
        /// <summary>
        ///  設置筆刷樣式 
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_SetPenStyle(DEVICE_TYPE_ID deviceID, uint ulPenID);
        /// <summary>
        ///  設置筆刷粗細 
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_SetPenWidth(DEVICE_TYPE_ID deviceID, uint ulWidth);
        /// <summary>
        ///  設置存檔裁剪 
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_SetSaveCenterImageClip(DEVICE_TYPE_ID deviceID,
                                                                int bClipBlank,
                                                                uint ulHorMargin,
                                                                uint ulVerMargin);
        /// <summary>
        ///   邀簽簡介 AboutBox
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPLC700_AboutBox();
        /// <summary>
        ///   獲取軌跡時間 
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPLC700_GetInkPointTime(DEVICE_TYPE_ID deviceID, int lIndex);
        /// <summary>
        ///   清除軌跡時間
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPLC700_FreeInkPointTime(DEVICE_TYPE_ID deviceID, IntPtr pTimeString);
        /// <summary>
        ///  取得簽名板的確認取消按鈕狀態
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID deviceID);
        /// <summary>
        ///  開始書寫的過程中同步录製一部分影片內容，但不顯示期間筆跡，待停止錄製會自動保存影片内容。錄製的影片將取代原本手寫板的畫布設定參數，亦即 <width,height> 的設定會自動變更為<1200,750>
        ///  nVideoEncodingFormat 影片String格式
        ///  strVideoOutputFilePath 影片存檔路徑
        /// </summary>
        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_SaveDrawingVideo(DEVICE_TYPE_ID deviceID, int nVideoEncodingFormat,int nVideoFPSIndex,StringBuilder strVideoOutputFilePath);
        /// <summary>
        /// 軌跡影片編碼
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPLC700_GetDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID);
        /// <summary>
        /// 清除軌跡影片編碼Base64
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPLC700_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);
        /// <summary>
        /// 啟用採樣點資料保存功能
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PPLC700_EnableSaveVideoData(DEVICE_TYPE_ID deviceID, bool bEnable);
        /// <summary>
        /// 軌跡SVG編碼
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PPLC700_GetSVGImageBase64Data(DEVICE_TYPE_ID deviceID);
        /// <summary>
        /// 清除軌跡SVG編碼Base64
        /// </summary> 
        [DllImport("PPSignToolSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PPLC700_FreeSVGImageBase64Data(DEVICE_TYPE_ID deviceID, IntPtr pMem);
        #endregion

        /// <summary>
        /// Initial device
        /// @return fail or seccessed.
        /// </summary>
        public override bool InitialDevice(int id, IntPtr hWnd,int width,int height)
        {
            // The canvas is placed at offset (0,0) inside hWnd with the given size, and the
            // caller's int id is cast straight to DEVICE_TYPE_ID, while later calls all use
            // PPLC700_DEVICE.
            return PPLC700_InitialDevice((DEVICE_TYPE_ID)id, hWnd, 0, 0, width, height);
        }
        /// <summary>
        /// valid device
        /// @return fail or seccessed.
        /// </summary>
        public override bool IsValid()
        {
            IntPtr lpOutput;
            // The status query writes its answer into a pointer-sized out value rather than
            // returning it, so the int return of the call is not what decides the result.
            PPLC700_getDeviceInfo(DEVICE_TYPE_ID.PPLC700_DEVICE, HW_GET_STATUS, out lpOutput);// Send Report
            // A status value of zero is read as a usable device; any other value, for example 5,
            // gives false.
            if (lpOutput.ToInt32() == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// UninitialDevice
        /// @return fail or seccessed.
        /// </summary>
        public override bool UninitialDevice()
        {
            // The native uninitialise call returns a pointer-sized value, and only IntPtr.Zero
            // counts as success here.
            if (PPLC700_UnInitialDevice(DEVICE_TYPE_ID.PPLC700_DEVICE) != IntPtr.Zero)
            {

                return false;
            }
            return true;
        }
        /// <summary>
        /// Clear
        /// @return void.
        /// </summary>
        public override void Clear()
        {
            // Clears the ink the SDK currently holds, so GetSize and GetPointer see no packets
            // until new strokes arrive.
            PPLC700_Clear(DEVICE_TYPE_ID.PPLC700_DEVICE);
        }

        /// <summary>
        /// Get Sign Cache Packets size
        /// @return Packets size.
        /// </summary>
        public override int GetSize()
        {
            // This count bounds the index loop in GetPointer, so packets are read in the range 0
            // to count minus 1.
            return PPLC700_GetTotalPacketsNumber(DEVICE_TYPE_ID.PPLC700_DEVICE);
        }
        /// <summary>
        /// Get Sign Cache Packets
        /// @return Packets.
        /// </summary>
        public override string GetPointer()
        {
            // Reads every cached packet in order, keeps those the SDK reports as read, and
            // serialises them as a JSON array of Ink objects.
            List<Ink> p_InkDts = new List<Ink>();
            int size = GetSize();
            string retString = "";
            try
            {
                for (int i = 0; i < size; i++)
                {
                    /* Get Sign Point & Ingo */
                    tagPACKETS Out_Ink_stTmp = new tagPACKETS();
                    // The loop index is written into the btn field of the struct before it is
                    // passed by ref, so the native call receives i through the same struct it
                    // fills.
                    Out_Ink_stTmp.btn = i;
                    int success=PPLC700_getPackets(DEVICE_TYPE_ID.PPLC700_DEVICE, ref Out_Ink_stTmp);
                    // The time string is requested for every index, even one whose packet read
                    // fails, so it has to be released in every iteration.
                    IntPtr iRetPtr = PPLC700_GetInkPointTime(DEVICE_TYPE_ID.PPLC700_DEVICE, i);
                    // Only a zero return adds a point, so packets that fail to read are dropped
                    // and the array can be shorter than size.
                    if (success == 0)
                    {
                        /* Get Sign Point & Ingo */
                        Ink p_ink = new Ink();
                        p_ink.pressure = Out_Ink_stTmp.Press;
                        p_ink.x = Out_Ink_stTmp.X;
                        p_ink.y = Out_Ink_stTmp.Y;
                        p_ink.bStrokeEnd = Out_Ink_stTmp.bStrokeEnd;
                        // The native time string is copied here, before PPLC700_FreeInkPointTime
                        // releases it below.
                        p_ink.Time=Marshal.PtrToStringAnsi(iRetPtr); // c++ pointer -> c# string
                        p_InkDts.Add(p_ink);
                    }
                    // Runs whether or not the packet read succeeded, which matches the
                    // unconditional time request above.
                    PPLC700_FreeInkPointTime(DEVICE_TYPE_ID.PPLC700_DEVICE, iRetPtr);
                }
                // With no packets this gives "[]", while an exception anywhere in the loop leaves
                // retString as the empty string.
                retString=JsonConvert.SerializeObject(p_InkDts);
                p_InkDts.Clear();
            }
            catch (Exception)
            {
            }
                
            return retString;
        }
        /// <summary>
        /// set pen width
        /// @return void.
        /// </summary>
        public override void SetPenWidth(int width)
        {
            // A negative int becomes a very large uint in this cast, for example -1 becomes
            // 4294967295, and that value is passed to the SDK as is.
            PPLC700_SetPenWidth(DEVICE_TYPE_ID.PPLC700_DEVICE, (uint)width);
        }
        /// <summary>
        /// set pen style
        /// @return void.
        /// </summary>
        public override void SetPenStyle(int style)
        {
            // The style id is passed through unchecked after the same int-to-uint cast.
            PPLC700_SetPenStyle(DEVICE_TYPE_ID.PPLC700_DEVICE, (uint)style);
        }
        /// <summary>
        /// set pen color
        /// @return void.
        /// </summary>
        public override void SetPenColor(int R, int G, int B)
        {
            // Each colour channel is cast to uint without clamping, so the caller must keep R, G
            // and B in the range the SDK accepts.
            PPLC700_SetPenColor(DEVICE_TYPE_ID.PPLC700_DEVICE, (uint)R, (uint)G, (uint)B);
        }
        /// <summary>
        /// Encode Sign's Cache Packets 
        /// @return encodeString.
        /// </summary>
        public override string Encode(int type)
        {
            // The encoded packets come back as a native ANSI string buffer that this method must
            // free.
            IntPtr ptr= PPLC700_PacketsBase64Encode(DEVICE_TYPE_ID.PPLC700_DEVICE, type);
            // The buffer is copied into a managed string first, because the pointer cannot be used
            // after the free on the next line.
            string encodeString = Marshal.PtrToStringAnsi(ptr);
            PPLC700_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPLC700_DEVICE, ptr);
            return encodeString;
        }
        /// <summary>
        /// Decode Sign String
        /// @return decode file path.
        /// </summary>
        public override string Decode(int type,string encodeString, string path)
        {
            // Decodes an encoded string into a file, and for type 6 also returns the decoded
            // points as JSON; every other type returns null after the file is written.
            StringBuilder EncodeStr = new StringBuilder(encodeString);
            // The output path is always taken relative to the user's Personal folder, unlike
            // SaveDrawImage, so "sig.png" becomes the Personal folder path plus "\sig.png".
            StringBuilder savepath = new StringBuilder(Environment.GetFolderPath(
                        System.Environment.SpecialFolder.Personal)+"\\"+path);
            // The path is recorded before decoding, so GetDecodeFilePath reports the latest
            // requested path whatever the decode result is.
            g_decodeFilePath = savepath.ToString();
            PPLC700_Base64Decode(DEVICE_TYPE_ID.PPLC700_DEVICE, (uint)type, EncodeStr, savepath); // Decode String save to file(savepath)
            // Only type 6 builds the point list, from the decoded packets the SDK now holds.
            if(type==6)
            {
                string retString = "";
                List<NoPressureInk> p_InkDts = new List<NoPressureInk>();
                int size = PPLC700_GetTotalDecodePacketsNumber(DEVICE_TYPE_ID.PPLC700_DEVICE);
                try
                {
                    for (int i = 0; i < size; i++)
                    {
                        // Each point is read as three separate calls on the same index, with data
                        // type 1 used for x, 2 for y and 3 for the stroke-end flag.
                        int x = PPLC700_GetDecodePacketsData(DEVICE_TYPE_ID.PPLC700_DEVICE, i,1);
                        int y = PPLC700_GetDecodePacketsData(DEVICE_TYPE_ID.PPLC700_DEVICE, i,2);
                        int bStrokeEnd = PPLC700_GetDecodePacketsData(DEVICE_TYPE_ID.PPLC700_DEVICE, i, 3);
                        /* Get Sign Point & Ingo */
                        NoPressureInk p_ink = new NoPressureInk();
                        p_ink.x = x;
                        p_ink.y = y;
                        // Any nonzero stroke-end value becomes true; for example 1 gives true and
                        // 0 gives false.
                        p_ink.bStrokeEnd = (bStrokeEnd!=0);
                        p_InkDts.Add(p_ink);
                    }
                    retString = JsonConvert.SerializeObject(p_InkDts);
                    p_InkDts.Clear();
                }
                catch (Exception)
                {
                }
                // "[]" is returned when the SDK reports no decoded packets, and the empty string
                // when an exception ends the loop.
                return retString;
            }
            else
            return null;
        }
        /// <summary>
        /// Decode decode file path
        /// @return decode file path.
        /// </summary>
        public override string GetDecodeFilePath()
        {
            // Returns whatever the last Decode call stored in the shared static field, or null if
            // Decode has not been called yet.
            return g_decodeFilePath;
        }

        /// <summary>
        /// About Sign Info
        /// @return void.
        /// </summary>
        public override void About()
        {
            // Shows the SDK's about box; this call takes no device id.
            PPLC700_AboutBox();
        }


        /// <summary>
        /// Get device info
        /// @return deivce info.
        /// </summary>
        public override string GetDeviceInfo(int type)
        {
            // Maps each HW_* query type to a matching native call and returns the answer as text;
            // any type without a case returns null.
            switch (type) {
                case HW_GET_STATUS: // get device IsValid()
                    IntPtr lpOutput;
                    PPLC700_getDeviceInfo(DEVICE_TYPE_ID.PPLC700_DEVICE, type, out lpOutput); // Send Report
                    // Uses the same zero-means-valid rule as IsValid, but returns it as the string
                    // "true" or "false".
                    if (lpOutput.ToInt32() == 0)
                    {
                        return "true";
                    }
                    return "false";
                case HW_GET_AXIS_X:// get POINT (x,y) All Window
                    tagPPAXIS lpOutput2;
                    PPLC700_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPLC700_DEVICE, type, out lpOutput2);
                    StringBuilder retString = new StringBuilder();
                    // The axis range is formatted as "min,max"; for example axMin 0 and axMax 1200
                    // give "0,1200".
                    retString.AppendFormat("{0},{1}", lpOutput2.axMin, lpOutput2.axMax);
                    return retString.ToString();
                case HW_GET_AXIS_Y:// get POINT (x,y) 顯示座標 (在螢幕小區域中的 point, 並不是 Monitor's resolution)
                    tagPPAXIS lpOutput3;
                    PPLC700_getDeviceInfoPPAXIS(DEVICE_TYPE_ID.PPLC700_DEVICE, type, out lpOutput3);
                    StringBuilder retString3 = new StringBuilder();
                    retString3.AppendFormat("{0},{1}", lpOutput3.axMin, lpOutput3.axMax);
                    return retString3.ToString();
                case HW_GET_PRESSURE: // get PPLC700_getDeviceInfo firmware version
                    IntPtr lpOutput4;
                    PPLC700_getDeviceInfo(DEVICE_TYPE_ID.PPLC700_DEVICE, type, out lpOutput4);
                    StringBuilder retString4 = new StringBuilder();
                    // The first field is always 0, and the second is the value the SDK writes for
                    // this query.
                    retString4.AppendFormat("{0},{1}", 0, lpOutput4.ToInt32()); // ble connect state
                    return retString4.ToString();
                case HW_GET_VENDOR:// get 韌體設備名稱, 韌體版本 顯示訊息用
                    // Uses a 256-character buffer, so the SDK's answer is expected to fit within
                    // that capacity.
                    StringBuilder iName= new StringBuilder(256);
                    PPLC700_getDeviceInfoString(DEVICE_TYPE_ID.PPLC700_DEVICE, type, iName);
                    return iName.ToString();
                case HW_GET_PRODUCT: // get pad ID
                    StringBuilder padID= new StringBuilder(256);
                    PPLC700_getDeviceInfoString(DEVICE_TYPE_ID.PPLC700_DEVICE, type, padID);
                    return padID.ToString();
                case HW_GET_DRV_VER: // get 書寫板顯示模式+參數(value)+(type)
                    IntPtr lpOutput7;
                    PPLC700_getDeviceInfo(DEVICE_TYPE_ID.PPLC700_DEVICE, type, out lpOutput7);
                    StringBuilder retString7 = new StringBuilder();
                    int value7= lpOutput7.ToInt32();
                    // The high 16 bits come before the dot and the low 16 bits after it; for
                    // example 0x00020010 has a high word of 2 and a low word of 16, giving "2.16".
                    retString7.AppendFormat("{1}.{0}", value7 & 0xffff, (value7>>16) & 0xffff);
                    return retString7.ToString();
                case HW_CLOSE: // 取得書寫板按鈕狀態, return value = 1: Cancel key pressed, return value = 0: Confirm key pressed 
                        IntPtr lpOutput8;
                        int btntype = -1;
                        // This case queries index -1 rather than the case's own type constant, and
                        // then clears the canvas before returning.
                        PPLC700_getDeviceInfo(DEVICE_TYPE_ID.PPLC700_DEVICE, btntype, out lpOutput8); // Send Report
                        PPLC700_Clear(DEVICE_TYPE_ID.PPLC700_DEVICE);
                        // IntPtr.ToString gives the decimal text of the pointer-sized value the
                        // SDK wrote, for example "0" or "1".
                        return lpOutput8.ToString();
            }
            return null;
        }
        /// <summary>
        /// Set Sign Clip area
        /// @return void.
        /// </summary>
        public override void SetClip(int width,int height)
        {
            // A negative width or height leaves the clip setting unchanged.
            if (width < 0 || height < 0)
            {
                return;
            }
            int clip = Convert.ToInt32(true);
            // Width and height both zero turn clipping off (flag 0); any other non-negative pair
            // turns it on with those margins, for example (10,0) gives flag 1, horizontal margin
            // 10 and vertical margin 0.
            if (width==0 && height==0)
            {
                clip= Convert.ToInt32(false);
            }
            PPLC700_SetSaveCenterImageClip(DEVICE_TYPE_ID.PPLC700_DEVICE, clip, (uint)width, (uint)height);
        }
        /// <summary>
        /// Save image to path with format(type) and resolution(dpi)
        /// @return save path.
        /// </summary>
        public override string SaveDrawImage(int type, int dpi, string path)
        {
            StringBuilder savepath = new StringBuilder();
            // Taking at most two characters avoids an exception for a one-character path, and a
            // null path throws here at path.Length.
            string re = path.Substring(0, Math.Min(path.Length, 2));//Find out if it's Disk
            // A path containing ":\" such as "C:\out\a.png", or starting with "\\" as a UNC path
            // does, is used unchanged; anything else, including the empty string, is placed under
            // the Personal folder.
            if (path.Contains(@":\") || re.CompareTo(@"\\") == 0)
            {
                savepath.Append(path);
            }
            else
            {
                savepath.Append(Environment.GetFolderPath(
                System.Environment.SpecialFolder.Personal) + "\\" + path);
            }         
            int success=PPLC700_SaveDrawingImage(DEVICE_TYPE_ID.PPLC700_DEVICE, (uint)type, savepath, dpi);
            // On success the full path is returned, otherwise the SDK's nonzero code as text (for
            // example -3 gives "-3"), so callers must tell the two apart.
            return (success == 0 ? savepath.ToString() : success.ToString());
        }
        /// <summary>
        /// Save ink Coordinates
        /// @return save path.
        /// </summary>
        private string lastEncodeContent = "";
        /// <summary>
        /// Polls the encoded ink in format 3 and returns a JSON array holding one INK event only
        /// when the encoding differs from the previous call's; otherwise it returns "[]". The
        /// comparison uses the lastEncodeContent field of this instance, which starts as the empty
        /// string.
        /// </summary>
        public override string GetInks()
        {
            DebugWriter.WriteLog("GetInks() : enter...");
            List<PPSignEvent> eventList = new List<PPSignEvent>();
            try
            {
                IntPtr iEncodeContent = IntPtr.Zero;
                iEncodeContent = PPLC700_PacketsBase64Encode(DEVICE_TYPE_ID.PPLC700_DEVICE, 3);
                // The null check comes first so PtrToStringAnsi never runs on IntPtr.Zero; the &&
                // operator skips the string comparison when the pointer is null.
                if(iEncodeContent!=IntPtr.Zero && !Marshal.PtrToStringAnsi(iEncodeContent).Equals(lastEncodeContent))
                {
                    // Storing the new content means the next poll returns "[]" unless the ink
                    // changes again.
                    lastEncodeContent = Marshal.PtrToStringAnsi(iEncodeContent);
                    PPSignEvent e = new PPSignEvent();
                    e.type = EventType.INK;
                    e.base64Image = lastEncodeContent;
                    eventList.Add(e);
                    DebugWriter.WriteLog("GetInks() : lastEncodeContent = "+ lastEncodeContent);
                }
                // The buffer is freed whether or not an event was added, and only when the SDK
                // returned one.
                if (iEncodeContent != IntPtr.Zero)
                {
                    PPLC700_PacketsBase64EncodeFree(DEVICE_TYPE_ID.PPLC700_DEVICE, iEncodeContent);
                }
            }
            catch (Exception)
            {
                JsonConvert.SerializeObject(eventList);
            }
            DebugWriter.WriteLog("GetInks() : eventList count = " + eventList.Count);
            // The result is always a JSON array with zero or one events, even after a caught
            // exception.
            string encodeString= JsonConvert.SerializeObject(eventList);
            eventList.Clear();      
            return encodeString;
        }
        /// <summary>
        /// Return pad ID
        /// @return PAD ID.
        /// </summary>
        public override string PadID()
        {
            // One extra character of capacity leaves room for the native terminator beyond the ID
            // length.
            StringBuilder padID = new StringBuilder(PPLC700_SIGN_API_PAD_ID_LENGTH + 1);
            PPLC700_GetHWPadID(DEVICE_TYPE_ID.PPLC700_DEVICE, padID);
            // The result is cut to PPLC700_SIGN_API_PAD_ID_LENGTH characters, and a shorter ID is
            // returned unpadded.
            return padID.ToString().Substring(0, Math.Min(padID.Length, PPLC700_SIGN_API_PAD_ID_LENGTH));
        }
        /// <summary>
        /// 取得簽名板的確認取消按鈕狀態
        /// </summary>
        public override int GetDeviceConfirmOrCancelKeyStatus()
        {
            // The raw status is logged and returned unchanged; this method does not interpret its
            // value.
            int nKeyStatus = PPLC700_GetDeviceConfirmOrCancelKeyStatus(DEVICE_TYPE_ID.PPLC700_DEVICE);
            DebugWriter.WriteLog("GetDeviceConfirmOrCancelKeyStatus() : nKeyStatus = " + nKeyStatus);
            return nKeyStatus;
        }
        /// <summary>
        ///  開始書寫的過程中同步录製一部分影片內容，但不顯示期間筆跡，待停止錄製會自動保存影片内容。錄製的影片將取代原本手寫板的畫布設定參數，亦即 <width,height> 的設定會自動變更為<1200,750>
        ///  nVideoEncodingFormat 影片String格式
        ///  strVideoOutputFilePath 影片存檔路徑
        /// </summary>
        public override string SaveDrawVideo(int type, int fpsIndex, string path)
        {
            StringBuilder savePath = new StringBuilder();
            // The path rule is the same as in SaveDrawImage: drive-style or "\\" paths are used as
            // given, and others go under the Personal folder.
            string re = path.Substring(0, Math.Min(path.Length, 2));//Find out if it's Disk
            if (path.Contains(@":\") || re.CompareTo(@"\\") == 0)
            {
                savePath.Append(path);
            }
            else
            {
                savePath.Append(Environment.GetFolderPath(
                    System.Environment.SpecialFolder.Personal) + "\\" + path);
            }
            int success = PPLC700_SaveDrawingVideo(DEVICE_TYPE_ID.PPLC700_DEVICE, type, fpsIndex, savePath);
            // Returns the full video path on a zero result, otherwise the SDK's code as text.
            return (success == 0 ? savePath.ToString() : success.ToString());
        }
        /// <summary>
        /// 軌跡影片編碼
        /// </summary>
        public override string GetDrawingVideoBase64Data()
        {           
            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : enter...");
            List<PPSignEvent> eventList = new List<PPSignEvent>();
            try
            {
                IntPtr ptr = IntPtr.Zero;
                // The SDK returns the video as a native base64 buffer, and that buffer must be
                // freed after it is copied.
                ptr= PPLC700_GetDrawingVideoBase64Data(DEVICE_TYPE_ID.PPLC700_DEVICE);
                if (ptr != IntPtr.Zero)
                {
                    string base64Data = Marshal.PtrToStringAnsi(ptr); // 解析base64
                    PPSignEvent e = new PPSignEvent();
                    // The video data is sent in an event of type INK, and only this method also
                    // fills base64ImageLength with the string length.
                    e.type = EventType.INK;
                    e.base64Image = base64Data;
                    e.base64ImageLength = base64Data.Length;
                    eventList.Add(e);
                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : data size = " + base64Data.Length);
                }
                else
                    DebugWriter.WriteLog("GetDrawingVideoBase64Data() : iEncodeContent==IntPtr.Zero !");
                // Freed only after the copy above, and only when a buffer was returned.
                if (ptr != IntPtr.Zero)
                {
                    PPLC700_FreeDrawingVideoBase64Data(DEVICE_TYPE_ID.PPLC700_DEVICE, ptr);
                }
            }
            catch (Exception)
            {
                JsonConvert.SerializeObject(eventList);
            }
            DebugWriter.WriteLog("GetDrawingVideoBase64Data() : eventList count = " + eventList.Count);
            // Like GetInks, this gives a JSON array of zero or one events.
            string retString = JsonConvert.SerializeObject(eventList);
            eventList.Clear();
            return retString;
        }
        /// <summary>
        /// 啟用動態軌跡採樣點資料保存功能
        /// 需配合選擇影片格式、採樣率、輸出路徑參數、background color參數
        /// 同時需呼叫邀簽簽名板顯示畫布設定功能，選擇開啟頁面比數
        /// use WebSocket PP_SVR_SET_VISUALIZE_SIGN_CANVAS API.  
        /// 開啟頁面比數預設為1:1，比數越大保存時間越久，記得備份還原參數
        /// </summary>
        public override string EnableSaveVideoData(bool bEnable)
        {
            int result = PPLC700_EnableSaveVideoData(DEVICE_TYPE_ID.PPLC700_DEVICE, bEnable);
            // A zero result from the SDK means enabled, so 0 gives "true" and any other code gives
            // "false".
            return (result != 0 ? "false" : "true");
        }
        /// <summary>
        /// 軌跡SVG動態影像 Base64 Encode
        /// </summary>
        public override string GetSVGImageBase64Data()
        {
            // The SVG data is copied into a managed string before the native buffer is handed back
            // for release on the following line.
            IntPtr ptr = PPLC700_GetSVGImageBase64Data(DEVICE_TYPE_ID.PPLC700_DEVICE);
            string base64Data = Marshal.PtrToStringAnsi(ptr); // 解析base64
            PPLC700_FreeSVGImageBase64Data(DEVICE_TYPE_ID.PPLC700_DEVICE, ptr);
            return base64Data;
        }
    }
}
