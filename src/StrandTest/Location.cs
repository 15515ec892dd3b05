namespace StrandTest
{
    /// <summary>
    /// 通道所在位置
    /// </summary>
    public enum Location
    {
        Left
    }
}
