using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using Newtonsoft.Json;

namespace MireLio
{
    /// <summary>
    /// Starts the WebSocket server, runs each command that SignObj posts to this window on the pad
    /// through SignObjManager, and answers it over the socket.
    /// </summary>
    public partial class MainWindow : Window
    {
        public const int WS_SERVER_PORT = 8089;

        public const int UDM_REQUEST_COMMAND_INIT_DEVICE = 1044;
        public const int UDM_REQUEST_COMMAND_UNINIT_DEVICE = 1045;
        public const int UDM_REQUEST_COMMAND_GET_ABOUT_INFO = 1046;
        public const int UDM_REQUEST_COMMAND_CLEAR = 1047;
        public const int UDM_REQUEST_COMMAND_SET_PEN_COLOR = 1048;
        public const int UDM_REQUEST_COMMAND_SET_PEN_WIDTH = 1049;
        public const int UDM_REQUEST_COMMAND_SET_PEN_STYLE = 1050;
        public const int UDM_REQUEST_COMMAND_SAVE_DRAWING_IMAGE = 1051;
        public const int UDM_REQUEST_COMMAND_GET_SIZE = 1052;
        public const int UDM_REQUEST_COMMAND_GET_POINTER = 1053;
        public const int UDM_REQUEST_COMMAND_SET_CLIP = 1054;
        public const int UDM_REQUEST_COMMAND_PAD_ID = 1055;
        public const int UDM_REQUEST_COMMAND_PEN_ID = 1056;
        public const int UDM_REQUEST_COMMAND_VERSION_ID = 1057;
        public const int UDM_REQUEST_COMMAND_SHOW_DEVICE_INFO_ON_LCD = 1058;
        public const int UDM_REQUEST_COMMAND_OPEN_LCD = 1059;
        public const int UDM_REQUEST_COMMAND_CLOSE_LCD = 1060;
        public const int UDM_REQUEST_COMMAND_GET_DEVICE_INFO = 1061;
        public const int UDM_REQUEST_COMMAND_ENCODE = 1062;
        public const int UDM_REQUEST_COMMAND_DECODE = 1063;
        public const int UDM_REQUEST_COMMAND_GET_DECODE_FILE_PATH = 1064;
        public const int UDM_REQUEST_COMMAND_GET_INKS = 1065;
        public const int UDM_REQUEST_COMMAND_SET_DISPLAYED_FP_IMAGE_AT = 1066;
        public const int UDM_REQUEST_COMMAND_GET_FINGER_PRINT_IMAGE = 1067;
        public const int UDM_REQUEST_COMMAND_GET_FP_FEATURE_BASE64_DATA = 1068;
        public const int UDM_REQUEST_COMMAND_SEND_TEXT_TO_DEVICE = 1069;

        // the Func of each command, from UDM_REQUEST_COMMAND_INIT_DEVICE on
        private static readonly string[] CommandFuncs =
        {
            "InitialDevice", "UnInitialDevice", "GetAboutInfo", "Clear", "SetPenColor", "SetPenWidth", "SetPenStyle",
            "SaveDrawingImage", "GetSize", "GetPointer", "SetClip", "PadID", "PenID", "VersionID", "ShowDeviceInfoOnLCD",
            "OpenLCD", "CloseLCD", "GetDeviceInfo", "Encode", "Decode", "GetDecodeFilePath", "GetInks",
            "SetDisplayedFPImageAt", "GetFingerPrintImage", "GetFPFeatureBase64Data", "SendTextToDevice",
        };

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private static ZENRINEXSignRequestData_InitialDevice requestInitialDevice;
        private static string initialDeviceSessionId;
        private static ZENRINEXSignRequestData_UnInitialDevice requestUnInitialDevice;
        private static ZENRINEXSignRequestData_SetPenColor requestSetPenColor;
        private static ZENRINEXSignRequestData_SetPenWidth requestSetPenWidth;
        private static ZENRINEXSignRequestData_SetPenStyle requestSetPenStyle;
        private static ZENRINEXSignRequestData_SaveDrawingImage requestSaveDrawingImage;
        private static ZENRINEXSignRequestData_SetClip requestSetClip;
        private static ZENRINEXSignRequestData_ShowDeviceInfoOnLCD requestShowDeviceInfoOnLCD;
        private static ZENRINEXSignRequestData_GetDeviceInfo requestGetDeviceInfo;
        private static ZENRINEXSignRequestData_Encode requestEncode;
        private static ZENRINEXSignRequestData_Decode requestDecode;
        private static ZENRINEXSignRequestData_SetDisplayedFPImageAt requestSetDisplayedFPImageAt;
        private static ZENRINEXSignRequestData_GetFingerPrintImage requestGetFingerPrintImage;
        private static ZENRINEXSignRequestData_SendTextToDevice requestSendTextToDevice;

