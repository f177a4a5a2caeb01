using System;

namespace welsania.utility
{
	/// <summary>
	/// 字段类型
	/// </summary>
	public enum FilterFieldType : int
	{
		/// <summary>
		/// 字符串string类型
		/// </summary>
		String = 0,
		/// <summary>
		/// 逻辑bool类型
		/// </summary>
		Boolean = 1,
		/// <summary>
		/// 日期DateTime类型
		/// </summary>
		DateTime = 2,
		/// <summary>
		/// 新日期DateTime类型（只需要传入日期，自动转为123456代表的日期）
		/// </summary>
		Date = 3,
		/// <summary>
		/// 时间类型
		/// </summary>
		Time = 4,
		/// <summary>
		/// 数值Int类型
		/// </summary>
		Int = 5,
		/// <summary>
		/// 小数类型
		/// </summary>
		Float = 6,
		/// <summary>
		/// 货币Currency类型
		/// </summary>
		Currency = 7,
	}
}
