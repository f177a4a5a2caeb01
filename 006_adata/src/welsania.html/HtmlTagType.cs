/*
 * Numeric kinds of HTML tag; unlike HtmlElementType's character codes, these don't cast across.
 */
namespace welsania.html
{
	/// <summary>
	/// html标记的类型
	/// </summary>
	internal enum HtmlTagType : int
	{
		/// <summary>
		/// Zero value, so an unset HtmlTagType reads as None.
		/// </summary>
		None = 0,
		Comment = 1,
		DocType = 2,
		End = 3,
		Start = 4,
	}
}
