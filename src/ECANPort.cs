/*
 * Wraps a native CAN interface library through P/Invoke and runs a buffered send and receive
 * pipeline for one device channel. Open opens, initializes and starts the channel, allocates two
 * ring buffers, and starts a background send thread and a background receive thread. Send queues a
 * frame in the send ring and signals the send thread, which transmits queued frames one at a time
 * and moves the tail only after a successful Transmit. The receive thread polls the driver and
 * stores frames in the receive ring, and a 10 ms timer advances over stored frames. A second timer
 * reports the channel status through StatesChanged; Close ends the receive loop, and Dispose stops
 * both timers.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using UtilTools.Enums;
using UtilTools.Structs;

namespace UtilTools
{
    /// <summary>    
    /// 一个封装了 ECANVCI.DLL 的公共类   
    /// </summary>    
    public partial class ECanPort : IDisposable
    {
        #region    Dll驱动函数           
        /// <summary>       
        /// 打开设备       
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <param name="Reserved">保留参数</param>       
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS OpenDevice(uint DeviceType, uint DeviceInd, uint Reserved);
        /// <summary>       
        /// 关闭设备       
        /// </summary>       
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <returns>状态值</returns>
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS CloseDevice(uint DeviceType, uint DeviceInd);
        /// <summary>        
        /// 初始化        
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>       
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>        
        /// <param name="InitConfig">初始化参数指针</param>        
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS InitCAN(uint DeviceType, uint DeviceInd, uint CANInd, ref INIT_CONFIG InitConfig);
        /// <summary>       
        /// 读取设备信息       
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>       
        /// <param name="Info">设备信息</param>        
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS ReadBoardInfo(uint DeviceType, uint DeviceInd, out BOARD_INFO Info);
        /// <summary>        
        /// 读取错误信息        
        /// </summary>       
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>        
        /// <param name="ErrInfo">错误信息</param>       
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS ReadErrInfo(uint DeviceType, uint DeviceInd, uint CANInd, out ERR_INFO ErrInfo);
        /// <summary>       
        /// 读取CAN状态        
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>        
        /// <param name="CANStatus">CAN状态</param>       
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS ReadCanStatus(uint DeviceType, uint DeviceInd, uint CANInd, out CAN_STATUS CANStatus);
        /// <summary>        
        /// 获取参数       
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>       
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>        
        /// <param name="RefType">参数类型</param>        
        /// <param name="Data">参数指针</param>        
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS GetReference(uint DeviceType, uint DeviceInd, uint CANInd, uint RefType, out FILTER_RECORD Data);
        /// <summary>        
        /// 设置参数       
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>       
        /// <param name="RefType">参数类型</param>        
        /// <param name="Data">参数指针</param>        
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS SetReference(uint DeviceType, uint DeviceInd, uint CANInd, uint RefType, ref FILTER_RECORD Data);
        /// <summary>        
        /// 获取在缓冲区中尚未读取的帧数        
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>        
        /// <returns>大于等于0：表示帧数</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern int GetReceiveNum(uint DeviceType, uint DeviceInd, uint CANInd);
        /// <summary>        
        /// 清除缓冲区       
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>        
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS ClearBuffer(uint DeviceType, uint DeviceInd, uint CANInd);
        /// <summary>       
        /// 启动CAN        
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>       
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS StartCAN(uint DeviceType, uint DeviceInd, uint CANInd);
        /// <summary>        
        /// 发送数据        
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>       
        /// <param name="Send">要发送的数据帧数组</param>        
        /// <param name="Length">长度</param>        
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS Transmit(uint DeviceType, uint DeviceInd, uint CANInd, CAN_OBJ[] Send, ushort length);
        /// <summary>       
        /// 接收数据        
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>        
        /// <param name="Receive">用来接收的数据帧数组</param>        
        /// <param name="Length">长度</param>        
        /// <param name="WaitTime">等待超时时间，以毫秒为单位</param>        
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS Receive(uint DeviceType, uint DeviceInd, uint CANInd, out CAN_OBJ Receive, uint length, uint WaitTimeMs);
        /// <summary>        
        /// 复位CAN        
        /// </summary>        
        /// <param name="DeviceType">设备类型号</param>        
        /// <param name="DeviceInd">设备索引号(即卡1还是卡2)</param>        
        /// <param name="CANInd">CAN通道索引号(第几路CAN，即对应卡的CAN通道号)</param>        
        /// <returns>状态值</returns>        
        [DllImport("ECANVCI.DLL")]
        public static extern SEND_STATUS ResetCAN(uint DeviceType, uint DeviceInd, uint CANInd);
        #endregion

        //设备类型(USBCAN-II)、设备索引、CAN通道
        public static uint DeviceType = 4;
        /// <summary>
        /// These static selectors are shared by every instance and by the static read_can_status,
        /// so every native call in this class passes the same DeviceType, DeviceIndex and CANID
        /// values.
        /// </summary>
        public static uint DeviceIndex = 0;
        /// <summary>
        /// Passed to the driver as the CANInd channel index argument, not used as a frame
        /// identifier.
        /// </summary>
        public static uint CANID = 0;
        /// <summary>
        /// When true, SendProc sets bit 31 of every outgoing ID and marks the frame extended,
        /// whatever the queued frame's own ExternFlag says.
        /// </summary>
        public bool IsExtendedFormat = false;//是否使用扩展帧
        /// <summary>
        /// Raised from the status timer with the result of read_can_status, and with SEND_FAIL when
        /// the send thread or the receive loop catches an exception.
        /// </summary>
        public event Action<SEND_STATUS> StatesChanged;//CAN状态事件
        /// <summary>
        /// Volatile so that the receive thread's while(IsOpen) loop and WaitReceive's check see the
        /// value Close writes on another thread.
        /// </summary>
        private volatile bool IsOpen = false;

        //接收缓冲区        
        public bool EnableProc = true;//是否启动接收数据任务
        /// <summary>
        /// Both buffers are rings: Head is the next slot to write, Tail is the next slot to read,
        /// and Head == Tail means empty.
        /// </summary>
        public const int REC_MSG_BUF_MAX = 10000;
        /// <summary>
        /// Null until Open succeeds.
        /// </summary>
        public CAN_OBJ[] RecBuffer;
        /// <summary>
        /// Advanced only in WaitReceive, one frame per call, and wrapped to 0 when it reaches
        /// REC_MSG_BUF_MAX.
        /// </summary>
        public uint RecBufferHead;
        /// <summary>
        /// Advanced only in ProcessRecBuffer.
        /// </summary>
        public uint RecBufferTail;
        /// <summary>
        /// Taken only by the ReceiveTimer callback, through TryEnter, so overlapping timer ticks
        /// skip instead of queueing.
        /// </summary>
        private readonly object RecLock = new object();

        //发送缓冲区
        public const int SEND_MSG_BUF_MAX = 10000;
        /// <summary>
        /// Null until Open succeeds, so calling Send before that throws NullReferenceException.
        /// </summary>
        public CAN_OBJ[] SendBuffer;
        /// <summary>
        /// Advanced only by Send, wrapping through the modulo.
        /// </summary>
        public uint SendBufferHead;
        /// <summary>
        /// Advanced only by SendProc, and only after Transmit reports success.
        /// </summary>
        public uint SendBufferTail;

        //接收缓冲区任务线程，用来监听是否缓冲区中有数据，如果有则读取之
        private readonly Timer ReceiveTimer;
        //用一个独立的线程来持续读取CAN总线数据
        private readonly Timer ProcessTimer;
        //发送数据相关定义
        private readonly AutoResetEvent SendARE;
        /// <summary>
        /// Invoked once, from the thread that Open starts; SendProc then loops until it catches an
        /// exception.
        /// </summary>
        private readonly TimerCallback SendTimerCallback;

        private readonly AutoResetEvent WaitARE;
        /// <summary>
        /// Invoked repeatedly by Open's receive thread for as long as IsOpen stays true.
        /// </summary>
        private readonly TimerCallback WaitTimerCallback;

        /// <summary>
        /// Both timers start here, before Open: ProcessRecBuffer returns at once while Head and
        /// Tail are equal, and the status timer calls the native status read whenever StatesChanged
        /// has a handler.
        /// </summary>
        public ECanPort() {
            // Fires every 10 ms on the thread pool; a pass that starts while the previous one is
            // still running is skipped.
            this.ReceiveTimer = new Timer((state) => { if(Monitor.TryEnter(RecLock)) { try { ProcessRecBuffer(state); } finally { Monitor.Exit(RecLock); } } }, null, 10, 10);

            // First tick after 10 ms, then one every 2000 ms.
            this.ProcessTimer = new Timer((state) => { ReadStatus(); }, null, 10, 2000);

            // Auto-reset and initially unsignaled, so SendProc blocks until the first Send.
            this.SendARE = new AutoResetEvent(false);

            // The constructor only stores these callbacks; Open starts SendProc and WaitReceive.
            this.SendTimerCallback = (state) => { SendProc(state); };

            this.WaitARE = new AutoResetEvent(false);

            this.WaitTimerCallback = (state) => { WaitReceive(); };

        }

        /// <summary>
        /// 打开设备、初始化并启动CAN，分配收发缓冲区，启动发送和接收线程
        /// </summary>
        public SEND_STATUS Open(INIT_CONFIG config) {
            // The || chain stops at the first step that fails; later steps are not attempted, and
            // no buffers or threads are created.
            if(OpenDevice(DeviceType, DeviceIndex, 0) != SEND_STATUS.SEND_SUCCESS
                || InitCAN(DeviceType, DeviceIndex, CANID, ref config) != SEND_STATUS.SEND_SUCCESS
                || StartCAN(DeviceType, DeviceIndex, CANID) != SEND_STATUS.SEND_SUCCESS) {
                return SEND_STATUS.SEND_FAIL;
            }
            // The buffers exist before IsOpen is set and before either thread starts, so neither
            // thread reads a null buffer.
            RecBuffer = new CAN_OBJ[REC_MSG_BUF_MAX];
            SendBuffer = new CAN_OBJ[SEND_MSG_BUF_MAX];
            // Must be set before the receive thread starts, or its while(IsOpen) loop would end at
            // once.
            IsOpen = true;
            // Background threads do not keep the process alive after the foreground threads end.
            new Thread(() => { SendTimerCallback(null); }) { IsBackground = true }.Start();
            // Each WaitReceive call returns after storing one frame, after 2000 ms without data,
            // or after Close, and the loop then calls it again.
            new Thread(() => { while(IsOpen) { WaitTimerCallback(null); } }) { IsBackground = true }.Start();
            return SEND_STATUS.SEND_SUCCESS;
        }

        /// <summary>
        /// 将一帧数据放入发送缓冲区
        /// </summary>
        public void Send(CAN_OBJ frame) {
            // Writes at Head, then moves Head on; for example Head 9999 becomes (9999 + 1) % 10000
            // = 0.
            SendBuffer[SendBufferHead] = frame;
            SendBufferHead = (SendBufferHead + 1) % SEND_MSG_BUF_MAX;
            // Auto-reset, so several Sets before SendProc waits have the effect of one; SendProc
            // compares Head and Tail again each pass.
            SendARE.Set();
        }

        /// <summary>
        /// 结束接收线程并关闭设备
        /// </summary>
        public SEND_STATUS Close() {
            // Cleared first so the receive loop stops within about 1 ms; the timers keep running
            // until Dispose.
            IsOpen = false;
            return CloseDevice(DeviceType, DeviceIndex);
        }

        /// <summary>
        /// 读取当前通道的CAN状态
        /// </summary>
        public static SEND_STATUS read_can_status() {
            // The CAN_STATUS that is read is discarded; only the return code reaches the caller,
            // and ReadStatus passes that code to StatesChanged.
            return ReadCanStatus(DeviceType, DeviceIndex, CANID, out CAN_STATUS status);
        }

        /// <summary>
        /// Runs on the 10 ms timer under RecLock; it counts the frames between Tail and a snapshot
        /// of Head and advances Tail over them.
        /// </summary>
        private void ProcessRecBuffer(object state) {
            if(EnableProc == false) {
                return;
            }
            // Head is read once so the empty test and the count below use the same value.
            uint lock_head = RecBufferHead;
            //如果缓冲区头和尾相同则为空，就直接返回
            //缓冲池中是否有数据
            if(lock_head == RecBufferTail) {
                return;
            }
            //如果有则读取有效的数据个数
            int count = 0;
            // Example without wrap: Head 5, Tail 2 gives 3; with wrap, Head 3 and Tail 9998 gives
            // 3 + (10000 - 9998) = 5.
            if(lock_head > RecBufferTail) {
                count = (int)(lock_head - RecBufferTail);
            }
            else {
                count = (int)(RecBufferHead + (REC_MSG_BUF_MAX - RecBufferTail));
            }
            //如果缓冲池里的数据大于要求的个数，则读取最大个数
            if(count > ECanPort.REC_MSG_BUF_MAX) {
                count = ECanPort.REC_MSG_BUF_MAX;
            }
            //如果没有数据则直接返回
            if(count <= 0) {
                return;
            }
            // Logged at debug level once per pass that finds frames.
            SysLog.Debug($"读取接收缓冲区数据{count}帧");
            //在缓冲池取出数据
            for(; count > 0; count--) {
                //取出数据的时候要处理缓冲池数据指针交叉情况 
                if(RecBufferTail >= REC_MSG_BUF_MAX) {
                    // Tail is wrapped before each slot is used, so a Tail of 10000 reads slot 0.
                    RecBufferTail = 0;
                }

                // Each pending slot is overwritten with an empty CAN_OBJ as Tail passes it; this
                // method passes the frame values nowhere.
                RecBuffer[RecBufferTail] = new CAN_OBJ();
                RecBufferTail++;
            }
        }
        /// <summary>
        /// Called every 2000 ms by ProcessTimer; with no subscriber it skips the native call.
        /// </summary>
        private void ReadStatus() {
            if(StatesChanged != null) {
                StatesChanged(ECanPort.read_can_status());
            }
        }
        /// <summary>
        /// Send-thread body: waits for queued frames, then transmits up to 10 per pass, one
        /// Transmit call per frame.
        /// </summary>
        private void SendProc(object state) {
            SEND_STATUS result = SEND_STATUS.SEND_SUCCESS;
            //工作在标准格式
            uint MsgFormat = 0x00000000;
            //每次发送一个数据，占一个缓冲的位置，发送完毕缓冲区 会自动清空。     
            try {
                #region 发送数据         
                while(true) {
                    // Waits only when the ring looks empty; if a Send came in meanwhile, the event
                    // is already set and WaitOne returns at once.
                    if(SendBufferHead == SendBufferTail) {
                        SendARE.WaitOne();
                    }
                    // Head is snapshotted so the empty check and the count below agree.
                    uint lockHead = SendBufferHead;
                    //发送缓冲池中是否有数据
                    if(lockHead == SendBufferTail) {
                        // A wakeup that finds nothing to send sleeps 10 ms and checks again.
                        Thread.Sleep(10);
                        continue;
                    }

                    // A one-element array is built each pass and reused for every frame in the
                    // batch, because Transmit takes an array and is called with length 1.
                    CAN_OBJ[] sendMsg = new CAN_OBJ[1];
                    // Eight bytes are copied from each queued frame, so every frame passed to Send
                    // needs a Data array of at least 8 bytes; a shorter one throws, the outer
                    // catch runs and the send loop ends.
                    sendMsg[0].Data = new byte[8];

                    int count;
                    // The same head/tail count as in ProcessRecBuffer; for example Head 4 and Tail
                    // 9995 gives 4 + 5 = 9, and Head 20 with Tail 3 gives 17, which the cap then
                    // cuts to 10.
                    if(lockHead > SendBufferTail) {
                        count = (int)(lockHead - SendBufferTail);
                    }
                    else {
                        count = (int)(SendBufferHead + (SEND_MSG_BUF_MAX - SendBufferTail));
                    }
                    //一次发送十帧数据
                    if(count > 10) {
                        // At most 10 frames are sent per pass, and the outer loop takes the rest.
                        count = 10;
                    }
                    if(count < 1) {
                        continue;
                    }
                    else {
                        for(uint j = 0; j < count; j++) {
                            if(SendBufferTail >= SEND_MSG_BUF_MAX) {
                                SendBufferTail = 0;
                            }

                            // Reset for each frame so an extended flag does not carry over to the
                            // next frame.
                            MsgFormat = 0x00000000;
                            if(IsExtendedFormat == true)
                                MsgFormat = 0x80000000;
                            if(SendBuffer[SendBufferTail].ExternFlag == 1)
                                MsgFormat = 0x80000000;
                            // Adding 0x80000000 sets bit 31 when the ID is below 2^31; for example
                            // ID 0x18FF0001 is sent as 0x98FF0001.
                            sendMsg[0].ID = MsgFormat + SendBuffer[SendBufferTail].ID;
                            // DataLen is always 8, whatever the queued frame's own length.
                            sendMsg[0].DataLen = 8;
                            for(int i = 0; i < sendMsg[0].DataLen; i++) {
                                sendMsg[0].Data[i] = SendBuffer[SendBufferTail].Data[i];
                            }

                            // Outgoing frames are always data frames (RemoteFlag 0) with SendType
                            // 0.
                            sendMsg[0].RemoteFlag = 0;
                            sendMsg[0].SendType = 0;
                            //CAN通讯标准
                            if(MsgFormat == 0x80000000) {
                                sendMsg[0].ExternFlag = 1;
                            }
                            else {
                                sendMsg[0].ExternFlag = 0;
                            }

                            //发送数据帧         
                            if(ECanPort.Transmit(DeviceType, DeviceIndex, CANID, sendMsg, 1) != SEND_STATUS.SEND_SUCCESS)
                                //发送失败，数据保留在缓冲区中
                            {
                                // Tail does not move, so the next loop iteration sends the same
                                // frame again, and the frames behind it wait until it succeeds.
                                result = SEND_STATUS.SEND_FAIL;
                            }
                            else {
                                //将发送缓冲区的数据帧删除      
                                SendBuffer[SendBufferTail] = new CAN_OBJ();
                                // Clearing the slot and moving Tail only here is what makes a
                                // failed frame stay queued.
                                SendBufferTail = (SendBufferTail + 1) % SEND_MSG_BUF_MAX;
                                result = SEND_STATUS.SEND_SUCCESS;
                            }
                        }
                    }
                }
                #endregion
            }
            catch(Exception ex) {
                // After this, SendProc returns and nothing in this class restarts it, so queued
                // frames are no longer transmitted.
                if(StatesChanged != null) {
                    StatesChanged(SEND_STATUS.SEND_FAIL);
                }
            }
            finally {
                SendARE.Dispose();
            }
        }
        /// <summary>
        /// Polls about every 1 ms for up to 2000 ms, or until Close, and stores at most one frame per
        /// call.
        /// </summary>
        private void WaitReceive() {
            // Polls the pending count about every 1 ms and reads at most one frame per call into
            // the receive ring.
            DateTime oldTime = DateTime.Now; // 取得系统当前时间。
            while(true) {
                Thread.Sleep(1);
                // Returns after 2000 ms without a frame, or as soon as Close clears IsOpen.
                if(oldTime.AddMilliseconds(2000) <= DateTime.Now || !IsOpen) {
                    break;
                }
                try {
                    // A result of 0 means nothing pending, so polling goes on; a negative result
                    // ends this call.
                    int state = ECanPort.GetReceiveNum(DeviceType, DeviceIndex, CANID);
                    if(state == 0) {
                        continue;
                    }
                    else if(state < 0)   // 表示发送或接收错误，直接退出。
                    {
                        WaitARE.Dispose();
                        break;
                    }
                    else {
                        // Reads one frame with a wait of 0; success here is READ_SUCCESS, not
                        // SEND_SUCCESS. Failed reads are retried every 1 ms, and after 100 ms the
                        // method returns without storing anything.
                        if(ECanPort.Receive(DeviceType, DeviceIndex, CANID, out CAN_OBJ obj, 1, 0) != SEND_STATUS.READ_SUCCESS) {
                            DateTime time0 = DateTime.Now; // 取得系统当前时间。
                            while(ECanPort.Receive(DeviceType, DeviceIndex, CANID, out obj, 1, 0) != SEND_STATUS.READ_SUCCESS) {
                                if(time0.AddMilliseconds(100) <= DateTime.Now) // 超时退出。
                                {
                                    WaitARE.Dispose();
                                    return;
                                }
                                else {
                                    Thread.Sleep(1);
                                }
                            }
                        }
                        // Stored at Head, and then Head wraps at 10000; the break makes each call
                        // store one frame, and the thread loop calls again.
                        RecBuffer[RecBufferHead] = obj;
                        RecBufferHead++;
                        if(RecBufferHead >= REC_MSG_BUF_MAX) {
                            RecBufferHead = 0;
                        }
                        break;
                    }
                }
                catch(Exception ex) {
                    // Reported as SEND_FAIL; the call ends, and the thread loop starts a new one
                    // while IsOpen is true.
                    if(StatesChanged != null) {
                        StatesChanged(SEND_STATUS.SEND_FAIL);
                    }
                    break;
                }
            }

            WaitARE.Dispose();
        }

        

        #region IDisposable 成员
        /// <summary>
        /// Stops only the two timers; it neither closes the device nor clears IsOpen, so Close is
        /// needed for those.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            this.ReceiveTimer.Dispose();
            this.ProcessTimer.Dispose();
        }
        // 执行与释放或重置非托管资源相关的应用程序定义的任务。
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
