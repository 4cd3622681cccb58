// Stand-in for Office Excel's interop types (namespace Excel). Excel is a host program and is not to
// be had here: these hold just what the step's Interop branch calls, built over the Syncfusion.XlsIO
// replacement so that SaveAs writes the sheet's cells to the given path as .xls; the other calls do
// nothing. These are plain objects, not COM objects, so under Mono the branch stops at
// Marshal.ReleaseComObject ("Value must be a Com object") after the file is saved.
using System.IO;
using Syncfusion.XlsIO;

namespace Excel
{
    public enum XlFileFormat
    {
        xlWorkbookNormal = -4143
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public class Application
    {
        private readonly Workbooks _Workbooks = new Workbooks();

        public bool Visible { get; set; }

        public bool UserControl { get; set; }

        public Workbooks Workbooks
        {
            get { return _Workbooks; }
        }

        public void Quit()
        {
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Workbooks
    {
        public _Workbook Add(object template)
        {
            return new _Workbook();
        }

        public void Close()
        {
        }
    }

    public class _Workbook
    {
        private readonly IWorkbook _Book = new ExcelEngine().Excel.Workbooks.Create();

        public object ActiveSheet
        {
            get { return new _Worksheet(_Book.ActiveSheet); }
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            using (FileStream stream = File.Create((string)Filename))
            {
                _Book.SaveAs(stream, ExcelSaveType.SaveAsXLS);
            }
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }
    }

    public class _Worksheet
    {
        private readonly IWorksheet _Sheet;

        public _Worksheet(IWorksheet sheet)
        {
            _Sheet = sheet;
        }

        public Range Cells
        {
            get { return new Range(_Sheet.Range); }
        }
    }

    public class Range
    {
        private readonly IRange _Range;

        public Range(IRange range)
        {
            _Range = range;
        }

        /// <summary>
        /// Gets the cell at a 1-based row and column as a Range; setting it sets the cell's value.
        /// </summary>
        public object this[object row, object column]
        {
            get { return new Range(_Range[(int)row, (int)column]); }
            set { _Range[(int)row, (int)column].Value2 = value; }
        }

        public object NumberFormat
        {
            set { _Range.NumberFormat = (string)value; }
        }
    }
}
