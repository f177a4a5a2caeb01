// 替代 Microsoft Office 的互操作程序集（Word、Excel、PowerPoint）：只含 FileToSwf 调用的成员。
// Office 是宿主程序，不重建；本机没有安装 Office，所以同真实的互操作程序集一样，创建 Application 时抛出 COMException（类未注册）。
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
}

namespace Microsoft.Office.Interop
{
    internal static class NotInstalled
    {
        public static COMException Error(string application)
        {
            return new COMException("检索 COM 类工厂中 " + application + " 的组件失败：没有注册类（本机未安装 Microsoft Office）", unchecked((int)0x80040154));
        }
    }
}

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat { wdExportFormatPDF = 17 }
    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0 }
    public enum WdExportRange { wdExportAllDocument = 0 }
    public enum WdExportItem { wdExportDocumentContent = 0 }
    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks = 0 }

    public interface _Document
    {
        void ExportAsFixedFormat(string outputFileName, WdExportFormat exportFormat, bool openAfterExport, WdExportOptimizeFor optimizeFor, WdExportRange range, int from, int to,
            WdExportItem item, bool includeDocProps, bool keepIRM, WdExportCreateBookmarks createBookmarks, bool docStructureTags, bool bitmapMissingFonts, bool useISO19005_1, ref object fixedFormatExtClassPtr);
        void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument);
    }

    public interface Documents
    {
        _Document Open(ref object fileName, ref object confirmConversions, ref object readOnly, ref object addToRecentFiles, ref object passwordDocument, ref object passwordTemplate,
            ref object revert, ref object writePasswordDocument, ref object writePasswordTemplate, ref object format, ref object encoding, ref object visible, ref object openAndRepair,
            ref object documentDirection, ref object noEncodingDialog, ref object xmlTransform);
    }

    public interface _Application
    {
        Documents Documents { get; }
        void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument);
    }

    /// <summary>
    /// In the real interop assembly, Application is a COM interface marked with its coclass, so new
    /// Application() starts Word; here it is a plain class whose constructor always throws, so
    /// Documents and Quit are never reached.
    /// </summary>
    public class Application : _Application
    {
        public Application() { throw NotInstalled.Error("Word.Application"); }
        public Documents Documents { get { return null; } }
        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument) { }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType { xlTypePDF = 0 }

    public interface Workbook
    {
        void ExportAsFixedFormat(XlFixedFormatType type, object filename, object quality, object includeDocProperties, object ignorePrintAreas, object from, object to, object openAfterPublish, object fixedFormatExtClassPtr);
        void Close(object saveChanges, object filename, object routeWorkbook);
    }

    public interface Workbooks
    {
        Workbook Open(string filename, object updateLinks, object readOnly, object format, object password, object writeResPassword, object ignoreReadOnlyRecommended, object origin,
            object delimiter, object editable, object notify, object converter, object addToMru, object local, object corruptLoad);
    }

    public interface _Application
    {
        Workbooks Workbooks { get; }
        void Quit();
    }

    public class Application : _Application
    {
        public Application() { throw NotInstalled.Error("Excel.Application"); }
        public Workbooks Workbooks { get { return null; } }
        public void Quit() { }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    using Microsoft.Office.Core;

    public enum PpFixedFormatType { ppFixedFormatTypePDF = 2 }
    public enum PpFixedFormatIntent { ppFixedFormatIntentScreen = 1 }
    public enum PpPrintHandoutOrder { ppPrintHandoutVerticalFirst = 1 }
    public enum PpPrintOutputType { ppPrintOutputSlides = 1 }
    public enum PpPrintRangeType { ppPrintAll = 1 }

    public interface PrintRange { }

    public interface Presentation
    {
        void ExportAsFixedFormat(string path, PpFixedFormatType fixedFormatType, PpFixedFormatIntent intent, MsoTriState frameSlides, PpPrintHandoutOrder handoutOrder,
            PpPrintOutputType outputType, MsoTriState printHiddenSlides, PrintRange printRange, PpPrintRangeType rangeType, string slideShowName, bool includeDocProperties,
            bool keepIRMSettings, bool docStructureTags, bool bitmapMissingFonts, bool useISO19005_1, object externalExporter);
        void Close();
    }

    public interface Presentations
    {
        Presentation Open(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow);
    }

    public class Application
    {
        public Application() { throw NotInstalled.Error("PowerPoint.Application"); }
        public Presentations Presentations { get { return null; } }
        public void Quit() { }
    }
}
