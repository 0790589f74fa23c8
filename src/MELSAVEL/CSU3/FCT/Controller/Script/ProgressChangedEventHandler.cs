namespace MELSAVEL.CSU3.FCT.Controller.Script
{
    /// <summary>
    /// 更新进度事件处理
    /// </summary>
    /// <param name="script">代码类定义</param>
    /// <param name="percentage">百分比（0~100）</param>
    public delegate void ProgressChangedEventHandler(IScript script, int percentage);
}
