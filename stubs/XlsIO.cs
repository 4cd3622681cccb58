// Working replacement for the part of Syncfusion.XlsIO that the step calls. Syncfusion is not served
// here (paid licence), so the cells are written into an .xls through NPOI's HSSF.
using System;
using System.Collections;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Syncfusion.XlsIO
{
    public enum ExcelSaveType
    {
        SaveAsXLS
    }

    public class ExcelEngine : IDisposable
    {
        private readonly ExcelApplication _Excel = new ExcelApplication();

        public ExcelApplication Excel
        {
            get { return _Excel; }
        }

        /// <summary>
        /// The engine holds nothing of its own here; each workbook is released by its Close.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ExcelApplication
    {
        private readonly WorkbookCollection _Workbooks = new WorkbookCollection();

        /// <summary>
        /// Kept for the callers; the workbook is always held in memory.
        /// </summary>
        public bool UseNativeStorage { get; set; }

        public WorkbookCollection Workbooks
        {
            get { return _Workbooks; }
        }
    }

    public class WorkbookCollection
    {
        public IWorkbook Create()
        {
            return new Workbook();
        }
    }

    public interface IWorkbook
    {
        IWorksheet ActiveSheet { get; }

        void SaveAs(Stream stream, ExcelSaveType saveType);

        void Close();
    }

    public interface IWorksheet
    {
        IRange Range { get; }
    }

    public interface IRange
    {
        /// <summary>
        /// The cell at a 1-based row and column of the sheet.
        /// </summary>
        IRange this[int row, int column] { get; }

        object Value2 { set; }

        string NumberFormat { set; }
    }

    /// <summary>
    /// A workbook of one sheet, which is also the workbook's active sheet.
    /// </summary>
    internal class Workbook : IWorkbook, IWorksheet
    {
        private readonly HSSFWorkbook _Book = new HSSFWorkbook();
        private readonly ISheet _Sheet;
        // One style per number format: an .xls holds only about 4,000 styles.
        private readonly Hashtable _Styles = new Hashtable();

        public Workbook()
        {
            _Sheet = _Book.CreateSheet("Sheet1");
        }

        public IWorksheet ActiveSheet
        {
            get { return this; }
        }

        public IRange Range
        {
            get { return new CellRange(this, 1, 1); }
        }

        public void SaveAs(Stream stream, ExcelSaveType saveType)
        {
            _Book.Write(stream, true);
        }

        public void Close()
        {
            _Book.Close();
        }

        internal ICell Cell(int row, int column)
        {
            IRow sheetRow = _Sheet.GetRow(row - 1) ?? _Sheet.CreateRow(row - 1);
            return sheetRow.GetCell(column - 1) ?? sheetRow.CreateCell(column - 1);
        }

        internal ICellStyle Style(string format)
        {
            ICellStyle style = (ICellStyle)_Styles[format];
            if (style == null)
            {
                style = _Book.CreateCellStyle();
                style.DataFormat = _Book.CreateDataFormat().GetFormat(format);
                _Styles[format] = style;
            }
            return style;
        }
    }

    internal class CellRange : IRange
    {
        private readonly Workbook _Book;
        private readonly int _Row;
        private readonly int _Column;

        public CellRange(Workbook book, int row, int column)
        {
            _Book = book;
            _Row = row;
            _Column = column;
        }

        public IRange this[int row, int column]
        {
            get { return new CellRange(_Book, row, column); }
        }

        public object Value2
        {
            set
            {
                ICell cell = _Book.Cell(_Row, _Column);
                TypeCode code = Convert.GetTypeCode(value);
                if (value == null)
                {
                    cell.SetBlank();
                }
                else if (value is DateTime)
                {
                    cell.SetCellValue((DateTime)value);
                    cell.CellStyle = _Book.Style("m/d/yy");
                }
                else if (value is bool)
                {
                    cell.SetCellValue((bool)value);
                }
                else if (!(value is Enum) && code >= TypeCode.SByte && code <= TypeCode.Decimal)
                {
                    cell.SetCellValue(Convert.ToDouble(value));
                }
                else
                {
                    cell.SetCellValue(value.ToString());
                }
            }
        }

        public string NumberFormat
        {
            set { _Book.Cell(_Row, _Column).CellStyle = _Book.Style(value); }
        }
    }
}
