namespace calrivan.entity.framework
{
    /// <summary>
    /// 字段数据类型的取值（HgColumnSetting.DataType 为 int，此处为常量以便 switch 的 case 使用）
    /// </summary>
    public static class EnumColumnDataType
    {
        public const int 字符 = 0;
        public const int 日期时间 = 1;
        public const int 数字 = 2;
        public const int 布尔 = 3;
        public const int 枚举 = 4;
    }
}
