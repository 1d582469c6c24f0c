/*
 * Keeps a single active device object behind static methods, so callers reach whichever device was
 * last initialized without knowing its concrete class. InitialDevice uninitializes any previous
 * device, constructs the class matching the requested type id, and initializes it with the stored
 * main window handle. UninitialDevice tears it down. The remaining methods forward straight to the
 * active object and return its result, converting two of them to strings. SetWindowHandle should
 * run before InitialDevice, and every forwarding method other than IsValid needs an active device
 * object.
 */
using System;
using System.Net.NetworkInformation;

namespace MireLio
{
    class SignObjManager
    {
        /// <summary>
        /// Null before the first InitialDevice, after UninitialDevice, and after an InitialDevice
        /// call with an unmatched id.
        /// </summary>
        private static SignObjInterface currentActiveSignObj = null;

        /// <summary>
        /// Passed to the device in InitialDevice; stays IntPtr.Zero until SetWindowHandle is
        /// called.
        /// </summary>
        private static nint mainWnd = IntPtr.Zero;
        public static void SetWindowHandle(nint hWnd)
        {
            mainWnd = hWnd;
        }
        /// <summary>
        /// Result of the last InitialDevice; UninitialDevice resets it to false only when a device
        /// was active.
        /// </summary>
        public static bool bInitialSuccess = false;
        /// <summary>
        /// Always uninitializes and drops the previous device first, even when the new id is the
        /// same type, so only one device object is ever held. An id matching none of the six device
        /// types leaves no active object and returns false. Otherwise the device's own
        /// InitialDevice result is stored in bInitialSuccess and returned.
        /// </summary>
        public static bool InitialDevice(int id, int width, int height)
        {
            DebugWriter.WriteLog("InitialDevice() enter, id=" + id + ", width=" + width + ", height=" + height);
            if (currentActiveSignObj != null)
            {
                currentActiveSignObj.UninitialDevice();
                currentActiveSignObj = null;
            }
            if (id == (int)DEVICE_TYPE_ID.PPLC700_DEVICE)
            {
                currentActiveSignObj = new SignObjLC700();
            }
            else if (id == (int)DEVICE_TYPE_ID.PPL398_DEVICE)
            {
                currentActiveSignObj = new SignObjL398();
            }
            else if (id == (int)DEVICE_TYPE_ID.PPL500_DEVICE)
            {
                currentActiveSignObj = new SignObjL500();
            }
            else if (id == (int)DEVICE_TYPE_ID.PPL501F_DEVICE)
            {
                currentActiveSignObj = new SignObjL501F();
            }
            else if (id == (int)DEVICE_TYPE_ID.PPE640_DEVICE)
            {
                currentActiveSignObj = new SignObjE640();
            }
            else if (id == (int)DEVICE_TYPE_ID.PPL401F_DEVICE)
            {
                currentActiveSignObj = new SignObjL401F();
            }

            if (currentActiveSignObj != null)
            {
                bInitialSuccess = currentActiveSignObj.InitialDevice(id, mainWnd, width, height);
            }
            else
            {
                bInitialSuccess = false;
            }

            return bInitialSuccess;
        }

        /// <summary>
        /// Returns the device's uninitialize result, or false when no device is active; once a
        /// device existed, its reference is dropped either way.
        /// </summary>
        public static bool UninitialDevice()
        {
            bool bRet = false;
            if (currentActiveSignObj != null)
            {
                bInitialSuccess = false;
                bRet = currentActiveSignObj.UninitialDevice();
                currentActiveSignObj = null;
            }
            return bRet;
        }

        /// <summary>
        /// This and the other forwarding methods below dereference the active object directly, so
        /// they assume InitialDevice has created one.
        /// </summary>
        public static void CloseLCD()
        {
            currentActiveSignObj.CloseLCD();
        }

        public static void OpenLCD()
        {
            currentActiveSignObj.OpenLCD();
        }

        public static void Clear()
        {
            currentActiveSignObj.Clear();
        }

        /// <summary>
        /// The device's size result is turned into text with ToString, so the string form depends
        /// on that result's type.
        /// </summary>
        public static String GetSize()
        {
            return currentActiveSignObj.GetSize().ToString();
        }

        public static String GetPointer()
        {
            return currentActiveSignObj.GetPointer();
        }

        public static void SetPenWidth(int width)
        {
            currentActiveSignObj.SetPenWidth(width);
        }

        public static void SetPenStyle(int style)
        {
            currentActiveSignObj.SetPenStyle(style);
        }

        public static void SetPenColor(int R, int G, int B)
        {
            currentActiveSignObj.SetPenColor(R, G, B);
        }

