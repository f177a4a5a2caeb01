namespace calrivan.entity.framework
{
    /// <summary>
    /// 用户状态（Normal、NormalState、启用 为同一“启用”状态的三个名称）
    /// </summary>
    public enum EnumUserState
    {
        Normal = 1,
        NormalState = Normal,
        启用 = Normal,
        禁用 = -1
    }

    /// <summary>
    /// 用户状态（HR 查询条件中使用，值与 EnumUserState 一致）
    /// </summary>
    public enum HgUserState : short
    {
        Normal = 1,
        Delete = -1
    }

    /// <summary>
    /// 权限类型（菜单或菜单下的其他操作）
    /// </summary>
    public enum MenuPermissionType
    {
        Menu,
        OtherAction
    }

    /// <summary>
    /// 系统设置的值类型（Text 与 字符 相同）
    /// </summary>
    public enum EnumSysSettingType
    {
        字符,
        日期时间,
        数字,
        布尔,
        枚举,
        单选,
        Const,
        Text = 字符
    }

    /// <summary>
    /// 字段数据类型（与 EnumColumnDataType 取值一致，Code 即 枚举：取值来自字段选项）
    /// </summary>
    public enum ColumnDataType
    {
        Code = EnumColumnDataType.枚举
    }

    /// <summary>
    /// 任务周期单位
    /// </summary>
    public enum EnumTaskPeriodUnit
    {
        Day
    }

    /// <summary>
    /// 任务周期类型
    /// </summary>
    public enum EnumTaskPeriodType
    {
        IntervalTime
    }
}
