/*
 * A single-pass tokenizer that splits HTML into a flat list of text, comment, doctype, start and
 * end elements, with no tree or nesting. Callers run Parse, then read elements by index through
 * GetElementCount and GetElement. After a script or style start tag, everything up to the matching
 * closing tag becomes one text element, so markup inside it is not split.
 */
using System.Collections.Generic;

namespace welsania.html
{
	/// <summary>
	/// html解析得到的对象：文本、注释、DOCTYPE、开始或结束标记
	/// </summary>
	public class HtmlElement
	{
		public HtmlElementType ElementType { get; set; }

		/// <summary>
		/// 标记名（小写）或文本内容
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// 开始标记的属性文本
		/// </summary>
		public string TagAttributes { get; set; }
	}

	/// <summary>
	/// 简单的html解析器：把html文本切分为元素序列，script 和 style 的内容不解析
	/// </summary>
	public class HtmlParser
	{
		/// <summary>
		/// Reused across calls, since Parse clears it first.
		/// </summary>
		private readonly List<HtmlElement> elements = new List<HtmlElement>();

		public void Parse(string source)
		{
			elements.Clear();
			ParserSkipType skip = ParserSkipType.SkipNone;
			int pos = 0;
			while (pos < source.Length)
			{
				int lt = source.IndexOf('<', pos);
				// In raw-text mode the next split point is the matching closing tag, found
				// case-insensitively, and the mode lasts only this one iteration.
				if (skip != ParserSkipType.SkipNone)
				{
					string endTag = skip == ParserSkipType.SkipScript ? "</script" : "</style";
					lt = source.IndexOf(endTag, pos, System.StringComparison.OrdinalIgnoreCase);
					skip = ParserSkipType.SkipNone;
				}
				if (lt < 0) lt = source.Length;
				AddText(source.Substring(pos, lt - pos));
				if (lt >= source.Length) break;

				HtmlTagType tagType = TagTypeAt(source, lt);
				string close = tagType == HtmlTagType.Comment ? "-->" : ">";
				int end = source.IndexOf(close, lt + 1, System.StringComparison.Ordinal);
				// A "<" that cannot start a tag, as in "a < b", or that has no closing ">" is kept
				// as a one-character text element and scanning resumes after it.
				if (tagType == HtmlTagType.None || end < 0)
				{
					AddText(source.Substring(lt, 1));
					pos = lt + 1;
					continue;
				}
				string inner = source.Substring(lt + 1, end - lt - 1);
				pos = end + close.Length;
				switch (tagType)
				{
					case HtmlTagType.Comment:
						// inner starts after "<", so Substring(3) removes "!--"; "<!-- x -->"
						// gives " x ".
						elements.Add(new HtmlElement { ElementType = HtmlElementType.Comment, Value = inner.Substring(3) });
						break;
					case HtmlTagType.DocType:
						elements.Add(new HtmlElement { ElementType = HtmlElementType.DocType, Value = inner.Substring(1).Trim() });
						break;
					case HtmlTagType.End:
						elements.Add(new HtmlElement { ElementType = HtmlElementType.End, Value = inner.Substring(1).Trim().ToLower() });
						break;
					default:
						// A self-closing slash is trimmed, so "<br />" yields name "br" and no
						// attributes.
						inner = inner.TrimEnd('/').Trim();
						int space = inner.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
						string name = (space < 0 ? inner : inner.Substring(0, space)).ToLower();
						elements.Add(new HtmlElement { ElementType = HtmlElementType.Start, Value = name, TagAttributes = space < 0 ? "" : inner.Substring(space + 1).Trim() });
						if (name == "script") skip = ParserSkipType.SkipScript;
						else if (name == "style") skip = ParserSkipType.SkipStyle;
						break;
				}
			}
		}

		public int GetElementCount()
		{
			return elements.Count;
		}

		public HtmlElement GetElement(int index)
		{
			return elements[index];
		}

		private void AddText(string text)
		{
			// Whitespace-only text between tags is dropped.
			if (text.Trim().Length > 0)
				elements.Add(new HtmlElement { ElementType = HtmlElementType.Text, Value = text });
		}

		private static HtmlTagType TagTypeAt(string source, int lt)
		{
			// A "<" at the last position cannot start a tag.
			if (lt + 1 >= source.Length) return HtmlTagType.None;
			if (string.CompareOrdinal(source, lt, "<!--", 0, 4) == 0) return HtmlTagType.Comment;
			char c = source[lt + 1];
			if (c == '!') return HtmlTagType.DocType;
			if (c == '/') return HtmlTagType.End;
			return char.IsLetter(c) ? HtmlTagType.Start : HtmlTagType.None;
		}
	}
}
