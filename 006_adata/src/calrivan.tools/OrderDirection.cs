namespace calrivan.tools
{
	/// <summary>
	/// 排序方式
	/// </summary>
	public enum OrderDirection
	{
		/// <summary>
		/// 正序
		/// </summary>
		ASC,

		/// <summary>
		/// 倒序
		/// </summary>
		DESC
	}
}
