namespace MELSAVEL.CSU3.FCT.Controller.Script
{
    /// <summary>
    /// 脚本接口
    /// </summary>
    public interface IScript
    {
        /// <summary>
        /// 显示文字
        /// </summary>
        event PostMessageEventHandler PostMessage;

        /// <summary>
        /// 更新进度
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// 传送数据
        /// </summary>
        event TransmitDataEventHandler TransmitData;

        bool AllowExecute { get; set; }
        string Content { get; }
        string Name { get; }
        string TargetDir { get; set; }

        void Initialize();
        /// <summary>
        /// Incoming bytes enter here and outgoing bytes leave through TransmitData, so the caller
        /// carries both directions.
        /// </summary>
        void PushReceivedData(byte[] dataArray);
        /// <summary>
        /// Call repeatedly while it returns NextStep. Terminated means the script ended early,
        /// TimeOut that it ended waiting, and Finished that it ran to completion, so stop calling
        /// on any of them.
        /// </summary>
        ScriptResult StepOver(params object[] param);
        void Stop();
        object[] ToRowValues();
    }

    /// <summary>
    /// 显示文字事件处理
    /// </summary>
    /// <param name="script">代码类定义</param>
    /// <param name="message">显示文字</param>
    /// <param name="hasNewLine">是否新行开始</param>
    public delegate void PostMessageEventHandler(IScript script, string message, bool hasNewLine);
    /// <summary>
    /// 脚本执行结果
    /// </summary>
    public enum ScriptResult
    {
        /// <summary>
        /// 下一步
        /// </summary>
        NextStep = 0,

        /// <summary>
        /// 主动结束
        /// </summary>
        Terminated,

        /// <summary>
        /// 执行完毕
        /// </summary>
        Finished,

        /// <summary>
        /// 等待逾时，如同主动结束
        /// </summary>
        TimeOut
    }

    /// <summary>
    /// 传送数据事件
    /// </summary>
    /// <param name="script">代码类定义</param>
    /// <param name="dataArray">数据</param>
    public delegate void TransmitDataEventHandler(IScript script, byte[] dataArray);
}
