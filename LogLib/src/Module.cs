namespace LogLib
{
    /// <summary>
    /// 业务类型（OperationInfo 的 biztype）
    /// </summary>
    public static class Module
    {
        public const int CircleCreateStep1 = 2;
        public const int CircleCreateStep2 = 3;
    }
}