        public static string Encode(int type)
        {
            return currentActiveSignObj.Encode(type);
        }

        public static string Decode(int type, string encodeContent, string path)
        {
            return currentActiveSignObj.Decode(type, encodeContent, path);
        }

        public static string GetDecodeFilePath()
        {
            return currentActiveSignObj.GetDecodeFilePath();
        }

        public static void About()
        {
            currentActiveSignObj.About();
        }

        /// <summary>
        /// The only forwarder that checks for a missing device; it returns false in that case
        /// instead of calling through.
        /// </summary>
        public static bool IsValid()
        {
            if (currentActiveSignObj == null)
            {
                return false;
            }
            return currentActiveSignObj.IsValid();
        }

        public static void ActiveTablet(bool isActive)
        {
            currentActiveSignObj.ActiveTablet(isActive);
        }

        public static string SaveDeviceData(string path, int index)
        {
            return currentActiveSignObj.SaveDeviceData(path, index);
        }

        public static String ReadDeviceData(string path, int index)
        {
            return currentActiveSignObj.ReadDeviceData(path, index);
        }

        public static String ClearDeviceData(int index)
        {
            return currentActiveSignObj.ClearDeviceData(index);
        }

        public static String VersionID()
        {
            return currentActiveSignObj.VersionID();
        }

        public static String PenID()
        {
            return currentActiveSignObj.PenID();
        }

        public static String PadID()
        {
            return currentActiveSignObj.PadID();
        }

        public static void DisplayDeviceInfoInLCD(bool bShow)
        {
            currentActiveSignObj.DisplayDeviceInfoInLCD(bShow);
        }

        public static string GetDeviceInfo(int type)
        {
            return currentActiveSignObj.GetDeviceInfo(type);
        }

        public static void SetClip(int width, int height)
        {
            currentActiveSignObj.SetClip(width, height);
        }

        /// <summary>
        /// Forwards to the device's SaveDrawImage; the public name and the device method name
        /// differ.
        /// </summary>
        public static string SaveDrawingImage(int type, int dpi, string path)
        {
            return currentActiveSignObj.SaveDrawImage(type, dpi, path);
        }

        public static String GetInks()
        {
            return currentActiveSignObj.GetInks();
        }

        public static String GetDeviceConfirmOrCancelKeyStatus()
        {
            // Like GetSize, the key status is turned into text with ToString.
            return currentActiveSignObj.GetDeviceConfirmOrCancelKeyStatus().ToString();
        }

        /// <summary>
        /// Forwards to the device's SaveDrawVideo, passing fpsIndex through unchanged.
        /// </summary>
        public static string SaveDrawingVideo(int type, int fpsIndex, string path)
        {
            return currentActiveSignObj.SaveDrawVideo(type, fpsIndex, path);
        }

        public static string GetDrawingVideoBase64Data()
        {
            return currentActiveSignObj.GetDrawingVideoBase64Data();
        }


        public static string EnableSaveVideoData(bool bEnable)
        {
            return currentActiveSignObj.EnableSaveVideoData(bEnable);
        }

        public static string EnableMouse(bool bEnable)
        {
            return currentActiveSignObj.EnableMouse(bEnable);
        }

        public static string UpdateWebSignatureCanvasPosition(int nLeft, int nTop, int nWidth, int nHeight)
        {
            return currentActiveSignObj.UpdateWebSignatureCanvasPosition(nLeft, nTop, nWidth, nHeight);
        }

        public static string SetDisplayedFPImageAt(int nCanvasWidth, int nCanvasHeight, int nLeft, int nTop, int nWidth, int nHeight)
        {
            return currentActiveSignObj.SetDisplayedFPImageAt(nCanvasWidth, nCanvasHeight, nLeft, nTop, nWidth, nHeight);
        }

        public static string GetFingerPrintImage(bool bFPImageOnly)
        {
            return currentActiveSignObj.GetFingerPrintImage(bFPImageOnly);
        }

        public static string SaveFPImage(int type, int dpi, string path)
        {
            return currentActiveSignObj.SaveFPImage(type, dpi, path);
        }

        public static string GetSVGImageBase64Data()
        {
            return currentActiveSignObj.GetSVGImageBase64Data();
        }

        public static string GetFPFeatureBase64Data()
        {
            return currentActiveSignObj.GetFPFeatureBase64Data();
        }

        /// <summary>
        /// Passes the whole request object through, unlike the other forwarders, which take
        /// individual values.
        /// </summary>
        public static string SendTextToDevice(ZENRINEXSignRequestData_SendTextToDevice sendTextToDevice)
        {
            return currentActiveSignObj.SendTextToDevice(sendTextToDevice);
        }
    }
}