        private MyWebSocketServer wsServer;

        public MainWindow()
        {
            InitializeComponent();
        }

        public static bool UpdateRequestData_InitialDevice(ZENRINEXSignRequestData_InitialDevice data, string sessionId, ref bool bDiffDeviceID)
        {
            if (data == null)
            {
                return false;
            }
            bDiffDeviceID = SignObjManager.bInitialSuccess && requestInitialDevice != null && requestInitialDevice.id != data.id;
            requestInitialDevice = data;
            initialDeviceSessionId = sessionId;
            return true;
        }

        public static bool UpdateRequestData_UnInitialDevice(ZENRINEXSignRequestData_UnInitialDevice data)
        {
            if (data == null)
            {
                return false;
            }
            requestUnInitialDevice = data;
            return true;
        }

        public static void UpdateRequestData_SetPenColor(ZENRINEXSignRequestData_SetPenColor data) { requestSetPenColor = data; }
        public static void UpdateRequestData_SetPenWidth(ZENRINEXSignRequestData_SetPenWidth data) { requestSetPenWidth = data; }
        public static void UpdateRequestData_SetPenStyle(ZENRINEXSignRequestData_SetPenStyle data) { requestSetPenStyle = data; }
        public static void UpdateRequestData_SaveDrawingImage(ZENRINEXSignRequestData_SaveDrawingImage data) { requestSaveDrawingImage = data; }
        public static void UpdateRequestData_SetClip(ZENRINEXSignRequestData_SetClip data) { requestSetClip = data; }
        public static void UpdateRequestData_ShowDeviceInfoOnLCD(ZENRINEXSignRequestData_ShowDeviceInfoOnLCD data) { requestShowDeviceInfoOnLCD = data; }
        public static void UpdateRequestData_GetDeviceInfo(ZENRINEXSignRequestData_GetDeviceInfo data) { requestGetDeviceInfo = data; }
        public static void UpdateRequestData_Encode(ZENRINEXSignRequestData_Encode data) { requestEncode = data; }
        public static void UpdateRequestData_Decode(ZENRINEXSignRequestData_Decode data) { requestDecode = data; }
        public static void UpdateRequestData_SetDisplayedFPImageAt(ZENRINEXSignRequestData_SetDisplayedFPImageAt data) { requestSetDisplayedFPImageAt = data; }
        public static void UpdateRequestData_GetFingerPrintImage(ZENRINEXSignRequestData_GetFingerPrintImage data) { requestGetFingerPrintImage = data; }
        public static void UpdateRequestData_SendTextToDevice(ZENRINEXSignRequestData_SendTextToDevice data) { requestSendTextToDevice = data; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
#if DEBUG
            DebugWriter.DebugOn();
#endif
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            SignObjManager.SetWindowHandle(hWnd);
            HwndSource.FromHwnd(hWnd).AddHook(WndProc);
            wsServer = new MyWebSocketServer(hWnd);
            wsServer.StartWSServer(WS_SERVER_PORT);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            SignObjManager.UninitialDevice();
            wsServer?.Shutdown();
            DebugWriter.DebugOff();
            base.OnClosing(e);
        }

        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg < UDM_REQUEST_COMMAND_INIT_DEVICE || msg > UDM_REQUEST_COMMAND_SEND_TEXT_TO_DEVICE)
            {
                return IntPtr.Zero;
            }
            handled = true;
            RunCommand(msg);
            // InitialDevice named another device than the one initialized: initialize that one now
            if (msg == UDM_REQUEST_COMMAND_UNINIT_DEVICE && wParam.ToInt32() == 1)
            {
                RunCommand(UDM_REQUEST_COMMAND_INIT_DEVICE);
            }
            return IntPtr.Zero;
        }

        private void RunCommand(int msg)
        {
            string sFunc = CommandFuncs[msg - UDM_REQUEST_COMMAND_INIT_DEVICE];
            DebugWriter.WriteLog($"MainWindow::RunCommand() - msg={msg}, Func={sFunc}");
            try
            {
                // no device to run it on
                if (!SignObjManager.bInitialSuccess && msg != UDM_REQUEST_COMMAND_INIT_DEVICE && msg != UDM_REQUEST_COMMAND_UNINIT_DEVICE)
                {
                    SendResult(sFunc, "false");
                    return;
                }
                string result = "true";
                switch (msg)
                {
                    case UDM_REQUEST_COMMAND_INIT_DEVICE:
                        result = ToResult(SignObjManager.InitialDevice(Convert.ToInt32(requestInitialDevice.id), Convert.ToInt32(requestInitialDevice.width), Convert.ToInt32(requestInitialDevice.height)));
                        break;
                    case UDM_REQUEST_COMMAND_UNINIT_DEVICE:
                        result = ToResult(SignObjManager.UninitialDevice());
                        break;
                    case UDM_REQUEST_COMMAND_GET_ABOUT_INFO:
                        SignObjManager.About();
                        break;
                    case UDM_REQUEST_COMMAND_CLEAR:
                        SignObjManager.Clear();
                        break;
                    case UDM_REQUEST_COMMAND_SET_PEN_COLOR:
                        SignObjManager.SetPenColor(Convert.ToInt32(requestSetPenColor.R), Convert.ToInt32(requestSetPenColor.G), Convert.ToInt32(requestSetPenColor.B));
                        break;
                    case UDM_REQUEST_COMMAND_SET_PEN_WIDTH:
                        SignObjManager.SetPenWidth(Convert.ToInt32(requestSetPenWidth.width));
                        break;
                    case UDM_REQUEST_COMMAND_SET_PEN_STYLE:
                        SignObjManager.SetPenStyle(Convert.ToInt32(requestSetPenStyle.style));
                        break;
                    case UDM_REQUEST_COMMAND_SAVE_DRAWING_IMAGE:
                        result = SignObjManager.SaveDrawingImage(Convert.ToInt32(requestSaveDrawingImage.type), Convert.ToInt32(requestSaveDrawingImage.dpi), requestSaveDrawingImage.path);
                        break;
                    case UDM_REQUEST_COMMAND_GET_SIZE:
                        result = SignObjManager.GetSize();
                        break;
                    case UDM_REQUEST_COMMAND_GET_POINTER:
                        SendData(sFunc, EventType.INK, SignObjManager.GetPointer());
                        return;
                    case UDM_REQUEST_COMMAND_SET_CLIP:
                        SignObjManager.SetClip(Convert.ToInt32(requestSetClip.width), Convert.ToInt32(requestSetClip.height));
                        break;
                    case UDM_REQUEST_COMMAND_PAD_ID:
                        result = SignObjManager.PadID();
                        break;
                    case UDM_REQUEST_COMMAND_PEN_ID:
                        result = SignObjManager.PenID();
                        break;
                    case UDM_REQUEST_COMMAND_VERSION_ID:
                        result = SignObjManager.VersionID();
                        break;
                    case UDM_REQUEST_COMMAND_SHOW_DEVICE_INFO_ON_LCD:
                        SignObjManager.DisplayDeviceInfoInLCD(Convert.ToBoolean(requestShowDeviceInfoOnLCD.show));
                        break;
                    case UDM_REQUEST_COMMAND_OPEN_LCD:
                        SignObjManager.OpenLCD();
                        break;
                    case UDM_REQUEST_COMMAND_CLOSE_LCD:
                        SignObjManager.CloseLCD();
                        break;
                    case UDM_REQUEST_COMMAND_GET_DEVICE_INFO:
                        result = SignObjManager.GetDeviceInfo(Convert.ToInt32(requestGetDeviceInfo.type));
                        break;
                    case UDM_REQUEST_COMMAND_ENCODE:
                        result = SignObjManager.Encode(Convert.ToInt32(requestEncode.type));
                        break;
                    case UDM_REQUEST_COMMAND_DECODE:
                        result = SignObjManager.Decode(Convert.ToInt32(requestDecode.type), requestDecode.encodeContent, requestDecode.path);
                        break;
                    case UDM_REQUEST_COMMAND_GET_DECODE_FILE_PATH:
                        result = SignObjManager.GetDecodeFilePath();
                        break;
                    case UDM_REQUEST_COMMAND_GET_INKS:
                        SendData(sFunc, EventType.INK, SignObjManager.GetInks());
                        return;
                    case UDM_REQUEST_COMMAND_SET_DISPLAYED_FP_IMAGE_AT:
                        result = SignObjManager.SetDisplayedFPImageAt(Convert.ToInt32(requestSetDisplayedFPImageAt.canvasWidth), Convert.ToInt32(requestSetDisplayedFPImageAt.canvasHeight),
                            Convert.ToInt32(requestSetDisplayedFPImageAt.left), Convert.ToInt32(requestSetDisplayedFPImageAt.top),
                            Convert.ToInt32(requestSetDisplayedFPImageAt.width), Convert.ToInt32(requestSetDisplayedFPImageAt.height));
                        break;
                    case UDM_REQUEST_COMMAND_GET_FINGER_PRINT_IMAGE:
                        SendData(sFunc, EventType.FP, SignObjManager.GetFingerPrintImage(Convert.ToBoolean(requestGetFingerPrintImage.fpimageonly)));
                        return;
                    case UDM_REQUEST_COMMAND_GET_FP_FEATURE_BASE64_DATA:
                        SendData(sFunc, EventType.FP, SignObjManager.GetFPFeatureBase64Data());
                        return;
                    case UDM_REQUEST_COMMAND_SEND_TEXT_TO_DEVICE:
                        result = SignObjManager.SendTextToDevice(requestSendTextToDevice);
                        break;
                }
                SendResult(sFunc, result);
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog($"MainWindow::RunCommand() Exception ! Func={sFunc}, ex = {ex}");
                SendResult(sFunc, "false");
            }
        }

        private static string ToResult(bool bResult)
        {
            return bResult ? "true" : "false";
        }

        private void SendResult(string sFunc, string result)
        {
            Send(JsonConvert.SerializeObject(new ZENRINEXSignResponseEvent() { Func = sFunc, Result = result }));
        }

        private void SendData(string sFunc, EventType type, string data)
        {
            Send(JsonConvert.SerializeObject(new ZENRINEXSignResponseEvent_InnerCode()
            {
                Func = sFunc,
                Result = ToResult(!string.IsNullOrEmpty(data)),
                InnerCode = ((int)type).ToString(),
                Data = data,
            }));
        }

        // to the session that sent InitialDevice while it is there, else to all
        private void Send(string message)
        {
            if (initialDeviceSessionId != null && wsServer.IsCurrentSessionIdAlive(initialDeviceSessionId))
            {
                wsServer.SendMessageToSingleClient(initialDeviceSessionId, message);
            }
            else
            {
                wsServer.SendMessageToClients(message);
            }
        }
    }
}
