namespace Net.Core.Communication.Serial.Sync
{
    /// <summary>
    /// 同步串口通信接口
    /// </summary>
    public interface ISyncCommunication
    {
        /// <summary>
        /// 通信状态发生改变
        /// </summary>
        event CommStatusChangedEventHandler StatusChanged;

        /// <summary>
        /// Open returns void, so read this flag or watch StatusChanged to learn whether opening
        /// worked.
        /// </summary>
        bool IsOpen { get; }
        bool TxSilenceEnable { get; set; }


        /// <summary>
        /// 改变通信波特率
        /// </summary>
        /// <param name="baudRate">通信波特率</param>
        void ChangeBaudRate(int baudRate);

        /// <summary>
        /// 关闭通信
        /// </summary>
        bool Close();

        /// <summary>
        /// 打开通信
        /// </summary>
        /// <param name="portName">端口名</param>
        /// <param name="baudRate">波特率</param>
        void Open(string portName, int baudRate);

        /// <summary>
        /// Sets the wait in milliseconds for the send-and-wait calls. SendWaitTimeReceive waits the
        /// whole period, while the expected-length versions can return sooner.
        /// </summary>
        void SetSyncTime(int msec);

        /// <summary>
        /// 发送数据并转入等待，直至超时
        /// </summary>
        /// <param name="sendBuffer">发送缓冲区</param>
        /// <param name="length">发送缓冲区有效数据长度</param>
        /// <param name="receivedBuffer">接收缓冲区</param>
        bool SendWaitTimeReceive(byte[] sendBuffer, int length, out byte[] receivedBuffer);

        /// <summary>
        /// 发送数据并等待，直至接收到预期长度数据或者超时
        /// </summary>
        /// <param name="sendBuffer">发送缓冲区</param>
        /// <param name="length">发送缓冲区有效数据长度</param>
        /// <param name="receivedBuffer">接收缓冲区</param>
        bool SendExpectedLengthReceive(byte[] sendBuffer, int length, int expectLength, out byte[] receivedBuffer);

        /// <summary>
        /// 发送数据并等待，直至接收到预期长度数据或者超时
        /// </summary>
        /// <param name="txBuffer">发送缓冲区</param>
        /// <param name="txLength">发送缓冲区有效数据长度</param>
        /// <param name="receivedBuffer">接收缓冲区</param>
        bool SendExpectedLengthReceive(byte[] txBuffer, int txLength, int expectLength, out byte[] receivedBuffer, bool isAlwaysGet);
    }
}
