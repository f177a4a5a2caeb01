namespace welsania.utility
{
	/// <summary>
	/// sql中的比较操作符
	/// </summary>
	public enum FilterOperate : int
	{
		/// <summary>
		/// 等于
		/// </summary>
		Equal = 0,
		/// <summary>
		/// 不等于
		/// </summary>
		NotEqual = 1,
		/// <summary>
		/// 大于
		/// </summary>
		MoreThan = 2,
		/// <summary>
		/// 大于等于
		/// </summary>
		MoreEqualThan = 4,
		/// <summary>
		/// 小于
		/// </summary>
		LessThan = 5,
		/// <summary>
		/// 小于等于
		/// </summary>
		LessEqualThan = 6,
		/// <summary>
		/// like "%X%"
		/// </summary>
		Like = 7,
		/// <summary>
		/// not like "%X%"
		/// </summary>
		NotLike = 8,
		/// <summary>
		/// in "('x','x','x')"
		/// </summary>
		In = 9,
		/// <summary>
		/// not in "('x','x','x')"
		/// </summary>
		NotIn = 10,
		/// <summary>
		/// is null
		/// </summary>
		IsNull = 11,
		/// <summary>
		/// is not null
		/// </summary>
		NotIsNull = 12,
		/// <summary>
		/// SQL语句，可以用于where之后语法
		/// </summary>
		SQL = 13,
	}
}
