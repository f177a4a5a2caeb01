namespace Utiliy
{
    /// <summary>
    /// 操作结果（即 006 的 calrivan.tools.OperateResult：HasError、Message）
    /// </summary>
    public class OperateResult : calrivan.tools.OperateResult
    {
    }
}
