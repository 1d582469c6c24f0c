/*
 * Declares fixed-layout structures that carry display strings to native code, and a base class
 * whose virtual members are default placeholders for device-specific subclasses.
 * DisplayStringList.Create returns a list with all 50 slots filled with defaults. Every base-class
 * method ignores its arguments and does nothing, or returns false, 0 or null. No state is shared
 * between members, and no call order is enforced at this level.
 */
using System;
using System.Runtime.InteropServices;

namespace MireLio
{
    /// <summary>
    /// One string shown on the device display, with its alignment and font size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct DisplayString
    {
        /// <summary>
        /// With ByValTStr and the Unicode character set, the string is marshaled as an inline
        /// buffer of 64 UTF-16 characters. One of those characters is the null terminator, so
        /// longer text is cut to 63 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Str;
        public AlignType Align;
        /// <summary>
        /// Create sets this to 18 in every slot.
        /// </summary>
        public int DisplayWidth;
    }

    /// <summary>
    /// Fixed-size list of strings shown on the device display.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DisplayStringList
    {
        #region Fields
        /// <summary>
        /// Create starts this at 0 even though it fills all 50 Items, so the array length says
        /// nothing about how many entries are in use.
        /// </summary>
        public int ActualLength;
        /// <summary>
        /// ByValArray needs exactly 50 elements when the struct is marshaled. A null or shorter
        /// array cannot be laid out inline, which is one reason Create allocates the full size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        public DisplayString[] Items;
        #endregion Fields
        #region Methods
        /// <summary>
        /// A default-constructed struct leaves Items null. Create instead allocates all 50 entries
        /// and gives each an empty string, left alignment and width 18, so the list can be
        /// marshaled at once. Example: after Create, Items[49].Str is empty and ActualLength is 0.
        /// </summary>
        public static DisplayStringList Create()
        {
            DisplayStringList omDisplayStrList = new DisplayStringList();
            omDisplayStrList.ActualLength = 0;
            omDisplayStrList.Items = new DisplayString[50];
            for(int i = 0; i < omDisplayStrList.Items.Length; i++)
            {
                omDisplayStrList.Items[i].Str = string.Empty;
                omDisplayStrList.Items[i].Align = AlignType.ALIGN_LEFT;
                omDisplayStrList.Items[i].DisplayWidth = 18;
            }

            return omDisplayStrList;
        }
        #endregion Methods
    }

    /// <summary>
    /// Each virtual member here is a no-op or returns false, 0 or null, so behaviour comes only
    /// from overrides. Callers on an un-overridden instance must handle those values.
    /// </summary>
    public class SignObjInterface
    {
        #region Constants
        /// <summary>
        /// Format codes 1 to 5, one per image format.
        /// </summary>
        public const int B64FORMAT_BMP = 1;
        public const int B64FORMAT_JPG = 2;
        public const int B64FORMAT_PNG = 3;
        public const int B64FORMAT_GIF = 4;
        public const int B64FORMAT_TIFF = 5;

        /// <summary>
        /// Query codes 1 to 8, one per hardware property or action.
        /// </summary>
        public const int HW_GET_STATUS = 1;
        public const int HW_GET_AXIS_X = 2;
        public const int HW_GET_AXIS_Y = 3;
        public const int HW_GET_PRESSURE = 4;
        public const int HW_GET_VENDOR = 5;
        public const int HW_GET_PRODUCT = 6;
        public const int HW_GET_DRV_VER = 7;
        public const int HW_CLOSE = 8;

        public const int PPL398_SIGN_API_VERSION_LENGTH = 8;
        public const int PPL398_SIGN_API_PAD_ID_LENGTH = 10;
        public const int PPL398_SIGN_API_ID_BUFFER_LENGTH = 32;

        public const int PPL500_SIGN_API_VERSION_LENGTH = 8;
        public const int PPL500_SIGN_API_PAD_ID_LENGTH = 10;
        public const int PPL500_SIGN_API_ID_BUFFER_LENGTH = 32;

        public const int PPL501F_SIGN_API_VERSION_LENGTH = 8;
        public const int PPL501F_SIGN_API_PAD_ID_LENGTH = 10;
        /// <summary>
        /// Unlike the 398 and 500 entries, whose ID buffer length is 32, both the 501F and 401F
        /// entries use 10.
        /// </summary>
        public const int PPL501F_SIGN_API_ID_BUFFER_LENGTH = 10;

