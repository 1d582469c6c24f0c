/*
 * Defines the JSON message shapes exchanged with a signing device. Each request class pairs a Func
 * name with that operation's parameters, and the two response classes return Func and Result, one
 * of them with extra data. Nearly all values, including sizes, colours and flags, are strings, so
 * callers must format numbers before sending. Only the send-text request names its JSON fields
 * with JsonProperty; the others take their property names as written, so renaming a property
 * changes the field name. Two structs hold pen samples and axis ranges, and three enums list
 * alignments, device models and event kinds.
 */
using System;
using System.Collections.Generic;
using WebSocketSharp;
using System.Net.WebSockets;

using System.Drawing.Imaging;

using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows;

using Newtonsoft.Json;
using MireLio;

namespace MireLio
{
    //初始化
    public class ZENRINEXSignRequestData_InitialDevice
    {
        /// <summary>
        /// Under Newtonsoft.Json's default settings a property left null is still written as JSON
        /// null, so set every field the device needs.
        /// </summary>
        public string Func { get; set; }
        public string id { get; set; }
        public string width { get; set; }
        public string height { get; set; }
    }
    //重置
    public class ZENRINEXSignRequestData_UnInitialDevice
    {
        public string Func { get; set; }
        public string id { get; set; }
    }
    //设置笔色
    public class ZENRINEXSignRequestData_SetPenColor
    {
        public string Func { get; set; }
        public string R { get; set; }
        public string G { get; set; }
        public string B { get; set; }
    }
    //设置笔宽
    public class ZENRINEXSignRequestData_SetPenWidth
    {
        public string Func { get; set; }
        public string width { get; set; }
    }
    //设置笔锋
    public class ZENRINEXSignRequestData_SetPenStyle
    {
        public string Func { get; set; }
        public string style { get; set; }
    }
    //保存截图
    public class ZENRINEXSignRequestData_SaveDrawingImage
    {
        public string Func { get; set; }
        public string type { get; set; }
        public string dpi { get; set; }
        public string path { get; set; }
    }
    //设置截取范围
    public class ZENRINEXSignRequestData_SetClip
    {
        public string Func { get; set; }
        public string width { get; set; }
        public string height { get; set; }
    }
    //显示设备二维码
    public class ZENRINEXSignRequestData_ShowDeviceInfoOnLCD
    {
        public string Func { get; set; }
        public string show { get; set; }
    }
    //获取设备信息
    public class ZENRINEXSignRequestData_GetDeviceInfo
    {
        public string Func { get; set; }
        public string type { get; set; }
    }
    //获取原始数据
    public class ZENRINEXSignRequestData_Encode
    {
        public string Func { get; set; }
        public string type { get; set; }
    }
    //解码原始数据
    public class ZENRINEXSignRequestData_Decode
    {
        public string Func { get; set; }
        public string type { get; set; }
        public string encodeContent { get; set; }
        public string path { get; set; }
    }
    //设置指纹图像显示位置
    public class ZENRINEXSignRequestData_SetDisplayedFPImageAt
    {
        public string Func { get; set; }
        /// <summary>
        /// All six values are strings: a canvas size, then a left, top, width and height.
        /// </summary>
        public string canvasWidth { get; set; }
        public string canvasHeight { get; set; }
        public string left { get; set; }
        public string top { get; set; }
        public string width { get; set; }
        public string height { get; set; }
    }
    //获取指纹数据
    public class ZENRINEXSignRequestData_GetFingerPrintImage
    {
        public string Func { get; set; }
        public string fpimageonly { get; set; }
    }
    //处理事件
    public class ZENRINEXSignResponseEvent
    {
        /// <summary>
        /// Holds only Func and Result; messages that also carry InnerCode and Data fit the class
        /// below.
        /// </summary>
        public string Func { get; set; }
        public string Result { get; set; }
    }
    //获取数据事件，指纹，压感等
    public class ZENRINEXSignResponseEvent_InnerCode
    {
        public string Func { get; set; }
        public string Result { get; set; }
        /// <summary>
        /// InnerCode and Data arrive as strings, so consumers must parse them themselves.
        /// </summary>
        public string InnerCode { get; set; }
        public string Data { get; set; }
    }
    //发送文本到终端设备显示
    public class ZENRINEXSignRequestData_SendTextToDevice
    {
        [JsonProperty("Func")]
        public string Func { get; set; }

        [JsonProperty("displayStringList")]
        public List<string> displayStringList { get; set; }

        /// <summary>
        /// These entries are plain ints matching AlignType's values 0 to 2, so cast the enum when
        /// filling the list.
        /// </summary>
        [JsonProperty("displayStringAlignmentList")]
        public List<int> displayStringAlignmentList { get; set; }

        [JsonProperty("displayStringFontSizeList")]
        public List<int> displayStringFontSizeList { get; set; }

        /// <summary>
        /// The byte prefix exists only in C#: JsonProperty writes these as displayStringColor_R, _G
        /// and _B. Each is limited to 0 to 255 and goes out as a JSON number, unlike the string R,
        /// G and B of the pen colour request.
        /// </summary>
        [JsonProperty("displayStringColor_R")]
        public byte byteDisplayStringColor_R { get; set; }

        [JsonProperty("displayStringColor_G")]
        public byte byteDisplayStringColor_G { get; set; }

        [JsonProperty("displayStringColor_B")]
        public byte byteDisplayStringColor_B { get; set; }
    }
    //获取压感需要 通信内容
    public struct tagPACKETS
    {
        /// <summary>
        /// A struct with public fields, so assigning a sample copies all five values.
        /// </summary>
        public int btn;
        public int X;
        public int Y;
        public int Press;
        public Boolean bStrokeEnd;
    }
    //获取压感需要
    public struct tagPPAXIS
    {
        /// <summary>
        /// A struct, so assigning a range copies both ends.
        /// </summary>
        public int axMin;
        public int axMax;
    }

    /// <summary>
    /// 文本对齐方式
    /// </summary>
    public enum AlignType
    {
        ALIGN_LEFT = 0,
        ALIGN_CENTER = 1,
        ALIGN_RIGHT = 2,
    }

    /// <summary>
    /// 设备型号
    /// </summary>
    public enum DEVICE_TYPE_ID
    {
        /// <summary>
        /// The numbering skips 1, so an int cast to this type can be a value with no name;
        /// Enum.IsDefined can check it.
        /// </summary>
        NONE_DEVICE = 0,
        PPL398_DEVICE = 2,
        PPLC700_DEVICE = 3,
        PPE640_DEVICE = 4,
        PPL500_DEVICE = 5,
        PPL401F_DEVICE = 6,
        PPL501F_DEVICE = 7,
    }

    /// <summary>
    /// 事件类型
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// INK is 0, so default(EventType) reads as an ink event.
        /// </summary>
        INK = 0,
        BUTTON_OK = 1,
        BUTTON_CANCEL = 2,
        FP = 3,
    }
}
