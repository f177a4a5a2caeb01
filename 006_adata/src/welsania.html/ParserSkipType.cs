namespace welsania.html
{
	/// <summary>
	/// 当处理特定类型的标记的时候，解析器忽略部分文本，退出特定标记之后恢复解析
	/// </summary>
	internal enum ParserSkipType : int
	{
		/// <summary>
		/// Don't skip
		/// </summary>
		SkipNone = 0,
		/// <summary>
		/// 忽略 script
		/// </summary>
		SkipScript = 1,
		/// <summary>
		/// 忽略 style 或者 link
		/// </summary>
		SkipStyle = 2
	}
}
