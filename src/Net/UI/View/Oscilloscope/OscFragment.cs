namespace Net.UI.View.Oscilloscope
{
    /// <summary>
    /// 示波器加载完毕事件处理
    /// </summary>
    public delegate void AfterLoadEventHandler();
    /// <summary>
    /// One of several same-shaped ExceptionThrownEventHandler delegates, so qualify the namespace
    /// when more than one is imported.
    /// </summary>
    public delegate void ExceptionThrownEventHandler(object sender, string message);
    /// <summary>
    /// 示波器参数改变事件处理
    /// </summary>
    /// <param name="index">通道号</param>
    /// <param name="offset">偏移</param>
    /// <param name="scale">垂直比例</param>
    /// <param name="gain">增益</param>
    /// <param name="isVisible">是否可见</param>
    public delegate void ParameterChangedEventHandler(int index, int offset, float scale, float gain, bool isVisible);

}
