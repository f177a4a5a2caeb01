namespace welsania.utility
{
	/// <summary>
	/// SQL中条件连接操作符的类型
	/// </summary>
	public enum JoinOperate : int
	{
		/// <summary>
		/// And
		/// </summary>
		And = 0,
		/// <summary>
		/// Or
		/// </summary>
		Or,
	}
}
