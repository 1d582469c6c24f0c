/*
 * Hosts a WebSocket endpoint on the loopback address and turns JSON requests from each connected
 * client into window messages for the main window. MyWebSocketServer owns the listener and
 * registers SignObj as the handler for path "/". It sends replies either to all sessions or to one
 * session id. Each SignObj instance serves one connection and carries the main window handle
 * copied in when the server creates it. Session lifetime is reported through static events on
 * SignObj, which every MyWebSocketServer subscribes to in its constructor to keep its own set of
 * live session ids. StartWSServer must succeed before any send, and the send methods return
 * without sending while no server is listening.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using WebSocketSharp;
using WebSocketSharp.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MireLio
{
    /// <summary>
    /// Holds at most one listener at a time in m_wsServer; Shutdown detaches it, so a later
    /// StartWSServer builds a fresh instance.
    /// </summary>
    public class MyWebSocketServer
    {
        /// <summary>
        /// Null until StartWSServer constructs a server, and null again after Shutdown. The send
        /// methods copy it to a local first, so a concurrent Shutdown that nulls the field cannot
        /// change the instance they are using mid-call.
        /// </summary>
        WebSocketSharp.Server.WebSocketServer? m_wsServer = null;
        /// <summary>
        /// Guards Shutdown against overlapping calls only: it is set on entry and cleared again in
        /// Shutdown's finally, so calls made one after another each run the full stop path.
        /// </summary>
        bool _isShuttingDown = false;
        /// <summary>
        /// Handed to every SignObj the service factory creates; the factory reads it per
        /// connection, so it must be set here before StartWSServer.
        /// </summary>
        nint m_MainWndHandle = IntPtr.Zero;
        public MyWebSocketServer(nint mainWndHandle)
        {
            m_MainWndHandle = mainWndHandle;
            // 订阅 SignObj 的全局事件（接收来自新连接会话的通知）
            SignObj.SessionOpened += OnSessionOpened;
            SignObj.SessionClosed += OnSessionClosed;
        }

        /// <summary>
        /// Finalizer: stops the listener and logs any error instead of letting it escape, since an
        /// exception thrown from a finalizer ends the process. It then detaches from the static
        /// SignObj events and empties the session set.
        /// </summary>
        ~MyWebSocketServer()
        {
            DebugWriter.WriteLog("MyWebSocketServer::~MyWebSocketServer() enter...");
            try
            {
                Shutdown();
            }
            catch (Exception exf)
            {
                DebugWriter.WriteLog("MyWebSocketServer::~MyWebSocketServer() Exception: " + exf);
            }
            SignObj.SessionOpened -= OnSessionOpened;
            SignObj.SessionClosed -= OnSessionClosed;
            _activeSessionIds.Clear();
            DebugWriter.WriteLog("MyWebSocketServer::~MyWebSocketServer() - leave !");
        }
        /// <summary>
        /// Returns true when a server is listening on the loopback address after the call. If a
        /// server is already listening, it returns true at once and nPort is ignored. Any exception
        /// is logged and yields false.
        /// </summary>
        public bool StartWSServer(int nPort)
        {
            DebugWriter.WriteLog($"MyWebSocketServer::StartWSServer() enter, port={nPort}");
            try
            {
                if (m_wsServer != null && m_wsServer.IsListening)
                {
                    DebugWriter.WriteLog("Server already listening.");
                    return true;
                }

                // if server instance exists but not listening, try to clean up
                if (m_wsServer != null)
                {
                    try
                    {
                        m_wsServer.Stop();
                    }
                    catch (Exception exOld)
                    {
                        DebugWriter.WriteLog("MyWebSocketServer::StartWSServer() stop old server exception: " + exOld.ToString());
                    }
                    finally
                    {
                        // Cleared in finally, so even a failed Stop leaves the field free for the
                        // new instance created below.
                        m_wsServer = null;
                    }
                }

                // Binding to IPAddress.Loopback accepts connections from this machine only.
                m_wsServer = new WebSocketSharp.Server.WebSocketServer(System.Net.IPAddress.Loopback, nPort);

                // 仅向同一路径注册一次服务；多次调用 AddWebSocketService 会触发 "A service with the same path already exists" 异常
                    if (!m_wsServer.WebSocketServices.Paths.Contains("/"))
                     {
                         // The factory runs once per incoming connection, so each session gets its
                         // own SignObj carrying the main window handle.
                         m_wsServer.AddWebSocketService<SignObj>("/", () =>
                        {
                            SignObj so = new SignObj();
                            so.m_MainWndHandle = m_MainWndHandle;
                            DebugWriter.WriteLog($"MyWebSocketServer::StartWSServer() created SignObj, ID={so.ID}, MainWndHandle=0x{m_MainWndHandle.ToInt64():X}");
                            return so;
                        });
                         DebugWriter.WriteLog("Service '/' added.");
                     }
                     else
                     {
                         DebugWriter.WriteLog("Service '/' already exists. Skip AddWebSocketService.");
                     }

                m_wsServer.Start();

                DebugWriter.WriteLog($"after call m_wsServer.Start(), IsListening={m_wsServer.IsListening}, Port={m_wsServer.Port}");

                // Reports the actual listening state rather than assuming that Start succeeded.
                return m_wsServer.IsListening;
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("MyWebSocketServer::StartWSServer(), Exception ! exc = " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Protects only the check-and-set of _isShuttingDown; the stop itself runs outside the
        /// lock.
        /// </summary>
        private readonly object _shutdownLock = new object();
        /// <summary>
        /// Takes the server out of m_wsServer before stopping it, so send calls that start
        /// afterwards see null and return early. Stop with CloseStatusCode.Away sends clients a
        /// going-away close. If that overload is missing at run time, the parameterless Stop is
        /// used instead; any other stop error is only logged.
        /// </summary>
        public void Shutdown()
        {
            lock (_shutdownLock)
            {
                if (_isShuttingDown)
                {
                    DebugWriter.WriteLog("MyWebSocketServer::Shutdown() called again - ignored.");
                    return;
                }
                _isShuttingDown = true;
            }
            DebugWriter.WriteLog("MyWebSocketServer::Shutdown() enter...");
            WebSocketSharp.Server.WebSocketServer? serverToStop = null;
            try
            {
                // Swapping the field out before stopping means a later StartWSServer starts from
                // null even if Stop throws.
                serverToStop = m_wsServer;
                m_wsServer = null;

                if (serverToStop != null)
                {
                    try
                    {
                        serverToStop.Stop(CloseStatusCode.Away, "Server shutdown");
                    }
                    catch (MissingMethodException mme)
                    {
                        DebugWriter.WriteLog("MyWebSocketServer::Shutdown(), MissingMethodException ! mme = " + mme.ToString());
                        serverToStop.Stop();
                        DebugWriter.WriteLog("MyWebSocketServer::Shutdown(), after call serverToStop.Stop()...");
                    }
                    catch (Exception exStop)
                    {
                        DebugWriter.WriteLog("MyWebSocketServer::Shutdown(), Exception ! exStop = " + exStop.ToString());
                    }
                    finally
                    {
                        serverToStop = null;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("MyWebSocketServer::Shutdown() Exception ! ex = " + ex.ToString());
            }
            finally
            {
                // Clearing the flag here lets Shutdown run again after a new StartWSServer.
                lock (_shutdownLock)
                {
                    _isShuttingDown = false;
                }
                DebugWriter.WriteLog("MyWebSocketServer::Shutdown() leave !");
            }
        }

        /// <summary>
        /// Sends message as text to every session on "/". The logged count is taken just before the
        /// broadcast, so it can differ from the number reached if sessions open or close in
        /// between. A null or stopped server or a missing service makes the call a no-op, and
        /// errors are logged, not thrown.
        /// </summary>
        public void SendMessageToClients(string message)
        {
            DebugWriter.WriteLog("MyWebSocketServer::SendMessageToClients() enter...");
            try
            {
                var server = m_wsServer;
                if (server == null || !server.IsListening)
                {
                    DebugWriter.WriteLog("MyWebSocketServer::SendMessageToClients() - server is null or not listening.");
                    return;
                }

                var service = server.WebSocketServices["/"];
                if (service == null)
                {
                    DebugWriter.WriteLog("MyWebSocketServer::SendMessageToClients() - service '/' not found.");
                    return;
                }

                int sessCount = service.Sessions.Count;
                service.Sessions.Broadcast(message);
                DebugWriter.WriteLog($"MyWebSocketServer::SendMessageToClients() Broadcast to {sessCount} sessions, message length={message?.Length ?? 0}");
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("MyWebSocketServer::SendMessageToClients() Exception ! ex = " + ex.ToString());
            }
            finally
            {
                DebugWriter.WriteLog("MyWebSocketServer::SendMessageToClients() - leave !");
            }
        }

        /// <summary>
        /// Sends message to the single session with id sessionId, the same id delivered by
        /// SessionOpened and returned by GetCurrentSessionIds. It returns without sending when no
        /// server is listening, and any exception is logged and swallowed.
        /// </summary>
        public void SendMessageToSingleClient(string sessionId, string message)
        {
            DebugWriter.WriteLog("MyWebSocketServer::SendMessageToSingleClient() enter, sessionId=" + sessionId);
            try
            {
                var server = m_wsServer;
                if (server == null || !server.IsListening)
                {
                    DebugWriter.WriteLog("Server is null or not listening.");
                    return;
                }

                var service = server.WebSocketServices["/"];
                if (service == null)
                {
                    DebugWriter.WriteLog("Service '/' not found.");
                    return;
                }

                service.Sessions.SendTo(message, sessionId);
                DebugWriter.WriteLog("MyWebSocketServer::SendMessageToSingleClient() SendTo OK.");
            }
            catch (Exception ex)
            {
                DebugWriter.WriteLog("MyWebSocketServer::SendMessageToSingleClient() Exception ! ex = " + ex.ToString());
            }
            finally
            {
                DebugWriter.WriteLog("MyWebSocketServer::SendMessageToSingleClient() - leave !");
            }
        }

        // 维护当前服务端的已连接 sessionIds（由外部事件回调填充/移除）
        private readonly object _sessionLock = new object();
        /// <summary>
        /// Filled and emptied only through the static SignObj events, so it receives ids from every
        /// SignObj that raises them, not only from sessions of this instance's listener; a repeated
        /// id is stored once.
        /// </summary>
        private readonly HashSet<string> _activeSessionIds = new HashSet<string>();

        private void OnSessionOpened(string sessionId)
        {
            lock (_sessionLock)
            {
                _activeSessionIds.Add(sessionId);
            }
            DebugWriter.WriteLog($"MyWebSocketServer::OnSessionOpened() - session added, ID={sessionId}");
        }

        /// <summary>
        /// Removing an id that is not present leaves the set unchanged, so a close without a
        /// matching open needs no special handling.
        /// </summary>
        private void OnSessionClosed(string sessionId)
        {
            lock (_sessionLock)
            {
                _activeSessionIds.Remove(sessionId);
            }
            DebugWriter.WriteLog($"MyWebSocketServer::OnSessionClosed() - session removed, ID={sessionId}");
        }

        // 获取当前 SessionID 列表
        public string[] GetCurrentSessionIds()
        {
            lock (_sessionLock)
            {
                // Returns a copy taken under the lock, so callers can iterate it while sessions
                // keep opening and closing.
                return _activeSessionIds.ToArray();
            }
        }

        // 判断给定 sessionId 是否当前存活
        public bool IsCurrentSessionIdAlive(string sessionId)
        {
            lock (_sessionLock)
            {
                // The answer reflects the set at the moment of the call; the session can close
                // right after.
                return _activeSessionIds.Contains(sessionId);
            }
        }
    }
    /// <summary>
    /// One instance per WebSocket connection. It parses each incoming frame as JSON, dispatches on
    /// its "Func" field, and reports open and close through the static events.
    /// </summary>
    public class SignObj : WebSocketBehavior
    {
        /// <summary>
        /// Set by the server's factory right after construction; every command from this session is
        /// posted to this handle.
        /// </summary>
        public nint m_MainWndHandle = IntPtr.Zero;
        /// <summary>
        /// Static, so one subscription covers the sessions of every SignObj; the argument is the
        /// session id.
        /// </summary>
        public static event Action<string>? SessionOpened;
        public static event Action<string>? SessionClosed;
        public string SessionId => this.ID;

        protected override void OnOpen()
        {
            DebugWriter.WriteLog($"SignObj::OnOpen() - New session opened, ID={this.ID}, RemoteEndpoint={this.Context?.UserEndPoint?.ToString()}");
            // Subscribers receive the same ID that SendMessageToSingleClient and SendPacket
            // target.
            SessionOpened?.Invoke(this.ID);
            base.OnOpen();
        }

        protected override void OnClose(CloseEventArgs e)
        {
            DebugWriter.WriteLog($"SignObj::OnClose() - Session closed, ID={this.ID}, Code={e.Code}, Reason={e.Reason}, WasClean={e.WasClean}");
            // Fires for every close, clean or not, so the id leaves the live set whatever the
            // close code.
            SessionClosed?.Invoke(this.ID);
            base.OnClose(e);
        }

        /// <summary>
        /// Expects a JSON object in the frame. A message whose "Func" is missing or not one of the
        /// names below is parsed and logged but triggers nothing. Each known name posts its own
        /// command id to the main window. Names that carry parameters first deserialize the whole
        /// frame into the matching request type and pass it to a MainWindow update method, so the
        /// posted message itself carries only the command id.
        /// </summary>
        protected override void OnMessage(MessageEventArgs e)
        {
            DebugWriter.WriteLog($"SignObj::OnMessage() - ID={this.ID}, IsText={e.IsText}, IsBinary={e.IsBinary}, DataLen={e.Data?.Length ?? 0}");
            // Parse JSON message
            String sText = e.Data;
            JObject oInfo = JObject.Parse(sText);
            DebugWriter.WriteLog($"SignObj::OnMessage(), obj = {oInfo}");
            if (oInfo.ContainsKey("Func"))
            {
                // The explicit string cast yields null for a JSON null value, which matches no
                // branch.
                String sFunc = (String)oInfo["Func"];
                DebugWriter.WriteLog($"SignObj::OnMessage(), Rx Func=" + sFunc);
                if (sFunc == "InitialDevice")
                {
                    ZENRINEXSignRequestData_InitialDevice? oInitialDeviceInfo = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_InitialDevice>(sText);
                    bool bDiffDeviceID = false;
                    // Nothing is posted when this returns false; when it returns true,
                    // bDiffDeviceID selects between the two paths below.
                    if (MainWindow.UpdateRequestData_InitialDevice(oInitialDeviceInfo, this.ID, ref bDiffDeviceID))
                    {
                        if (bDiffDeviceID)
                        {
                            // An uninitialize request for the same id is stored first. The uninit
                            // command is then posted with wParam 1, which sets it apart from the
                            // plain UnInitialDevice request that posts wParam 0.
                            MainWindow.UpdateRequestData_UnInitialDevice(new ZENRINEXSignRequestData_UnInitialDevice() { Func = "UnInitialDevice", id = oInitialDeviceInfo.id });
                            DebugWriter.WriteLog("SignObj::OnMessage(), Rx Func=InitialDevice, b4 call PM(...UDM_REQUEST_COMMAND_UNINIT_DEVICE...)");
                            MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_UNINIT_DEVICE, 1, 0);
                            DebugWriter.WriteLog("SignObj::OnMessage(), Rx Func=InitialDevice, after call PM(...UDM_REQUEST_COMMAND_UNINIT_DEVICE...)");
                        }
                        else
                        {
                            MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_INIT_DEVICE, 0, 0);
                            DebugWriter.WriteLog("SignObj::OnMessage(), Rx Func=InitialDevice, PM(...UDM_REQUEST_COMMAND_INIT_DEVICE...)");
                        }
                    }
                }
                else if (sFunc == "UnInitialDevice")
                {
                    ZENRINEXSignRequestData_UnInitialDevice? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_UnInitialDevice>(sText);
                    // The uninit command is posted only when the update call returns true.
                    if (MainWindow.UpdateRequestData_UnInitialDevice(oInfoLocalData))
                    {
                        MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_UNINIT_DEVICE, 0, 0);
                        DebugWriter.WriteLog("SignObj::OnMessage(), Rx Func=UnInitialDevice, PM(...UDM_REQUEST_COMMAND_UNINIT_DEVICE...)");
                    }
                }
                else if (sFunc == "GetAboutInfo")
                {
                    // Requests without parameters post the command directly, with nothing stored
                    // beforehand.
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_GET_ABOUT_INFO, 0, 0);
                }
                else if (sFunc == "Clear")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_CLEAR, 0, 0);
                }
                else if (sFunc == "SetPenColor")
                {
                    ZENRINEXSignRequestData_SetPenColor? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_SetPenColor>(sText);
                    // Unlike InitialDevice and UnInitialDevice, no result is checked here: the
                    // command is posted whatever the update call did.
                    MainWindow.UpdateRequestData_SetPenColor(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_SET_PEN_COLOR, 0, 0);

                }
                else if (sFunc == "SetPenWidth")
                {
                    ZENRINEXSignRequestData_SetPenWidth? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_SetPenWidth>(sText);
                    MainWindow.UpdateRequestData_SetPenWidth(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_SET_PEN_WIDTH, 0, 0);
                }
                else if (sFunc == "SetPenStyle")
                {
                    ZENRINEXSignRequestData_SetPenStyle? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_SetPenStyle>(sText);
                    MainWindow.UpdateRequestData_SetPenStyle(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_SET_PEN_STYLE, 0, 0);
                }
                else if (sFunc == "SaveDrawingImage")
                {
                    ZENRINEXSignRequestData_SaveDrawingImage? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_SaveDrawingImage>(sText);
                    MainWindow.UpdateRequestData_SaveDrawingImage(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_SAVE_DRAWING_IMAGE, 0, 0);
                }
                else if (sFunc == "GetSize")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_GET_SIZE, 0, 0);
                }
                else if (sFunc == "GetPointer")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_GET_POINTER, 0, 0);
                }
                else if (sFunc == "SetClip")
                {
                    ZENRINEXSignRequestData_SetClip? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_SetClip>(sText);
                    MainWindow.UpdateRequestData_SetClip(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_SET_CLIP, 0, 0);
                }
                else if (sFunc == "PadID")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_PAD_ID, 0, 0);
                }
                else if (sFunc == "PenID")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_PEN_ID, 0, 0);
                }
                else if (sFunc == "VersionID")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_VERSION_ID, 0, 0);
                }
                else if (sFunc == "ShowDeviceInfoOnLCD")
                {
                    ZENRINEXSignRequestData_ShowDeviceInfoOnLCD? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_ShowDeviceInfoOnLCD>(sText);
                    MainWindow.UpdateRequestData_ShowDeviceInfoOnLCD(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_SHOW_DEVICE_INFO_ON_LCD, 0, 0);
                }
                else if (sFunc == "OpenLCD")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_OPEN_LCD, 0, 0);
                }
                else if (sFunc == "CloseLCD")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_CLOSE_LCD, 0, 0);
                }
                else if (sFunc == "GetDeviceInfo")
                {
                    ZENRINEXSignRequestData_GetDeviceInfo? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_GetDeviceInfo>(sText);
                    MainWindow.UpdateRequestData_GetDeviceInfo(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_GET_DEVICE_INFO, 0, 0);
                }
                else if (sFunc == "Encode")
                {
                    ZENRINEXSignRequestData_Encode? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_Encode>(sText);
                    MainWindow.UpdateRequestData_Encode(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_ENCODE, 0, 0);
                }
                else if (sFunc == "Decode")
                {
                    ZENRINEXSignRequestData_Decode? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_Decode>(sText);
                    MainWindow.UpdateRequestData_Decode(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_DECODE, 0, 0);
                }
                else if (sFunc == "GetDecodeFilePath")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_GET_DECODE_FILE_PATH, 0, 0);
                }
                else if (sFunc == "GetInks")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_GET_INKS, 0, 0);
                }
                else if (sFunc == "SetDisplayedFPImageAt")
                {
                    ZENRINEXSignRequestData_SetDisplayedFPImageAt? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_SetDisplayedFPImageAt>(sText);
                    MainWindow.UpdateRequestData_SetDisplayedFPImageAt(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_SET_DISPLAYED_FP_IMAGE_AT, 0, 0);
                }
                else if (sFunc == "GetFingerPrintImage")
                {
                    ZENRINEXSignRequestData_GetFingerPrintImage? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_GetFingerPrintImage>(sText);
                    MainWindow.UpdateRequestData_GetFingerPrintImage(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_GET_FINGER_PRINT_IMAGE, 0, 0);
                }
                else if (sFunc == "GetFPFeatureBase64Data")
                {
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_GET_FP_FEATURE_BASE64_DATA, 0, 0);
                }
                else if (sFunc == "SendTextToDevice")
                {
                    ZENRINEXSignRequestData_SendTextToDevice? oInfoLocalData = JsonConvert.DeserializeObject<ZENRINEXSignRequestData_SendTextToDevice>(sText);
                    MainWindow.UpdateRequestData_SendTextToDevice(oInfoLocalData);
                    MainWindow.PostMessage(m_MainWndHandle, MainWindow.UDM_REQUEST_COMMAND_SEND_TEXT_TO_DEVICE, 0, 0);
                }
            }
            DebugWriter.WriteLog($"SignObj::OnMessage(), Rx Func=InitialDevice, b4 call base.OnMessage(e)");
            // The base handler runs for every message, whether or not its Func matched a branch.
            base.OnMessage(e);
            DebugWriter.WriteLog($"SignObj::OnMessage(), Rx Func=InitialDevice, after call base.OnMessage(e)");
        }

        /// <summary>
        /// Only logs the error details with the session id before deferring to the base handler.
        /// </summary>
        protected override void OnError(ErrorEventArgs e)
        {
            DebugWriter.WriteLog($"SignObj::OnError() - ID={this.ID}, Message={e.Message}, Exception={e.Exception}");
            base.OnError(e);
        }

        /// <summary>
        /// Sends message to this session only while its state is Open; in any other state the send
        /// is skipped with a log line. Send errors are logged rather than thrown.
        /// </summary>
        public void SendPacket(string message)
        {
            try
            {
                if (this.State == WebSocketState.Open)
                {
                    this.Send(message);
                    DebugWriter.WriteLog($"SignObj::SendPacket() - ID={this.ID}, MessageLength={message?.Length ?? 0}");
                }
                else
                {
                    DebugWriter.WriteLog($"SignObj::SendPacket() - ID={this.ID} not in Open state (State={this.State}), skip send.");
                }
            }
            catch (Exception exs)
            {
                DebugWriter.WriteLog($"SignObj::SendPacket() Exception - ID={this.ID}, ex={exs}");
            }
        }
    }
}
