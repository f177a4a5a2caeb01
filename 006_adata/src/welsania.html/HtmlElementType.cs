namespace welsania.html
{
	/// <summary>
	/// html解析得到的对象的类型
	/// </summary>
	public enum HtmlElementType : int
	{
		/// <summary>
		/// 文本
		/// </summary>
		Text = 'T',
		/// <summary>
		/// 注释
		/// </summary>
		Comment = 'C',
		/// <summary>
		/// DOCTYPE
		/// </summary>
		DocType = 'D',
		/// <summary>
		/// 结束标记
		/// </summary>
		End = 'E',
		/// <summary>
		/// 开始标记
		/// </summary>
		Start = 'S',
	};
}
