namespace Net.UI.Option
{
    /// <summary>
    /// 通信端口改变事件处理
    /// </summary>
    /// <param name="portName">端口名称</param>
    /// <param name="isOpen">端口是否打开</param>
    public delegate void CommPortOptionChangedEventHandler(string portName, bool isOpen);
}
