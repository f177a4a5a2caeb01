/*
 * Reads an HTML file as GB2312 and parses it with HtmlParser. It then writes one tab-separated
 * line per parsed element to another GB2312 file.
 */
using System.IO;
using System.Text;

namespace welsania.html
{
	public class DemoCase_HtmlParser_ParseHtmlFile
	{
		
		public DemoCase_HtmlParser_ParseHtmlFile()
		{

		}

		/// <summary>
		/// 解析 Html 文件，并输出每一个元素及其属性
		/// </summary>
		/// <param name="sSrcFileName">保存html文本的文件名</param>
		/// <param name="sDestFileName">要将结果保存的文件名</param>
		public static void DoDemo(string sSrcFileName , string sDestFileName)
		{
			// Read In Html File
			StreamReader sr = new StreamReader ( File.OpenRead(sSrcFileName) , Encoding.GetEncoding("gb2312") ) ; 
			string sSource = sr.ReadToEnd() ;
			sr.Close() ;


			// Create Html Parser
			HtmlParser parser = new HtmlParser () ;
			parser.Parse ( sSource ) ;

			// Output Html Elements And Attibutes
			StreamWriter sw = new StreamWriter ( File.Create ( sDestFileName ) , Encoding.GetEncoding("gb2312") ) ; 

			for ( int i = 0 ; i < parser.GetElementCount() ; i++ )
			{
				string sLine = i.ToString() + ":\t" ;
				// Each line holds the index and a colon, then ElementType shown as a character,
				// then Value and TagAttributes, each followed by a tab.
				sLine += (char)parser.GetElement(i).ElementType + "\t" ;
				sLine += parser.GetElement(i).Value + "\t" ;
				sLine += parser.GetElement(i).TagAttributes + "\t" ;

				sw.WriteLine ( sLine ) ;
			}

			sw.Flush() ;
			sw.Close() ;
		}
	}
}