        public const int PPL401F_SIGN_API_VERSION_LENGTH = 8;
        public const int PPL401F_SIGN_API_PAD_ID_LENGTH = 10;
        public const int PPL401F_SIGN_API_ID_BUFFER_LENGTH = 10;

        public const int PPL1000_SIGN_API_PAD_ID_LENGTH = 10;

        public const int PPLC700_SIGN_API_PAD_ID_LENGTH = 10;

        public const int PPE640_SIGN_API_PAD_ID_LENGTH = 10;

        public const int ff = 7;
        #endregion Constants
        #region Functions

        /// <summary>
        /// The base version touches no device and reports failure with false, so an un-overridden
        /// instance is never initialized.
        /// </summary>
        public virtual bool InitialDevice(int id, IntPtr hWnd, int width, int height)
        {
            return false;
        }

        public virtual bool UninitialDevice()
        {
            return false;
        }

        /// <summary>
        /// Returns false by default, so a plain base instance always reports itself as not valid.
        /// </summary>
        public virtual bool IsValid()
        {
            return false;
        }

        public virtual void Clear()
        {
            return;
        }

        public virtual int GetSize()
        {
            return 0;
        }

        /// <summary>
        /// Returns null by default; callers must not assume a string is available.
        /// </summary>
        public virtual String GetPointer()
        {
            return null;
        }

        public virtual void SetPenWidth(int width)
        {
            return;
        }

        public virtual void SetPenStyle(int style)
        {
            return;
        }

        public virtual void SetPenColor(int R, int G, int B)
        {
            return;
        }

        public virtual String Encode(int type)
        {
            return null;
        }

        /// <summary>
        /// The base ignores the type, encoded string and path and returns null. An override must
        /// supply any decoding and file output.
        /// </summary>
        public virtual String Decode(int type, String encodeString, String path)
        {
            return null;
        }

        public virtual String GetDecodeFilePath()
        {
            return null;
        }

        public virtual void About()
        {
            return;
        }

        public virtual String GetDeviceInfo(int type)
        {
            return null;
        }

        public virtual void SetClip(int width, int height)
        {
            return;
        }

        public virtual String SaveDrawImage(int type, int dpi, String path)
        {
            return null;
        }

        public virtual String GetInks()
        {
            return null;
        }

        public virtual void ActiveTablet(bool isActive)
        {
            return;
        }

        public virtual String VersionID()
        {
            return null;
        }

        public virtual String PenID()
        {
            return null;
        }

        public virtual String PadID()
        {
            return null;
        }

        public virtual void DisplayDeviceInfoInLCD(bool bShow)
        {
            return;
        }

        public virtual void CloseLCD()
        {
            return;
        }

        public virtual void OpenLCD()
        {
            return;
        }

        public virtual String SaveDeviceData(String path, int index)
        {
            return null;
        }

        public virtual String ReadDeviceData(String path, int index)
        {
            return null;
        }

        public virtual String ClearDeviceData(int index)
        {
            return null;
        }

        /// <summary>
        /// 0 is the default result when no override reads the device's confirm or cancel key.
        /// </summary>
        public virtual int GetDeviceConfirmOrCancelKeyStatus()
        {
            return 0;
        }

        public virtual String SaveDrawVideo(int type, int fpsIndex, String path)
        {
            return null;
        }

        public virtual String GetDrawingVideoBase64Data()
        {
            return null;
        }

        public virtual String EnableSaveVideoData(bool bEnable)
        {
            return null;
        }

        public virtual String EnableMouse(bool bEnable)
        {
            return null;
        }

        public virtual String UpdateWebSignatureCanvasPosition(int nLeft, int nTop, int nWidth, int nHeight)
        {
            return null;
        }

        public virtual String SetDisplayedFPImageAt(int nCanvasWidth, int nCanvasHeight, int nLeft, int nTop, int nWidth, int nHeight)
        {
            return null;
        }

        public virtual String GetFingerPrintImage(bool bFPImageOnly)
        {
            return null;
        }

        public virtual String SaveFPImage(int type, int dpi, String path)
        {
            return null;
        }

        public virtual String GetSVGImageBase64Data()
        {
            return null;
        }

        public virtual String GetFPFeatureBase64Data()
        {
            return null;
        }
        /// <summary>
        /// The request object is ignored here and null is returned. Only an override can send text
        /// to a device.
        /// </summary>
        public virtual String SendTextToDevice(ZENRINEXSignRequestData_SendTextToDevice sendTextToDevice)
        {
            return null;
        }
        #endregion Functions
    }
}
