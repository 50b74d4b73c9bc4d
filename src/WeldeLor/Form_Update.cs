/*
 * Runs a firmware update in two stages, dongle first and then headset, inside one borderless
 * window. The shared state is Common.updateInfo.updating_stage: 0 reads and updates the dongle, 1
 * means the dongle is current and waits for Next, 2 reads and updates the headset, and 3 means the
 * headset is current. Device plug events from DeviceListener and result callbacks from the SDK
 * both drive the flow. Callbacks are queued under mLock, drained by a worker thread and replayed
 * on the UI thread with BeginInvoke. A version read decides whether an update is offered, progress
 * 100 applies the new firmware, and a watchdog shows a timeout dialog every 35 seconds until the
 * device reports back or three dialogs have been acknowledged.
 */
using MelriZa;
using static MelriZa.AirohaDFUInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace WeldeLor
{
    /// <summary>
    /// The flags below are shared by the UI thread, the message pump and three BackgroundWorkers,
    /// and the flow depends on which of them is set when each SDK message is replayed.
    /// </summary>
    public class Form_Update : Form
    {
        /// <summary>
        /// Holds the cursor position at mouse-down, relative to whichever control received it;
        /// MouseMove adds the offset from it to Left and Top to drag the borderless window.
        /// </summary>
        Point lastPoint;
        /// <summary>
        /// Reports arrival and removal of the two VID/PID pairs registered in OnInitialization; it
        /// receives the window messages forwarded by WndProc.
        /// </summary>
        readonly DeviceListener deviceListener = new DeviceListener();
        Common.VidPid dgVidPid, hsVidPid;
        /// <summary>
        /// Keeping the delegate in a field keeps it from being collected while it is registered
        /// with the SDK; each Initialize method points it at its own handler.
        /// </summary>
        SDK_ApiResultCallback resultCallback;
        INIT_PARAM init_dongle_param, init_headset_param;
        /// <summary>
        /// Cleared after the first version reply is shown, so a repeated reply cannot redraw the
        /// page a second time.
        /// </summary>
        bool isDongleRead = false;            // should read dongle device information
        bool isHeadsetRead = false;           // should read headset device information
        /// <summary>
        /// The running message pump (FWUpdateResult); startMsgThread replaces it and stopMsgThread
        /// sets it back to null.
        /// </summary>
        Thread mMsgProcessThread;
        /// <summary>
        /// Loop condition of the pump, cleared by stopMsgThread before the thread is aborted.
        /// </summary>
        bool isRunning = false;
        /// <summary>
        /// Set when an EVT_SECURITY_INFO text contains "Start to reconnect" and cleared on
        /// "REBOOT_FAIL"; while it is set, plug events and timeout dialogs leave the SDK session
        /// open instead of reopening it.
        /// </summary>
        bool devisreconnect = false;
        /// <summary>
        /// Set right after ApplyNewFirmwareEx is called; it keeps the watchdog loop alive and is
        /// the condition under which DFU_COMPLETED or SAME_FW_VERSION finishes a stage.
        /// </summary>
        bool isApplyNewFw = false;            // true, Dongle or headset apply to new FW
        /// <summary>
        /// Set from the result of the update worker; it switches plug events into reconnect mode
        /// and makes the pump ignore version replies.
        /// </summary>
        bool isUpdatingStep = false;          // true, is updating
        /// <summary>
        /// Only true after a progress value below 100 has been seen, and it is cleared again at
        /// 100, so the DFU error statuses raise the retry dialog only in the middle of a transfer.
        /// </summary>
        bool isFinishUpdate = false;          // true, update completed at first time
        /// <summary>
        /// Counts timeout dialogs the user has acknowledged; the watchdog loop stops at 3.
        /// </summary>
        int reconnretry = 0;                  // The reconnect retry count
        /// <summary>
        /// Set when a timeout dialog is acknowledged while the target device is absent; from then
        /// on, an arrival during the update reopens the SDK session.
        /// </summary>
        bool checkdevconn = false;
        /// <summary>
        /// Reset by the update worker and set by the first progress message, so the FotaPingTask
        /// path applies firmware only before any progress has been seen.
        /// </summary>
        bool FWupdated = false;
        /// <summary>
        /// Updated only while isUpdatingStep is true; outside an update these keep their last
        /// value.
        /// </summary>
        bool isDgConn = false, isHsConn = false;
        /// <summary>
        /// ParseFWFile writes the stage's image to these paths before the transfer, and FormClosing
        /// deletes both.
        /// </summary>
        string dongle_fw_file_path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"donglefw.bin";
        string headset_fw_file_path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"headsetfw.bin";
        /// <summary>
        /// Stays -1 until GetDeviceHandleEx returns a handle after a successful initialisation.
        /// </summary>
        int dongle_conn_handle = -1;
        int headset_conn_handle = -1;

        /// <summary>
        /// Guards msgQueue between the SDK callbacks that enqueue and the pump that dequeues.
        /// </summary>
        object mLock = new object();
        readonly Queue<AirohaMessage> msgQueue = new Queue<AirohaMessage>();
        readonly log4net.ILog gLog = log4net.LogManager.GetLogger("UPDATING");
        SDK_LogCallback logCallback;

        private IContainer components = null;
        private CustomerFirmwareUpdater.MyButton buttonNext;
        private CustomerFirmwareUpdater.MyButton buttonCancel;
        private Label labelHeader;
        private Label labelUpdatefw;
        private Label labelUpdateprogress;
        private Label label_target_ver;
        private Label label_cur_ver;
        private Label labelPromptMessage;
        private CustomProgressBar.CustomProgressBar progressBarupdate;
        private Label labelStep2;
        private Label labelStep1;
        private Label labelPrompt1;
        private Label labelPrompt2;
        private BackgroundWorker backgroundWorker_update;
        private BackgroundWorker backgroundWorker_reconnect_timeout;
        private BackgroundWorker backgroundWorker_connect_device;

        public Form_Update()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The UI culture is set on this thread before any ResourceStr text is read, so the lookups
        /// that follow use the chosen language.
        /// </summary>
        private void Form_Update_Load(object sender, EventArgs e)
        {
            CLocalize locale = CLocalize.getInstance();
            Thread.CurrentThread.CurrentUICulture = locale.getCulture();

            buttonCancel.Text = Localization.ResourceStr.cancel;

            DoubleBuffered = true;
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);

            // The same formatted title becomes the window text and the header; the dialogs later
            // reuse labelHeader.Text as their caption.
            labelHeader.Text = Text = string.Format(Localization.ResourceStr.Title, Common.updateInfo.product_name.ToUpper());
            labelHeader.ForeColor = Common.greendarktheme;
            if (Common.fordummy)
            {
                labelHeader.Text += " (DUMMY)";
            }

            // Called last, after the header and styles are set, because it immediately starts
            // device detection and a first dongle read.
            OnInitialization();
        }

        /// <summary>
        /// Lays out the page for the current stage, registers both device IDs with the listener and
        /// tries to open the dongle at once. Stages 0 and 2 show a connect prompt with Next
        /// disabled until a version read enables it. Stage 3 or higher shows the finished page with
        /// Next active.
        /// </summary>
        void OnInitialization()
        {
            // A form opened at stage 1, after the dongle finished, is moved to 2 so it starts on
            // the headset connect page.
            if (Common.updateInfo.updating_stage == 1)
            {
                Common.updateInfo.updating_stage = 2;
            }

            // At stage 0 or 2 the button is captioned update and disabled; OnCompareDeviceVersion
            // later enables it, and its caption decides which branch buttonNext_Click takes.
            if (Common.updateInfo.updating_stage == 0)
            {
                BackgroundImage = Properties.Resources.BlackShark_V2_HyperSpeed__Odessa_T2W_____Dongle__Step_1;

                labelStep1.Text = Localization.ResourceStr.connectdongle;
                labelStep2.Text = string.Empty;

                labelStep1.ForeColor = Common.greendarktheme;
                labelStep2.ForeColor = Common.lightgray;

                labelStep2.Visible = false;

                buttonNext.Enabled = false;
                buttonNext.Text = Localization.ResourceStr.update;
                buttonNext.BackgroundImage = Properties.Resources.button_update_disabled;
                buttonNext.ForeColor = Common.btnfontcolor;
            }
            else if (Common.updateInfo.updating_stage == 2)
            {
                BackgroundImage = Properties.Resources.BlackShark_V2_HyperSpeed__Odessa_T2W_____Headset_Step_1;

                labelStep1.Text = Localization.ResourceStr.connectheadset;
                labelStep2.Text = string.Empty;

                labelStep1.ForeColor = Common.greendarktheme;
                labelStep2.ForeColor = Common.lightgray;

                labelStep2.Visible = false;

                buttonNext.Enabled = false;
                buttonNext.Text = Localization.ResourceStr.update;
                buttonNext.BackgroundImage = Properties.Resources.button_update_disabled;
                buttonNext.ForeColor = Common.btnfontcolor;
            }
            else
            {
                BackgroundImage = Properties.Resources.BlackShark_V2_HyperSpeed__Odessa_T2W_____Headset_Step_2;

                labelStep1.Text = Localization.ResourceStr.connectdongle;
                labelStep2.Text = Localization.ResourceStr.poweronheadset;

                labelStep1.ForeColor = Common.greendarktheme;
                labelStep2.ForeColor = Common.greendarktheme;
                labelStep2.Visible = true;

                buttonNext.Enabled = true;
                buttonNext.Text = Localization.ResourceStr.next;
                buttonNext.BackgroundImage = Properties.Resources.button_update_normal;
                buttonNext.ForeColor = Common.btnfontcolor;
            }

            label_cur_ver.Text = string.Empty;
            label_target_ver.Text = string.Empty;
            label_cur_ver.ForeColor = Common.lightgray;
            label_target_ver.ForeColor = Common.lightgray;

            labelUpdatefw.Visible = false;
            labelUpdateprogress.Visible = false;
            progressBarupdate.Visible = false;

            labelPromptMessage.Visible = true;
            labelPromptMessage.Text = string.Empty;
            labelPromptMessage.ForeColor = Common.greendarktheme;

            labelPrompt1.Visible = false;
            labelPrompt2.Visible = false;

            // Both pairs are registered whatever the stage; DeviceListener_RaiseDeviceEvent
            // filters events by stage itself.
            dgVidPid = new Common.VidPid(Common.updateInfo.dongle_VID, Common.updateInfo.dongle_PID);
            deviceListener.AddDevice(dgVidPid);

            hsVidPid = new Common.VidPid(Common.updateInfo.headset_VID, Common.updateInfo.headset_PID);
            deviceListener.AddDevice(hsVidPid);

            // The handler is attached before Start, so events raised by the listener from then on
            // reach it.
            deviceListener.RaiseDeviceEvent += DeviceListener_RaiseDeviceEvent;

            // The listener is bound to this window's handle; WndProc forwards every window message
            // to it.
            deviceListener.Start(Handle);

            logCallback = new SDK_LogCallback(Log_Output);

            // Runs at every stage, but at stage 2 the pump ignores dongle replies, because its
            // dongle branches also require updating_stage 0.
            IsDongleConnected();
        }

        /// <summary>
        /// Works in two modes. During an update it records connect state, and once firmware is
        /// applied and checkdevconn is set, it reopens the SDK when the stage's device returns,
        /// unless the SDK reports its own reconnect. Outside an update it waits after an arrival of
        /// the stage's device and opens it. The headset gets up to three IsHeadsetConnected calls,
        /// each of which tries twice, so up to six InitializeHeadset attempts.
        /// </summary>
        void DeviceListener_RaiseDeviceEvent(object sender, DeviceListenerEvent e)
        {
            if (isUpdatingStep)
            {
                // Only two IDs are registered, so any event not for the dongle is treated as the
                // headset.
                if (e.GetVidPid() == dgVidPid)
                {
                    isDgConn = e.IsConnected();
                    gLog.Info("Dongle is connected: " + isDgConn);
                }
                else
                {
                    isHsConn = e.IsConnected();
                    gLog.Info("Headset is connected: " + isHsConn);
                }
                // checkdevconn is set only by an acknowledged timeout dialog that found the device
                // absent, so before that, reconnection is left to the SDK messages and the
                // watchdog.
                if (isApplyNewFw && checkdevconn)
                {
                    if (Common.updateInfo.updating_stage == 0 && isDgConn)
                    {
                        if (!devisreconnect)
                        {
                            // The old pump and session are torn down before reinitialising, and
                            // the device is given a second to settle; IsDongleConnected then
                            // starts a new pump that receives the completion status.
                            stopMsgThread();
                            CloseAirohaSDKEx();
                            gLog.Info("stopMsgThread()-->CloseAirohaSDKEx()");

                            Thread.Sleep(1000);

                            IsDongleConnected();
                        }
                    }
                    else if (Common.updateInfo.updating_stage == 2 && isHsConn && !devisreconnect)
                    {
                        // Same reopen sequence for the headset stage, with the reconnect check
                        // folded into the condition.
                        stopMsgThread();
                        CloseAirohaSDKEx();
                        gLog.Info("stopMsgThread()-->CloseAirohaSDKEx()");

                        Thread.Sleep(1000);

                        IsHeadsetConnected();
                    }
                }
            }
            else
            {
                // Outside an update only arrivals count, and only of the device for the current
                // stage; removals and stage 1 or 3 events do nothing.
                if (Common.updateInfo.updating_stage == 0)
                {
                    if (e.GetVidPid() == dgVidPid && e.IsConnected())
                    {
                        // Half a second passes between arrival and opening the SDK; the sleep runs
                        // on the thread that delivered the event.
                        Thread.Sleep(500);
                        IsDongleConnected();
                    }
                }
                else if (Common.updateInfo.updating_stage == 2)
                {
                    if (e.GetVidPid() == hsVidPid && e.IsConnected())
                    {
                        Thread.Sleep(500);

                        // Each failed attempt is followed by a 200 ms pause before the next, for
                        // three calls in total.
                        bool result = IsHeadsetConnected();

                        if (!result)
                        {
                            Thread.Sleep(200);

                            result = IsHeadsetConnected();

                            if (!result)
                            {
                                Thread.Sleep(200);
                                IsHeadsetConnected();
                            }
                        }
                    }
                }
            }       // end if (isUpdatingStep)
        }

        /// <summary>
        /// Every message reaches the listener first and is then handled normally, so device
        /// notifications never bypass the base window procedure.
        /// </summary>
        protected override
        void WndProc(ref Message m)
        {
            deviceListener.Process(ref m);
            base.WndProc(ref m);
        }

        /// <summary>
        /// Opens an SDK session for the dongle over USB and fetches its handle. The VID and PID are
        /// parsed as hex, so "1A2B" becomes 6699. A string that is not hex, or one above FFFF,
        /// throws and makes this return false.
        /// </summary>
        bool InitializeDongle()
        {
            try
            {
                // The callback is chosen before the parameters are built, so result_cb routes the
                // replies of this session to updateDongleResult.
                resultCallback = updateDongleResult;

                ushort VID = Convert.ToUInt16(Common.updateInfo.dongle_VID, 16);
                ushort PID = Convert.ToUInt16(Common.updateInfo.dongle_PID, 16);

                init_dongle_param = new INIT_PARAM
                {
                    vid = VID,
                    pid = PID,
                    conn_dev_type = (byte)AirohaConnType.AIR_MANAGER_BY_USB,        // 2 , dongle
                    target_dev_type = (byte)AirohaRoleType.CONNID_TYPE_SP,          // 0
                    log_cb = null,
                    result_cb = resultCallback
                };

                int result = InitializeAirohaSDKEx(init_dongle_param);
                gLog.Info("SDK_ApiResultCallback(updateDongleResult)-->InitializeAirohaSDKEx(init_dongle_param).");

                // Only -1 is treated as failure; any other value counts as success.
                if (result != -1)
                {
                    // Arms the pump: when the module is found it requests DFU info, and the first
                    // version reply is shown.
                    isDongleRead = true;
                    gLog.Info("InitializeAirohaSDKEx: success --> GetDeviceHandleEx(init_dongle_param).");
                    dongle_conn_handle = GetDeviceHandleEx(init_dongle_param);
                    return true;
                }
                else
                {
                    // On failure the session is closed, so the retry in IsDongleConnected starts
                    // from a closed state.
                    CloseAirohaSDKEx();
                    gLog.Info("InitializeAirohaSDKEx: fail -->CloseAirohaSDKEx().");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                gLog.Error(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Same sequence as InitializeDongle for the headset, which is reached as an agent over a
        /// dual BLE/BR connection, with replies routed to updateHeadsetResult.
        /// </summary>
        bool InitializeHeadset()
        {
            try
            {
                ushort VID = Convert.ToUInt16(Common.updateInfo.headset_VID, 16);
                ushort PID = Convert.ToUInt16(Common.updateInfo.headset_PID, 16);

                init_headset_param = new INIT_PARAM
                {
                    vid = VID,
                    pid = PID,
                    conn_dev_type = (byte)AirohaConnType.AIR_AGENT_BY_BLE_BR_DUAL,  // 0 , headset
                    target_dev_type = (byte)AirohaRoleType.CONNID_TYPE_SP,          // 0
                    log_cb = null
                };

                // result_cb is set after the initializer, but before InitializeAirohaSDKEx
                // receives the struct.
                resultCallback = updateHeadsetResult;
                init_headset_param.result_cb = resultCallback;

                int result = InitializeAirohaSDKEx(init_headset_param);

                gLog.Info("SDK_ApiResultCallback(updateHeadsetResult)-->InitializeAirohaSDKEx(init_headset_param).");

                if (result != -1)
                {
                    isHeadsetRead = true;
                    headset_conn_handle = GetDeviceHandleEx(init_headset_param);
                    gLog.Info("InitializeAirohaSDKEx: success --> GetDeviceHandleEx(init_headset_param).");
                    return true;
                }
                else
                {
                    CloseAirohaSDKEx();
                    gLog.Info("InitializeAirohaSDKEx: fail -->CloseAirohaSDKEx().");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                gLog.Error(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Tries InitializeDongle twice, 200 ms apart, and blocks the calling thread during the
        /// pause; the pump is started only after a success, and its result says whether the dongle
        /// answered.
        /// </summary>
        bool IsDongleConnected()
        {
            bool result = InitializeDongle();
            if (result)
            {
                startMsgThread();
            }
            else
            {
                // The second attempt comes only after a failure, and a failed attempt has already
                // closed the session.
                Thread.Sleep(200);
                result = InitializeDongle();
                if (result)
                {
                    startMsgThread();
                }
            }

            return result;      // true, the dongle is connected
        }

        /// <summary>
        /// Headset counterpart of IsDongleConnected, with the same two attempts, 200 ms pause and
        /// pump start.
        /// </summary>
        bool IsHeadsetConnected()
        {
            bool result = InitializeHeadset();
            if (result)
            {
                startMsgThread();
            }
            else
            {
                Thread.Sleep(200);
                result = InitializeHeadset();
                if (result)
                {
                    startMsgThread();
                }
            }

            return result;      // true, the headset is connected
        }

        /// <summary>
        /// SDK callback for dongle sessions; it copies the result into an AirohaMessage and queues
        /// it, and the pump replays it later on the UI thread.
        /// </summary>
        void updateDongleResult(Result result)
        {
            lock (mLock)
            {
                var msg = new AirohaMessage
                {
                    statusCode = result.statusCode,     // status code
                    msgID = result.msgID,               // message ID
                    extra1 = result.extra1,             // Important information
                    extra2 = result.extra2,             // Important information
                    extra3 = result.extra3,             // Important information
                    data3_raw = result.extra3
                };

                // Enqueuing and logging share the lock, so the order of the log lines matches the
                // order of the queue.
                msgQueue.Enqueue(msg);

                // for debug
                string s = string.Format("Dongle: Status Code:{0:D}, Message ID:{1:D}, extra1:{2:f}, extra2:{3:f}, extra3:{4}", 
                    msg.statusCode, msg.msgID, msg.extra1, msg.extra2, Encoding.Default.GetString(msg.extra3).Trim('\0'));
                gLog.Info(s);
            }
        }

        /// <summary>
        /// Shares the queue with the dongle handler, so the pump cannot tell the source of a
        /// message and goes by updating_stage instead.
        /// </summary>
        void updateHeadsetResult(Result result)
        {
            lock (mLock)
            {
                var msg = new AirohaMessage
                {
                    statusCode = result.statusCode,     // status code
                    msgID = result.msgID,               // message ID
                    extra1 = result.extra1,             // Important information
                    extra2 = result.extra2,             // Important information
                    extra3 = result.extra3,             // Important information
                    data3_raw = result.extra3
                };

                msgQueue.Enqueue(msg);

                // for debug
                string s = string.Format("Headset: Status Code:{0:D}, Message ID:{1:D}, extra1:{2:f}, extra2:{3:f}, extra3:{4}", 
                    msg.statusCode, msg.msgID, msg.extra1, msg.extra2, Encoding.Default.GetString(msg.extra3).Trim('\0'));
                gLog.Info(s);
            }
        }

        /// <summary>
        /// The old pump is stopped before the queue is cleared, so two pumps never drain it
        /// together and messages from a closed session are not replayed to the new one.
        /// </summary>
        void startMsgThread()
        {
            // Stopping first also covers calls that arrive while a pump is still running.
            stopMsgThread();

            lock (mLock)
            {
                // Any message already queued is dropped here, including replies that arrived
                // between initialisation and this call.
                msgQueue.Clear();
            }

            isRunning = true;
            mMsgProcessThread = new Thread(FWUpdateResult);
            mMsgProcessThread.Start();
        }

        /// <summary>
        /// Clears the run flag, aborts the pump and waits up to 500 ms for it; exceptions are only
        /// printed, and the field is set to null on every path.
        /// </summary>
        void stopMsgThread()
        {
            try
            {
                if (mMsgProcessThread != null)
                {
                    lock (mMsgProcessThread)
                    {
                        if (mMsgProcessThread != null)
                        {
                            // The flag is cleared before Abort, so the loop would also end on its
                            // own at its next check.
                            isRunning = false;

                            mMsgProcessThread.Abort();
                            mMsgProcessThread.Join(500);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Set to null outside the try, so a later stopMsgThread call does nothing until a new
            // pump is started.
            mMsgProcessThread = null;
        }

        /// <summary>
        /// Pump loop: while isRunning is set, it polls the queue, dequeues one message under the
        /// lock and posts its handling to the UI thread with BeginInvoke. All flag and page changes
        /// in the delegate therefore run on the UI thread, in queue order. A return inside the
        /// delegate leaves only that delegate, which skips the status switch for that message.
        /// </summary>
        void FWUpdateResult()
        {
            while (isRunning)
            {
                // The loop polls without sleeping between checks while the queue is empty.
                if (msgQueue.Count != 0)
                {
                    AirohaMessage info;
                    lock (mLock)
                    {
                        info = msgQueue.Dequeue();
                    }

                    try
                    {
                        // BeginInvoke does not wait, so the pump goes on dequeuing while earlier
                        // messages are still being handled on the UI thread.
                        BeginInvoke((MethodInvoker)delegate
                        {
                            // SDK text messages are matched by substring after the trailing NUL
                            // bytes are trimmed; the system default code page decodes them.
                            if (info.msgID == (int)AIROHA_EVENT.EVT_SECURITY_INFO)
                            {
                                string extra = Encoding.Default.GetString(info.extra3).Trim('\0');
                                if (extra.Contains("Start to reconnect"))
                                {
                                    devisreconnect = true;
                                }
                                else if (extra.Contains("REBOOT_FAIL"))
                                {
                                    devisreconnect = false;
                                }
                            }
                            else if (info.msgID == (int)AIROHA_EVENT.EVT_POLICY_INFO)
                            {
                                string extra = Encoding.Default.GetString(info.extra3).Trim('\0');
                                // If the SDK reports the FotaPingTask before any progress message
                                // of this run, it triggers the same apply-and-watch sequence as
                                // progress 100.
                                if (extra.Contains("start task FotaPingTask"))
                                {
                                    // Once progress has been seen this returns out of the
                                    // delegate, so the status switch is skipped for this message
                                    // too.
                                    if (FWupdated)
                                        return;

                                    try
                                    {
                                        // ResetDevUI swaps to the wait page and pumps pending
                                        // paint messages before the apply call, which runs on the
                                        // UI thread.
                                        if (Common.updateInfo.updating_stage == 0)
                                        {
                                            ResetDevUI(true, true);
                                            ApplyNewFirmwareEx(dongle_conn_handle, 20);
                                        }
                                        if (Common.updateInfo.updating_stage == 2)
                                        {
                                            ResetDevUI(false, true);
                                            ApplyNewFirmwareEx(headset_conn_handle, 20);
                                        }

                                        // Set only after the apply call returns; an exception from
                                        // the apply lands in the empty catch and leaves it unset.
                                        isApplyNewFw = true;

                                        // The IsBusy check is needed because RunWorkerAsync throws
                                        // InvalidOperationException on a worker that is still
                                        // running.
                                        if (!backgroundWorker_reconnect_timeout.IsBusy)
                                        {
                                            backgroundWorker_reconnect_timeout.RunWorkerAsync();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }

                            // The status switch runs for every message that did not return
                            // earlier, including the EVT_SECURITY_INFO and EVT_POLICY_INFO
                            // messages handled above.
                            switch (info.statusCode)
                            {
                                case (int)AIROHA_STATUS.AIROHA_STATUS_SUCCESS:
                                    if (info.msgID == (int)AIROHA_EVENT.EVT_FW_VERSION ||
                                        info.msgID == (int)AIROHA_EVENT.EVT_COMMON_FW_VERSION)
                                    {
                                        // During an update, version replies belong to the transfer
                                        // and must not redraw the page.
                                        if (isUpdatingStep)
                                            return;

                                        // The stage and the read flag together pick the device; a
                                        // reply that arrives after the flag is cleared is ignored.
                                        if (isDongleRead && Common.updateInfo.updating_stage == 0)
                                        {
                                            string version = Encoding.Default.GetString(info.extra3).Trim('\0');
                                            OnCompareDeviceVersion(false, version);

                                            Console.WriteLine("Dongle Version: " + version);
                                            // Cleared on the UI thread after
                                            // OnCompareDeviceVersion, which may already have
                                            // closed the session and stopped this pump.
                                            isDongleRead = false;
                                        }
                                        else if (isHeadsetRead && Common.updateInfo.updating_stage == 2)
                                        {
                                            string version = Encoding.Default.GetString(info.extra3).Trim('\0');
                                            OnCompareDeviceVersion(true, version);

                                            Console.WriteLine("Headset Version: " + version);
                                            isHeadsetRead = false;
                                        }
                                    }
                                    else if (info.msgID == (int)AIROHA_EVENT.EVT_AIROHA_MODULE_FOUND)
                                    {
                                        Console.WriteLine(string.Format("Dongle Handle:{0:D}", dongle_conn_handle));
                                        Console.WriteLine(string.Format("Headset Handle:{0:D}", headset_conn_handle));

                                        // DFU info is requested only when a read is armed for the
                                        // device of the current stage.
                                        if (isDongleRead && Common.updateInfo.updating_stage == 0)
                                        {
                                            RequestDFUInfoEx(dongle_conn_handle);
                                            gLog.Info("startMsgThread()-->RequestDFUInfoEx(dongle_conn_handle).");
                                        }
                                        else if (isHeadsetRead && Common.updateInfo.updating_stage == 2)
                                        {
                                            RequestDFUInfoEx(headset_conn_handle);
                                            gLog.Info("startMsgThread()-->RequestDFUInfoEx(headset_conn_handle).");
                                        }
                                    }
                                    break;

                                case (int)AIROHA_STATUS.AIROHA_STATUS_DFU_NEW_FW_NEEDED:
                                    {
                                        string extra = Encoding.Default.GetString(info.extra3).Trim('\0');
                                        // A READ_AGENT_FW_VERSION text restarts the session for
                                        // the current stage after a 100 ms pause; any other text
                                        // leads to the retry dialog, but only in the middle of a
                                        // transfer.
                                        if (extra.Contains("READ_AGENT_FW_VERSION"))
                                        {
                                            // The pump is stopped before the session closes; this
                                            // runs on the UI thread, so it aborts the pump thread,
                                            // not the code running here.
                                            stopMsgThread();
                                            CloseAirohaSDKEx();

                                            if (Common.updateInfo.updating_stage == 0)
                                            {
                                                // These pauses block the UI thread;
                                                // IsDongleConnected and IsHeadsetConnected add their
                                                // own 200 ms on a failed first attempt.
                                                Thread.Sleep(100);
                                                IsDongleConnected();
                                            }
                                            else if (Common.updateInfo.updating_stage == 2)
                                            {
                                                Thread.Sleep(100);
                                                IsHeadsetConnected();
                                            }
                                        }
                                        else
                                        {
                                            // Before any progress, or after 100, isFinishUpdate is
                                            // false, and this status is then silently ignored.
                                            if (isFinishUpdate)
                                            {
                                                OnRetry();
                                            }
                                        }
                                    }

                                    break;

                                // Both status cases below behave like the NEW_FW_NEEDED fallback:
                                // a retry dialog only in the middle of a transfer.
                                case (int)AIROHA_STATUS.AIROHA_STATUS_DFU_INVALID_FW_LEN:
                                    if (isFinishUpdate)
                                    {
                                        OnRetry();
                                    }
                                    break;

                                case (int)AIROHA_STATUS.AIROHA_STATUS_DFU_INVALID_FW_VERSION:
                                    if (isFinishUpdate)
                                    {
                                        OnRetry();
                                    }
                                    break;

                                // Once firmware has been applied, an unchanged version counts as
                                // completion of the stage; without an apply it ends update mode
                                // and asks the device for its version again.
                                case (int)AIROHA_STATUS.AIROHA_STATUS_DFU_SAME_FW_VERSION:
                                    OnSetProgressBar(100);

                                    if (Common.updateInfo.updating_stage == 0 && isApplyNewFw)
                                    {
                                        isApplyNewFw = false;
                                        OnUpdatingComplete(false);
                                    }
                                    else if (Common.updateInfo.updating_stage == 2 && isApplyNewFw)
                                    {
                                        isApplyNewFw = false;
                                        OnUpdatingComplete(true);
                                    }
                                    else
                                    {
                                        // Every stage other than 0 falls to the headset branch;
                                        // re-arming the read flag makes OnCompareDeviceVersion
                                        // redraw the page from the reply.
                                        isUpdatingStep = false;
                                        if (Common.updateInfo.updating_stage == 0)
                                        {
                                            isDongleRead = true;
                                            RequestDFUInfoEx(dongle_conn_handle);
                                        }
                                        else
                                        {
                                            isHeadsetRead = true;
                                            RequestDFUInfoEx(headset_conn_handle);
                                        }
                                    }
                                    break;

                                // Only EVT_DFU_PROGRESS messages carry a percentage; other
                                // messages with this status are ignored.
                                case (int)AIROHA_STATUS.AIROHA_STATUS_DFU_UPDATING:
                                    if (info.msgID == (int)AIROHA_EVENT.EVT_DFU_PROGRESS)
                                    {
                                        FWupdated = true;

                                        string szpro = Encoding.Default.GetString(info.extra3).Trim('\0');
                                        // extra3 holds the percentage as decimal text: "57" moves
                                        // the bar to 57 and sets isFinishUpdate, while "100"
                                        // clears it and applies the firmware.
                                        int pro = Convert.ToInt32(szpro);
                                        if (pro == 100)
                                        {
                                            // Cleared before the apply, so error statuses during
                                            // the reboot that follows do not raise the retry
                                            // dialog.
                                            isFinishUpdate = false;
                                            OnSetProgressBar(100);

                                            try
                                            {
                                                if (Common.updateInfo.updating_stage == 0)
                                                {
                                                    ResetDevUI(true, true);
                                                    ApplyNewFirmwareEx(dongle_conn_handle, 20);

                                                }
                                                if (Common.updateInfo.updating_stage == 2)
                                                {
                                                    ResetDevUI(false, true);
                                                    ApplyNewFirmwareEx(headset_conn_handle, 20);
                                                }

                                                isApplyNewFw = true;

                                                if (!backgroundWorker_reconnect_timeout.IsBusy)
                                                {
                                                    backgroundWorker_reconnect_timeout.RunWorkerAsync();
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                        else
                                        {
                                            OnSetProgressBar(pro);
                                            isFinishUpdate = true;
                                        }
                                    }
                                    break;

                                // Completes the stage only when firmware was applied; a completed
                                // status without an apply only fills the bar.
                                case (int)AIROHA_STATUS.AIROHA_STATUS_DFU_COMPLETED:
                                    OnSetProgressBar(100);

                                    if (Common.updateInfo.updating_stage == 0 && isApplyNewFw)
                                    {
                                        isApplyNewFw = false;
                                        OnUpdatingComplete(false);
                                    }
                                    else if (Common.updateInfo.updating_stage == 2 && isApplyNewFw)
                                    {
                                        isApplyNewFw = false;
                                        OnUpdatingComplete(true);

                                    }
                                    break;

                                // These statuses and any others fall through without action; the
                                // watchdog alone covers a device that stops answering.
                                case (int)AIROHA_STATUS.AIROHA_STATUS_TARGET_INVALID:
                                    break;

                                case (int)AIROHA_STATUS.AIROHA_STATUS_IO_ERROR:
                                    break;

                                case (int)AIROHA_STATUS.AIROHA_STATUS_TIMEOUT:
                                    break;

                                default:
                                    break;
                            }
                        });
                    }
                    // The abort from stopMsgThread stops the pump; it is no failure of the update.
                    catch (Exception ex) when (!(ex is ThreadAbortException))
                    {
                        Console.WriteLine(ex.Message);
                        OnRetry();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the headset through the SDK by its VID/PID pair; it is called only after the
        /// headset stage completes and its session has closed.
        /// </summary>
        void DeviceReset()
        {
            ushort VID = Convert.ToUInt16(Common.updateInfo.headset_VID, 16);
            ushort PID = Convert.ToUInt16(Common.updateInfo.headset_PID, 16);

            ResetDevice(VID, PID);
            gLog.Info("Headset Reset");
        }

        /// <summary>
        /// With resetpage set it swaps in the device image and turns the page into a wait screen:
        /// steps, progress, versions and Cancel are hidden, and the prompts are shown. Prompt texts
        /// are set only for stages 0 and 2. DoEvents lets the new page paint before the caller
        /// blocks in the apply call.
        /// </summary>
        void ResetDevUI(bool dongle, bool resetpage)
        {
            if (resetpage)
            {
                if (dongle)
                {
                    BackgroundImage = Properties.Resources.OdessaT2WDong;
                }
                else
                {
                    BackgroundImage = Properties.Resources.BlackShark_V2_HyperSpeed__Odessa_T2W_;
                }

                labelStep1.Visible = false;
                labelStep2.Visible = false;

                labelPrompt1.Visible = true;
                labelPrompt2.Visible = true;
                labelPromptMessage.Visible = true;

                labelUpdatefw.Visible = false;
                labelUpdateprogress.Visible = false;
                progressBarupdate.Visible = false;

                label_cur_ver.Visible = false;
                label_target_ver.Visible = false;

                buttonCancel.Visible = false;

                if (Common.updateInfo.updating_stage == 0)
                {
                    labelPrompt1.ForeColor = Common.greendarktheme;
                    labelPrompt2.ForeColor = Common.greendarktheme;
                    labelPromptMessage.ForeColor = Common.greendarktheme;

                    labelPrompt1.Text = Localization.ResourceStr.resetdongle;
                    labelPromptMessage.Text = Localization.ResourceStr.waitdonglereset;
                    labelPrompt2.Text = Localization.ResourceStr.nounglugdongle;
                }
                else if (Common.updateInfo.updating_stage == 2)
                {
                    labelPrompt1.ForeColor = Common.greendarktheme;
                    labelPrompt2.ForeColor = Common.greendarktheme;
                    labelPromptMessage.ForeColor = Common.greendarktheme;

                    labelPrompt1.Text = Localization.ResourceStr.resetheadset;
                    labelPromptMessage.Text = Localization.ResourceStr.waitheadsetreset;
                    labelPrompt2.Text = Localization.ResourceStr.nounglugheadset;
                }
            }

            Application.DoEvents();
        }

        /// <summary>
        /// Shows the current and target versions and decides the next step. An up-to-date device
        /// moves the stage to 1 (dongle) or 3 (headset), turns Next into next and closes the
        /// session. An older one enables the update button. Invoke blocks the caller until the UI
        /// thread has finished; from the pump the call already runs on the UI thread.
        /// </summary>
        void OnCompareDeviceVersion(bool isHeadset, string sVersion)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool, string>(OnCompareDeviceVersion), isHeadset, sVersion);
            }
            else
            {
                // A leading "v" is stripped before parsing, so "v1.2.10" becomes "1.2.10"; a
                // string that System.Version cannot parse throws in the next line.
                if (sVersion.StartsWith("v"))
                {
                    sVersion = sVersion.Substring(1);
                }

                // Version compares component by component as numbers: 1.2.10 is greater than
                // 1.2.9, although a string comparison would rank it lower.
                Version CurrentVer = new Version(sVersion);

                label_cur_ver.Visible = true;
                label_target_ver.Visible = true;

                if (isHeadset)
                {
                    label_cur_ver.Text = Localization.ResourceStr.headsetversion + " " + sVersion;
                    label_target_ver.Text = Localization.ResourceStr.latestversion + " " + Common.updateInfo.headset_target_version;
                    label_cur_ver.ForeColor = Common.lightgray;

                    Version targetVer = new Version(Common.updateInfo.headset_target_version);
                    // An equal version counts as current, so no update is offered.
                    if (CurrentVer >= targetVer)
                    {
                        label_target_ver.ForeColor = Common.lightgray;

                        labelPrompt1.Visible = true;
                        labelPromptMessage.Visible = true;
                        labelPrompt1.Text = Localization.ResourceStr.NotNeedUpdateRequired;
                        labelPromptMessage.Text = Localization.ResourceStr.headsetalreadyupdate;
                        labelPrompt1.ForeColor = Common.greendarktheme;
                        labelPromptMessage.ForeColor = Common.lightgray;

                        buttonNext.Enabled = true;
                        buttonNext.Text = Localization.ResourceStr.next;
                        buttonNext.ForeColor = Common.btnfontcolor;
                        buttonNext.BackgroundImage = Properties.Resources.button_update_normal;

                        // At stage 3 the next click leads to the congratulation page.
                        Common.updateInfo.updating_stage = 3;
                        buttonCancel.Visible = true;

                        // No update follows, so the pump and session end here; the next page opens
                        // its own session.
                        stopMsgThread();
                        CloseAirohaSDKEx();
                    }
                    else
                    {
                        labelPrompt1.Visible = false;
                        labelPrompt2.Visible = false;

                        label_target_ver.ForeColor = Common.greendarktheme;
                        labelPromptMessage.Text = Localization.ResourceStr.headsetupdaterequire;
                        labelPromptMessage.Visible = true;

                        buttonNext.Enabled = true;
                        buttonNext.BackgroundImage = Properties.Resources.button_update_normal;
                    }
                }
                else
                {
                    label_cur_ver.Text = Localization.ResourceStr.dongleversion + " " + sVersion;
                    label_target_ver.Text = Localization.ResourceStr.latestversion + " " + Common.updateInfo.dongle_target_version;
                    label_cur_ver.ForeColor = Common.lightgray;

                    var targetVer = new Version(Common.updateInfo.dongle_target_version);
                    // Dongle counterpart of the comparison above, with dongle_target_version as
                    // the target.
                    if (CurrentVer >= targetVer)
                    {
                        label_target_ver.ForeColor = Common.lightgray;
                        labelPromptMessage.Text = Localization.ResourceStr.donglealreadyupdate;
                        labelPromptMessage.ForeColor = Common.lightgray;
                        labelPromptMessage.Visible = true;

                        labelPrompt1.Visible = true;
                        labelPrompt1.Text = Localization.ResourceStr.NotNeedUpdateRequired;
                        labelPrompt1.ForeColor = Common.greendarktheme;
                        labelPrompt2.Visible = true;
                        labelPrompt2.Text = Localization.ResourceStr.checkheadset;
                        labelPrompt2.ForeColor = Common.lightgray;

                        buttonNext.Enabled = true;
                        buttonNext.Text = Localization.ResourceStr.next;
                        buttonNext.ForeColor = Common.btnfontcolor;
                        buttonNext.BackgroundImage = Properties.Resources.button_update_normal;

                        // At stage 1 the next click leads to the headset connect page.
                        Common.updateInfo.updating_stage = 1;
                        buttonCancel.Visible = false;

                        stopMsgThread();
                        CloseAirohaSDKEx();
                    }
                    else
                    {
                        labelPrompt1.Visible = false;
                        labelPrompt2.Visible = false;

                        label_target_ver.ForeColor = Common.greendarktheme;
                        labelPromptMessage.Text = Localization.ResourceStr.dongleupdaterequire;

                        // The caption stays update, as set in OnInitialization, so the click takes
                        // the update branch of buttonNext_Click.
                        buttonNext.Enabled = true;
                        buttonNext.BackgroundImage = Properties.Resources.button_update_normal;
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a stage on the UI thread: it leaves update mode, stops the pump and closes the
        /// session, then moves to stage 3 for the headset or stage 1 for the dongle. The headset is
        /// reset, and in both cases Next becomes next.
        /// </summary>
        void OnUpdatingComplete(bool isHeadset)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(OnUpdatingComplete), isHeadset);
            }
            else
            {
                // Cleared first, so plug events from the reboot are handled outside update mode.
                isUpdatingStep = false;
                stopMsgThread();
                CloseAirohaSDKEx();
                gLog.Info("stopMsgThread()-->CloseAirohaSDKEx()");

                Thread.Sleep(50);

                if (isHeadset)
                {
                    Common.updateInfo.updating_stage = 3;
                    BackgroundImage = Properties.Resources.BlackShark_V2_HyperSpeed__Odessa_T2W_____Headset_Step_2;

                    labelStep2.Visible = true;
                    labelStep1.Visible = true;

                    labelPrompt1.Visible = false;
                    labelPrompt2.Visible = false;

                    labelStep1.Text = Localization.ResourceStr.connectdongle;
                    labelStep2.Text = Localization.ResourceStr.poweronheadset;
                    labelStep1.ForeColor = Common.greendarktheme;
                    labelStep2.ForeColor = Common.greendarktheme;

                    labelPromptMessage.Text = string.Empty;

                    labelUpdatefw.Visible = false;
                    labelUpdateprogress.Visible = false;
                    progressBarupdate.Visible = false;

                    label_cur_ver.Text = string.Empty;
                    label_target_ver.ForeColor = Common.lightgray;

                    buttonCancel.Visible = false;

                    // The reset is issued only after the session has closed.
                    DeviceReset();

                    buttonNext.Enabled = true;
                    buttonNext.Text = Localization.ResourceStr.next;
                    buttonNext.BackgroundImage = Properties.Resources.button_update_normal;

                }
                else
                {
                    Common.updateInfo.updating_stage = 1;

                    labelPrompt1.Visible = true;
                    labelPrompt2.Visible = true;

                    labelPrompt1.Text = Localization.ResourceStr.congratulations;
                    labelPromptMessage.Text = Localization.ResourceStr.donglealreadyupdate;
                    labelPrompt2.Text = Localization.ResourceStr.checkheadset;

                    labelPrompt1.ForeColor = Common.greendarktheme;
                    labelPromptMessage.ForeColor = Common.lightgray;
                    labelPrompt2.ForeColor = Common.lightgray;

                    buttonNext.Enabled = true;
                    buttonNext.Text = Localization.ResourceStr.next;
                    buttonNext.BackgroundImage = Properties.Resources.button_update_normal;

                    labelUpdatefw.Visible = false;
                    labelUpdateprogress.Visible = false;
                    progressBarupdate.Visible = false;

                    label_cur_ver.Text = string.Empty;
                    label_target_ver.Text = string.Empty;

                    buttonCancel.Visible = false;
                }
            }
        }

        /// <summary>
        /// Every label and both buttons share this handler and the MouseMove handler, so the window
        /// can be dragged from any of them.
        /// </summary>
        private void Form_Update_MouseDown(object sender, MouseEventArgs e)
        {
            Trace.WriteLine(string.Format("MouseDown at: {0},{1}.", e.X, e.Y));
            lastPoint = new Point(e.X, e.Y);
        }

        /// <summary>
        /// NextPage defaults to Close, so any close other than Next at stage 3 or the retry dialog
        /// ends on the close path. The header font then shrinks until the header fits, and the
        /// buttons are anchored to the bottom right.
        /// </summary>
        private void Form_Update_Shown(object sender, EventArgs e)
        {
            Common.NextPage = PageIndex.Close;

            // Scales the logo width from a 730-pixel design width; at a width of 720, zoom is
            // about 0.986.
            float zoom = Width / 730f;

            // Shrinks the header font one point at a time until it fits between the left edge and
            // the scaled logo plus a 50-pixel margin.
            while (labelHeader.Width > Width - Common.logowidth * zoom - 50)
            {
                labelHeader.Font = new Font(labelHeader.Font.FontFamily, labelHeader.Font.Size - 1);
            }

            // Next sits 40 px from the right edge and hspacebtnbottom from the bottom; Cancel sits
            // wspacebutton to its left on the same line.
            buttonNext.Location = new Point(Size.Width - buttonNext.Width - 40, Size.Height - buttonNext.Height - Common.hspacebtnbottom);
            buttonCancel.Location = new Point(buttonNext.Location.X - Common.wspacebutton - buttonCancel.Width, buttonNext.Location.Y);
        }

        /// <summary>
        /// The offset is taken within the control under the cursor, so the window follows the
        /// pointer while the left button is held.
        /// </summary>
        private void Form_Update_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Left += e.X - lastPoint.X;
                Top += e.Y - lastPoint.Y;
            }
        }

        private void buttonCancel_MouseEnter(object sender, EventArgs e)
        {
            buttonCancel.BackgroundImage = Properties.Resources.button_cancel_hover;
        }

        private void buttonCancel_MouseLeave(object sender, EventArgs e)
        {
            buttonCancel.BackgroundImage = Properties.Resources.button_cancel_normal;
        }

        /// <summary>
        /// Cancel always leads to the close path; FormClosing does the teardown.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            buttonCancel.BackgroundImage = Properties.Resources.button_cancel_clicked;

            Common.NextPage = PageIndex.Close;
            Close();
        }

        private void buttonNext_MouseEnter(object sender, EventArgs e)
        {
            buttonNext.BackgroundImage = Properties.Resources.button_update_hover;
        }

        private void buttonNext_MouseLeave(object sender, EventArgs e)
        {
            buttonNext.BackgroundImage = Properties.Resources.button_update_normal;
        }

        /// <summary>
        /// Branches on the caption. With next at stage 1 it shows the headset connect page and
        /// opens the headset in the background; with next at stage 3 it leaves for the
        /// congratulation page. With any other caption it shows the progress page and starts the
        /// update worker.
        /// </summary>
        private void buttonNext_Click(object sender, EventArgs e)
        {
            // The comparison uses the localized string, so it matches the caption set earlier
            // under the same culture.
            if (buttonNext.Text == Localization.ResourceStr.next)
            {
                gLog.Info("buttonNext_Click()->(buttonNext.Text == Localization.ResourceStr.next)");
                // A next caption at any stage other than 1 or 3 does nothing.
                if (Common.updateInfo.updating_stage == 1)
                {
                    BackgroundImage = Properties.Resources.BlackShark_V2_HyperSpeed__Odessa_T2W_____Headset_Step_1;

                    labelStep1.Text = Localization.ResourceStr.connectheadset;
                    labelStep1.ForeColor = Common.greendarktheme;
                    labelStep1.Visible = true;

                    buttonNext.Text = Localization.ResourceStr.update;
                    buttonNext.Enabled = false;
                    buttonNext.BackgroundImage = Properties.Resources.button_update_disabled;

                    labelPrompt1.Visible = false;
                    labelPrompt2.Visible = false;

                    labelPromptMessage.Text = string.Empty;
                    labelPromptMessage.Visible = false;

                    label_cur_ver.Text = string.Empty;
                    label_target_ver.Text = string.Empty;

                    buttonCancel.Visible = true;

                    // DoEvents paints the new page before the background connection starts.
                    Application.DoEvents();

                    // The worker sets stage 2 and opens the headset off the UI thread; the IsBusy
                    // guard stops a second RunWorkerAsync from throwing.
                    if (!backgroundWorker_connect_device.IsBusy)
                        backgroundWorker_connect_device.RunWorkerAsync();
                }
                else if (Common.updateInfo.updating_stage == 3)
                {
                    // Stage 4 is set just before Close, and FormClosing resets it to 0.
                    Common.updateInfo.updating_stage = 4;

                    Common.NextPage = PageIndex.FormCongratulation;
                    Close();
                    gLog.Info("buttonNext_Click()-->Common.NextPage = PageIndex.FormCongratulation;(Common.updateInfo.updating_stage == 3)");
                }
            }
            else
            {
                gLog.Info("buttonNext_Click()->(Common.updateInfo.updating_stage == " + Common.updateInfo.updating_stage + ")");
                // The device image matches the stage being updated; other stages keep the current
                // background.
                if (Common.updateInfo.updating_stage == 0)
                {
                    BackgroundImage = Properties.Resources.OdessaT2WDong;
                    labelStep1.Visible = false;
                    labelStep2.Visible = false;
                }
                else if (Common.updateInfo.updating_stage == 2)
                {
                    BackgroundImage = Properties.Resources.BlackShark_V2_HyperSpeed__Odessa_T2W_;
                    labelStep1.Visible = false;
                    labelStep2.Visible = false;
                }

                buttonNext.Enabled = false;
                buttonNext.BackgroundImage = Properties.Resources.button_update_disabled;
                buttonNext.ForeColor = Common.btnfontcolor;

                labelPromptMessage.Visible = true;
                labelPromptMessage.ForeColor = Common.greendarktheme;
                labelPromptMessage.Text = Localization.ResourceStr.dontpoweroff;

                labelPrompt1.Visible = false;
                labelPrompt2.Visible = false;

                labelUpdatefw.Visible = true;
                labelUpdatefw.ForeColor = Common.lightgray;
                labelUpdatefw.Text = Localization.ResourceStr.updatefw;

                labelUpdateprogress.Visible = true;
                labelUpdateprogress.ForeColor = Common.lightgray;
                labelUpdateprogress.Text = "0%";

                progressBarupdate.Visible = true;
                progressBarupdate.Value = 0;
                progressBarupdate.Maximum = 100;
                progressBarupdate.Minimum = 0;

                Thread.Sleep(50);

                // The worker parses the firmware file and starts the transfer off the UI thread;
                // its completion handler offers a retry on failure.
                if (!backgroundWorker_update.IsBusy)
                    backgroundWorker_update.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Sets the bar and the percentage text on the UI thread; the callers pass values from 0 to
        /// 100, the range of the bar.
        /// </summary>
        void OnSetProgressBar(int nPro)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<int>(OnSetProgressBar), nPro);
            }
            else
            {
                // The value comes from the device text, so the bar accepts only numbers within its
                // minimum and maximum.
                progressBarupdate.Value = nPro;
                labelUpdateprogress.Text = string.Format("{0:D}%", nPro);
                gLog.Info(string.Format("Updating progress: {0:D}", nPro));
            }
        }

        /// <summary>
        /// Shows the retry dialog on the UI thread; Retry sets NextPage to FormRetry, and any other
        /// answer sets Close, then the form closes.
        /// </summary>
        void OnRetry()
        {
            if (InvokeRequired)
            {
                // Invoke failures, for example after the form has been disposed, are swallowed,
                // and no dialog appears.
                try
                {
                    Invoke(new Action(OnRetry));
                }
                catch
                {
                }
            }
            else
            {
                gLog.Error("OnRetry()");
                DialogResult retry = MessageBox.Show(Localization.ResourceStr.updatefail, labelHeader.Text, MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                // Both answers close the form; only NextPage differs.
                if (retry == DialogResult.Retry)
                {
                    gLog.Error("OnRetry()-->(Common.NextPage = PageIndex.FormRetry)");
                    Common.NextPage = PageIndex.FormRetry;
                    Close();
                }
                else
                {
                    gLog.Error("OnRetry()-->(Common.NextPage = PageIndex.Close)");
                    Common.NextPage = PageIndex.Close; // return to Splash form.
                    Close();
                }
            }
        }

        /// <summary>
        /// Teardown on every close: the stage returns to 0, the pump stops before the session
        /// closes, the temporary firmware files are deleted, and the watchdog is released.
        /// </summary>
        private void Form_Update_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every close path, including Next at stage 3, leaves updating_stage at 0.
            Common.updateInfo.updating_stage = 0;

            // The pump stops first, so it no longer posts to a form that is closing.
            stopMsgThread();
            CloseAirohaSDKEx();
            gLog.Info("Form Closing-->stopMsgThread()-->CloseAirohaSDKEx()");

            Common.updateInfo.DeleteTemporaryFWFile(dongle_fw_file_path);
            Common.updateInfo.DeleteTemporaryFWFile(headset_fw_file_path);

            // Clearing isApplyNewFw makes the watchdog loop break at its next 100 ms check.
            if (isApplyNewFw)
            {
                isApplyNewFw = false;
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Runs on a worker thread. It writes the stage's firmware image to its temporary path,
        /// then sets the battery level, the local target and the file path, and starts the
        /// transfer. The result is true only if the file was written; a stage other than 0 or 2
        /// gives false.
        /// </summary>
        private void backgroundWorker_update_DoWork(object sender, DoWorkEventArgs e)
        {
            bool bRet = false;

            // Reset so the FotaPingTask path may apply the firmware once in this run.
            FWupdated = false;

            if (Common.updateInfo.updating_stage == 0)
            {
                bRet = Common.updateInfo.ParseFWFile(dongle_fw_file_path, Common.updateInfo.DGFWSIZE, Common.updateInfo.DGFWSECTOR);
                gLog.Info("Generate Dongle FW File");
                if (bRet)
                {
                    // The handle comes from the session opened for the version read, so that
                    // session must still be open.
                    SetBatteryLevelEx(dongle_conn_handle, 20);
                    SetTargetDeviceEx(dongle_conn_handle, (byte)AirohaCmdRecipient.LOCAL);
                    SetDfuAgentFilepathEx(dongle_conn_handle, dongle_fw_file_path);
                    StartDataTransferEx(dongle_conn_handle);
                    gLog.Info("Start Dongle FW Update-->SetBatteryLevelEx(dongle_conn_handle, 20)-->SetTargetDeviceEx(dongle_conn_handle, (byte)AirohaCmdRecipient.LOCAL)-->SetDfuAgentFilepathEx(dongle_conn_handle, dongle_fw_file_path)-->StartDataTransferEx(dongle_conn_handle).");
                }
            }
            else if (Common.updateInfo.updating_stage == 2)
            {
                // Headset counterpart, with the headset size and sector values.
                bRet = Common.updateInfo.ParseFWFile(headset_fw_file_path, Common.updateInfo.HSFWSIZE, Common.updateInfo.HSFWSECTOR);
                if (bRet)
                {
                    SetBatteryLevelEx(headset_conn_handle, 20);
                    SetTargetDeviceEx(headset_conn_handle, (byte)AirohaCmdRecipient.LOCAL);
                    SetDfuAgentFilepathEx(headset_conn_handle, headset_fw_file_path);
                    StartDataTransferEx(headset_conn_handle);
                    gLog.Info("Start Headset FW Update-->SetBatteryLevelEx(headset_conn_handle, 20)-->SetTargetDeviceEx(headset_conn_handle, (byte)AirohaCmdRecipient.LOCAL)-->SetDfuAgentFilepathEx(headset_conn_handle, headset_fw_file_path)-->StartDataTransferEx(headset_conn_handle).");
                }
            }

            // Set only after StartDataTransferEx returns, and from the worker thread; from then
            // on, version replies are ignored and plug events record connect state.
            isUpdatingStep = bRet;
            e.Result = bRet;
        }

        /// <summary>
        /// A firmware file that could not be written, or a transfer that could not be started,
        /// offers a retry.
        /// </summary>
        private void backgroundWorker_update_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set when DoWork throws, and the cast is reached only when there is no
            // error; the worker was started from the UI thread, so this runs there and OnRetry
            // shows its dialog directly.
            if (e.Error != null || !(bool)e.Result)
            {
                OnRetry();
            }
        }

        /// <summary>
        /// Watchdog, started after each apply. It checks every 100 ms and exits as soon as
        /// isApplyNewFw is cleared. After 35 s without completion it shows the timeout dialog and
        /// restarts the timer once the dialog is dismissed, so dialogs come about 35 s apart. After
        /// the third acknowledgment it waits one second and offers a retry if the apply is still
        /// pending.
        /// </summary>
        private void backgroundWorker_reconnect_timeout_DoWork(object sender, DoWorkEventArgs e)
        {
            var timeout = DateTime.Now;
            reconnretry = 0;
            // reconnretry is raised only inside OnReConnectTimeout, on the UI thread.
            while (reconnretry < 3)
            {
                if (!isApplyNewFw)
                    break;

                // OnReConnectTimeout blocks here through Invoke until the dialog is dismissed, so
                // the next 35 s count from that moment.
                if ((DateTime.Now - timeout).TotalSeconds > 35)
                {
                    gLog.Error("Reconnect Timeout: over 35s.");
                    OnReConnectTimeout();
                    timeout = DateTime.Now;
                }

                Thread.Sleep(100);
            }

            // A loop ended by completion or by closing the form has cleared isApplyNewFw, and no
            // dialog follows.
            if (isApplyNewFw && reconnretry >= 3)
            {
                Thread.Sleep(1000);
                OnRetry();
            }
        }

        /// <summary>
        /// Shows the stage's timeout message on the UI thread. On OK it counts the attempt. It
        /// reopens the session when the device is present and the SDK is not reconnecting on its
        /// own; otherwise it sets checkdevconn so the next arrival reopens it. Invoke failures are
        /// swallowed.
        /// </summary>
        void OnReConnectTimeout()
        {
            if (isApplyNewFw)
            {
                if (InvokeRequired)
                {
                    try
                    {
                        Invoke(new Action(OnReConnectTimeout));
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    string prompt = string.Empty;
                    if (Common.updateInfo.updating_stage == 0)
                    {
                        prompt = Localization.ResourceStr.donglereconntimeout;
                    }
                    else
                    {
                        prompt = Localization.ResourceStr.headsetreconntimeout;
                    }

                    DialogResult retry = MessageBox.Show(prompt, labelHeader.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    // Each acknowledgment counts toward the watchdog's limit of three, whether or
                    // not a reconnect follows.
                    if (retry == DialogResult.OK)
                    {
                        reconnretry++;
                        if (isApplyNewFw)
                        {
                            // A device that is present while the SDK is reconnecting on its own is
                            // left alone; the dongle gets two seconds to settle, the headset 200
                            // ms.
                            if (Common.updateInfo.updating_stage == 0 && isDgConn)
                            {
                                if (!devisreconnect)
                                {
                                    stopMsgThread();
                                    CloseAirohaSDKEx();
                                    gLog.Info("stopMsgThread()-->CloseAirohaSDKEx()");

                                    Thread.Sleep(2000);

                                    IsDongleConnected();
                                }
                            }
                            else if (Common.updateInfo.updating_stage == 2 && isHsConn)
                            {
                                if (!devisreconnect)
                                {
                                    stopMsgThread();
                                    CloseAirohaSDKEx();
                                    gLog.Info("stopMsgThread()-->CloseAirohaSDKEx()");

                                    Thread.Sleep(200);

                                    IsHeadsetConnected();
                                }
                            }
                            else
                            {
                                // Reached when the device of the stage is absent, or the stage is
                                // neither 0 nor 2.
                                checkdevconn = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the SDK's info, error and debug levels onto the logger; other levels are dropped.
        /// </summary>
        void Log_Output(int log_level, string log_text)
        {
            if (log_level == (int)LOG_LEVEL.LOG_INFO)
            {
                gLog.Info(log_text);
            }
            else if (log_level == (int)LOG_LEVEL.LOG_ERROR)
            {
                gLog.Error(log_text);
            }
            else if (log_level == (int)LOG_LEVEL.LOG_DEBUG)
            {
                gLog.Debug(log_text);
            }
        }

        /// <summary>
        /// Runs off the UI thread, so the headset retries and the pump start do not block the page;
        /// the messages of the pump still reach the UI through BeginInvoke.
        /// </summary>
        private void backgroundWorker_connect_device_DoWork(object sender, DoWorkEventArgs e)
        {
            Common.updateInfo.updating_stage = 2;
            Thread.Sleep(200);

            IsHeadsetConnected();
        }

        /// <summary>
        /// Disposes the designer components, then the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout of the 720 by 600 borderless form; each control's MouseDown and
        /// MouseMove are wired to the window-drag handlers, and the three workers to their DoWork
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form_Update));
            labelHeader = new Label();
            labelUpdatefw = new Label();
            labelUpdateprogress = new Label();
            label_target_ver = new Label();
            label_cur_ver = new Label();
            labelPromptMessage = new Label();
            progressBarupdate = new CustomProgressBar.CustomProgressBar();
            labelStep2 = new Label();
            labelStep1 = new Label();
            labelPrompt1 = new Label();
            labelPrompt2 = new Label();
            backgroundWorker_update = new BackgroundWorker();
            backgroundWorker_reconnect_timeout = new BackgroundWorker();
            backgroundWorker_connect_device = new BackgroundWorker();
            buttonCancel = new CustomerFirmwareUpdater.MyButton();
            buttonNext = new CustomerFirmwareUpdater.MyButton();
            SuspendLayout();
            // 
            // labelHeader
            // 
            labelHeader.AutoSize = true;
            labelHeader.BackColor = Color.Transparent;
            labelHeader.Font = new Font("IxtelinF5", 14F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelHeader.ForeColor = Color.LightGray;
            labelHeader.ImeMode = ImeMode.NoControl;
            labelHeader.Location = new Point(18, 5);
            labelHeader.Name = "labelHeader";
            labelHeader.Size = new Size(318, 22);
            labelHeader.TabIndex = 50;
            labelHeader.Text = "IXTELIN TURRET FIRMWARE UPDATER";
            labelHeader.TextAlign = ContentAlignment.MiddleLeft;
            labelHeader.MouseDown += Form_Update_MouseDown;
            labelHeader.MouseMove += Form_Update_MouseMove;
            // 
            // labelUpdatefw
            // 
            labelUpdatefw.BackColor = Color.Transparent;
            labelUpdatefw.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelUpdatefw.ImeMode = ImeMode.NoControl;
            labelUpdatefw.Location = new Point(32, 429);
            labelUpdatefw.Name = "labelUpdatefw";
            labelUpdatefw.Size = new Size(101, 20);
            labelUpdatefw.TabIndex = 56;
            labelUpdatefw.Text = "Updating...";
            labelUpdatefw.TextAlign = ContentAlignment.MiddleLeft;
            labelUpdatefw.Visible = false;
            labelUpdatefw.MouseDown += Form_Update_MouseDown;
            labelUpdatefw.MouseMove += Form_Update_MouseMove;
            // 
            // labelUpdateprogress
            // 
            labelUpdateprogress.BackColor = Color.Transparent;
            labelUpdateprogress.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelUpdateprogress.ImeMode = ImeMode.NoControl;
            labelUpdateprogress.Location = new Point(614, 429);
            labelUpdateprogress.Name = "labelUpdateprogress";
            labelUpdateprogress.Size = new Size(69, 18);
            labelUpdateprogress.TabIndex = 55;
            labelUpdateprogress.Text = "0%";
            labelUpdateprogress.TextAlign = ContentAlignment.MiddleRight;
            labelUpdateprogress.Visible = false;
            labelUpdateprogress.MouseDown += Form_Update_MouseDown;
            labelUpdateprogress.MouseMove += Form_Update_MouseMove;
            // 
            // label_target_ver
            // 
            label_target_ver.BackColor = Color.Transparent;
            label_target_ver.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label_target_ver.ImeMode = ImeMode.NoControl;
            label_target_ver.Location = new Point(36, 534);
            label_target_ver.Name = "label_target_ver";
            label_target_ver.Size = new Size(198, 30);
            label_target_ver.TabIndex = 54;
            label_target_ver.Text = "Latest Version:";
            label_target_ver.TextAlign = ContentAlignment.MiddleLeft;
            label_target_ver.Visible = false;
            label_target_ver.MouseDown += Form_Update_MouseDown;
            label_target_ver.MouseMove += Form_Update_MouseMove;
            // 
            // label_cur_ver
            // 
            label_cur_ver.BackColor = Color.Transparent;
            label_cur_ver.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label_cur_ver.ImeMode = ImeMode.NoControl;
            label_cur_ver.Location = new Point(36, 499);
            label_cur_ver.Name = "label_cur_ver";
            label_cur_ver.Size = new Size(198, 30);
            label_cur_ver.TabIndex = 53;
            label_cur_ver.Text = "Current Version:";
            label_cur_ver.TextAlign = ContentAlignment.MiddleLeft;
            label_cur_ver.Visible = false;
            label_cur_ver.MouseDown += Form_Update_MouseDown;
            label_cur_ver.MouseMove += Form_Update_MouseMove;
            // 
            // labelPromptMessage
            // 
            labelPromptMessage.BackColor = Color.Transparent;
            labelPromptMessage.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelPromptMessage.ImeMode = ImeMode.NoControl;
            labelPromptMessage.Location = new Point(0, 390);
            labelPromptMessage.Name = "labelPromptMessage";
            labelPromptMessage.Size = new Size(716, 23);
            labelPromptMessage.TabIndex = 52;
            labelPromptMessage.TextAlign = ContentAlignment.MiddleCenter;
            labelPromptMessage.Visible = false;
            labelPromptMessage.MouseDown += Form_Update_MouseDown;
            labelPromptMessage.MouseMove += Form_Update_MouseMove;
            // 
            // progressBarupdate
            // 
            progressBarupdate.BackColor = Color.Transparent;
            progressBarupdate.IsIndeterminate = false;
            progressBarupdate.Location = new Point(32, 456);
            progressBarupdate.Margin = new Padding(0);
            progressBarupdate.Maximum = 100;
            progressBarupdate.Minimum = 0;
            progressBarupdate.Name = "progressBarupdate";
            progressBarupdate.ProgressBarBorderColor = Color.Transparent;
            progressBarupdate.ProgressBarColor = Color.FromArgb(68, 214, 44);
            progressBarupdate.ProgressFont = new Font("Arial", 10F);
            progressBarupdate.Size = new Size(651, 15);
            progressBarupdate.TabIndex = 57;
            progressBarupdate.Value = 0;
            progressBarupdate.Visible = false;
            progressBarupdate.MouseDown += Form_Update_MouseDown;
            progressBarupdate.MouseMove += Form_Update_MouseMove;
            // 
            // labelStep2
            // 
            labelStep2.BackColor = Color.Transparent;
            labelStep2.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelStep2.ForeColor = Color.LightGray;
            labelStep2.ImeMode = ImeMode.NoControl;
            labelStep2.Location = new Point(298, 269);
            labelStep2.Name = "labelStep2";
            labelStep2.Size = new Size(348, 45);
            labelStep2.TabIndex = 59;
            labelStep2.Text = "Power on your device.";
            labelStep2.TextAlign = ContentAlignment.MiddleLeft;
            labelStep2.MouseDown += Form_Update_MouseDown;
            labelStep2.MouseMove += Form_Update_MouseMove;
            // 
            // labelStep1
            // 
            labelStep1.BackColor = Color.Transparent;
            labelStep1.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelStep1.ForeColor = Color.LightGray;
            labelStep1.ImeMode = ImeMode.NoControl;
            labelStep1.Location = new Point(298, 89);
            labelStep1.Name = "labelStep1";
            labelStep1.Size = new Size(348, 88);
            labelStep1.TabIndex = 60;
            labelStep1.Text = "Power on your device.";
            labelStep1.TextAlign = ContentAlignment.MiddleLeft;
            labelStep1.MouseDown += Form_Update_MouseDown;
            labelStep1.MouseMove += Form_Update_MouseMove;
            // 
            // labelPrompt1
            // 
            labelPrompt1.BackColor = Color.Transparent;
            labelPrompt1.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelPrompt1.ImeMode = ImeMode.NoControl;
            labelPrompt1.Location = new Point(76, 351);
            labelPrompt1.Name = "labelPrompt1";
            labelPrompt1.Size = new Size(568, 23);
            labelPrompt1.TabIndex = 61;
            labelPrompt1.TextAlign = ContentAlignment.MiddleCenter;
            labelPrompt1.Visible = false;
            labelPrompt1.MouseDown += Form_Update_MouseDown;
            labelPrompt1.MouseMove += Form_Update_MouseMove;
            // 
            // labelPrompt2
            // 
            labelPrompt2.BackColor = Color.Transparent;
            labelPrompt2.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelPrompt2.ImeMode = ImeMode.NoControl;
            labelPrompt2.Location = new Point(76, 424);
            labelPrompt2.Name = "labelPrompt2";
            labelPrompt2.Size = new Size(568, 23);
            labelPrompt2.TabIndex = 62;
            labelPrompt2.TextAlign = ContentAlignment.MiddleCenter;
            labelPrompt2.Visible = false;
            labelPrompt2.MouseDown += Form_Update_MouseDown;
            labelPrompt2.MouseMove += Form_Update_MouseMove;
            // 
            // backgroundWorker_update
            // 
            backgroundWorker_update.DoWork += backgroundWorker_update_DoWork;
            backgroundWorker_update.RunWorkerCompleted += backgroundWorker_update_RunWorkerCompleted;
            // 
            // backgroundWorker_reconnect_timeout
            // 
            backgroundWorker_reconnect_timeout.DoWork += backgroundWorker_reconnect_timeout_DoWork;
            // 
            // backgroundWorker_connect_device
            // 
            backgroundWorker_connect_device.DoWork += backgroundWorker_connect_device_DoWork;
            // 
            // buttonCancel
            // 
            buttonCancel.AutoSize = true;
            buttonCancel.BackColor = Color.FromArgb(34, 34, 34);
            buttonCancel.BackgroundImage = Properties.Resources.button_cancel_normal;
            buttonCancel.BackgroundImageLayout = ImageLayout.Stretch;
            buttonCancel.Cursor = Cursors.Default;
            buttonCancel.EnabledSet = true;
            buttonCancel.FlatAppearance.BorderSize = 0;
            buttonCancel.FlatStyle = FlatStyle.Flat;
            buttonCancel.Font = new Font("Roboto", 11.6F);
            buttonCancel.ForeColor = Color.Black;
            buttonCancel.ImeMode = ImeMode.NoControl;
            buttonCancel.Location = new Point(485, 547);
            buttonCancel.Margin = new Padding(0);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.ShowFocusRect = false;
            buttonCancel.Size = new Size(90, 29);
            buttonCancel.TabIndex = 27;
            buttonCancel.TabStop = false;
            buttonCancel.Text = "CANCEL";
            buttonCancel.UseVisualStyleBackColor = false;
            buttonCancel.Click += buttonCancel_Click;
            buttonCancel.MouseDown += Form_Update_MouseDown;
            buttonCancel.MouseEnter += buttonCancel_MouseEnter;
            buttonCancel.MouseLeave += buttonCancel_MouseLeave;
            buttonCancel.MouseMove += Form_Update_MouseMove;
            // 
            // buttonNext
            // 
            buttonNext.AutoSize = true;
            buttonNext.BackColor = Color.FromArgb(34, 34, 34);
            buttonNext.BackgroundImage = Properties.Resources.button_update_normal;
            buttonNext.BackgroundImageLayout = ImageLayout.Stretch;
            buttonNext.Cursor = Cursors.Default;
            buttonNext.EnabledSet = true;
            buttonNext.FlatAppearance.BorderSize = 0;
            buttonNext.FlatStyle = FlatStyle.Flat;
            buttonNext.Font = new Font("Roboto", 11.6F);
            buttonNext.ForeColor = Color.White;
            buttonNext.ImeMode = ImeMode.NoControl;
            buttonNext.Location = new Point(598, 547);
            buttonNext.Margin = new Padding(0);
            buttonNext.Name = "buttonNext";
            buttonNext.ShowFocusRect = false;
            buttonNext.Size = new Size(90, 29);
            buttonNext.TabIndex = 28;
            buttonNext.TabStop = false;
            buttonNext.Text = "UPDATE";
            buttonNext.UseVisualStyleBackColor = false;
            buttonNext.Click += buttonNext_Click;
            buttonNext.MouseDown += Form_Update_MouseDown;
            buttonNext.MouseEnter += buttonNext_MouseEnter;
            buttonNext.MouseLeave += buttonNext_MouseLeave;
            buttonNext.MouseMove += Form_Update_MouseMove;
            // 
            // Form_Update
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackgroundImage = Properties.Resources.BlackShark_V2_HyperSpeed__Odessa_T2W_____Headset_Step_2;
            ClientSize = new Size(720, 600);
            Controls.Add(labelPrompt2);
            Controls.Add(labelPrompt1);
            Controls.Add(labelStep1);
            Controls.Add(labelHeader);
            Controls.Add(labelStep2);
            Controls.Add(labelPromptMessage);
            Controls.Add(labelUpdatefw);
            Controls.Add(labelUpdateprogress);
            Controls.Add(progressBarupdate);
            Controls.Add(label_cur_ver);
            Controls.Add(label_target_ver);
            Controls.Add(buttonCancel);
            Controls.Add(buttonNext);
            Font = new Font("IxtelinF5", 8.249999F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.None;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form_Update";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Form_Update";
            FormClosing += Form_Update_FormClosing;
            Load += Form_Update_Load;
            Shown += Form_Update_Shown;
            MouseDown += Form_Update_MouseDown;
            MouseMove += Form_Update_MouseMove;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
