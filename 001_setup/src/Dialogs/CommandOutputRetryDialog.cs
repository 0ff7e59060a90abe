namespace VelsaZo.Dialogs
{
    /// <summary>
    /// 显示命令行输出（mysqld -install、service.bat install）的重试窗口；RetryDialog 已用只读可滚动的文本框显示内容
    /// </summary>
    public class CommandOutputRetryDialog : RetryDialog
    {
    }
}
