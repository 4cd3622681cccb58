using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Excel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Framework;
using Syncfusion.XlsIO;

namespace Generated.IntegrationProject1
{
    /// <summary>
    /// Component that writes each item of an object-array input variable as one spreadsheet row,
    /// one column per property marked with ExcelFieldAttribute, and stores the workbook bytes as a
    /// FileDataType result variable. It writes either through the Syncfusion XlsIO engine in memory
    /// or through Office Interop automation of Excel.
    /// </summary>
    [VirtuosoComponentDescription()]
    public class DynamicClassWrite : AbstractSinglePathProcessComponent, LogicBase.Framework.IStorable, LogicBase.Core.ISinglePathDataAdded, LogicBase.Core.ISinglePathComponent, LogicBase.Core.IOrchestrationComponent, LogicBase.Framework.IValidWithNofication, LogicBase.Framework.IValid
    {
        /// <summary>
        /// When true, the column names go on row 1 and the data starts on row 2.
        /// </summary>
        private bool _OutputFieldNamesOnFirstRow = true;
        /// <summary>
        /// This is the element type whose marked properties become columns. Run reads each value by
        /// reflection on this type, so the input items must be instances of it.
        /// </summary>
        private Type _TypeOfValues = typeof(DynamicClass);
        private string _InputVariable = "";
        private char _Separator = ',';
        /// <summary>
        /// This is resolved against the run's data in Run to get the file name stored on the
        /// result.
        /// </summary>
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _OutputFileName = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
        private string _ResultVariableName = "";
        /// <summary>
        /// This selects the writing path in Run: true uses Syncfusion in memory, false starts a
        /// hidden Excel through Interop and goes through a temporary file.
        /// </summary>
        private bool _UseSyncfusionLibs = true;
        [Category("setup")]
        public bool UseSyncfusionLibs
        {
            get { return _UseSyncfusionLibs; }
            set { _UseSyncfusionLibs = value; }
        }
        [Category("setup")]
        public bool OutputFieldNamesOnFirstRow
        {
            get { return _OutputFieldNamesOnFirstRow; }
            set { _OutputFieldNamesOnFirstRow = value; }
        }
        [Category("setup"), NullValueRule(), TypeConverter(typeof(LogicBase.Core.Data.TypeEditors.ComplexTypeListTypeConverter))]
        public Type TypeOfValues
        {
            get { return _TypeOfValues; }
            // Setting the property re-runs validation, so the property rules are checked again as
            // soon as the value changes.
            set { _TypeOfValues = value; IsValid(true); }
        }
        [Category("input"), StringNotEmptyRule(), VariableType("TypeOfValues", true, true), Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string InputVariable
        {
            get { return _InputVariable; }
            set { _InputVariable = value; IsValid(true); }
        }
        [Category("Output")]
        public char Separator
        {
            get
            { return _Separator; }
            set
            { _Separator = value; }
        }

        [Category("Output"), VariableType(typeof(string), false, false), VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType OutputFileName
        {
            get { return _OutputFileName; }
            set { _OutputFileName = value; IsValid(true); }
        }
        [Category("Output"), StringNotEmptyRule(), Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor)), VariableType(typeof(FileDataType), false, true)]
        public string ResultVariableName
        {
            get { return _ResultVariableName; }
            set { _ResultVariableName = value; IsValid(true); }
        }
        /// <summary>
        /// This creates an empty reasons list, so the method contributes no invalid reasons of its
        /// own.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList list = new InvalidReasonsList();
            return list.GetInvalidReasons();
        }
        public override void WriteToStream(ObjectWriteStream stream)
        {
            // The key names written here must match the keys read back in ReadFromStream, or a
            // stored component will not load its settings.
            base.WriteToStream(stream);
            stream.AddValue("_OutputFieldNamesOnFirstRow", _OutputFieldNamesOnFirstRow);
            stream.AddValue("_TypeOfValues", _TypeOfValues);
            stream.AddValue("_InputVariable", _InputVariable);
            stream.AddValue("_Separator", _Separator);
            stream.AddValue("_OutputFileName", _OutputFileName);
            stream.AddValue("_ResultVariableName", _ResultVariableName);
            stream.AddValue("_UseSyncfusionLibs", _UseSyncfusionLibs);
        }
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _OutputFieldNamesOnFirstRow = (bool)stream.GetValue("_OutputFieldNamesOnFirstRow", typeof(bool));
            _TypeOfValues = (Type)stream.GetValue("_TypeOfValues", typeof(Type));
            _InputVariable = (string)stream.GetValue("_InputVariable", typeof(string));
            _Separator = (char)stream.GetValue("_Separator", typeof(char));
            _OutputFileName = (VariableOrValueDataType)stream.GetValue("_OutputFileName", typeof(VariableOrValueDataType));
            _ResultVariableName = (string)stream.GetValue("_ResultVariableName", typeof(string));
            // The key is read only if present, so a stream that lacks it leaves the field at its
            // default of true.
            if (stream.ContainsValue("_UseSyncfusionLibs"))
            {
                _UseSyncfusionLibs = stream.GetBoolean("_UseSyncfusionLibs");
            }
        }
        public override void Run(IData data)
        {
            Excel.Application excel = null;
            Excel._Workbook wb = null;
            Excel._Worksheet ws = null;
            try
            {
                // The run fails early, before any workbook is created, if the input variable is
                // missing from the data.
                if (!data.Exists(InputVariable))
                {
                    throw new Exception(string.Format("Parameter '{0}' doesn't exist", InputVariable));
                }
                string outputFileName = (string)OutputFileName.GetValue(data);
                PropertyInfo[] properties = TypeOfValues.GetProperties();
                if (IsDebugEnabled)
                {
                    LogDebug(data, string.Format("{0} properties in DataType", properties.Length));
                }
                Hashtable fieldProperties = new Hashtable();
                System.Collections.ArrayList excelFields = new System.Collections.ArrayList();

                foreach (PropertyInfo property in properties)
                {
                    // Properties without an ExcelFieldAttribute are skipped. Only the first
                    // attribute found on a property is used.
                    object[] atts = property.GetCustomAttributes(typeof(LogicBase.Framework.ExcelFieldAttribute), true);
                    if ((atts != null) && (atts.Length > 0))
                    {
                        // The attribute instance is the lookup key, so the property for a column
                        // can be found again after the attribute array is sorted.
                        fieldProperties.Add(atts[0], property);
                        excelFields.Add(atts[0]);
                    }
                }

                LogicBase.Framework.ExcelFieldAttribute[] fields = (LogicBase.Framework.ExcelFieldAttribute[])excelFields.ToArray(typeof(LogicBase.Framework.ExcelFieldAttribute));
                if ((fields == null) || (fields.Length == 0))
                {
                    throw new Exception(string.Format("\"{0}\" type does not contain the properties with \"ExcelFieldAttribute\" attributes", TypeOfValues));
                }


                // The column order comes from the attributes' own comparison, not from the order
                // in which reflection returned the properties.
                Array.Sort(fields);

                FileDataType result = new FileDataType();
                // The file name is set on the result here. The contents are set only after the
                // workbook is saved.
                result.FileName = outputFileName;

                // This local copy is cleared after the header row is written, so the header goes
                // out once without changing the component's setting.
                bool outputFieldNamesOnFirstRow = OutputFieldNamesOnFirstRow;
                // create an excel app
                ExcelEngine xls = null;
                IWorkbook workbook = null;
                IWorksheet sheet = null;

                // Only one pair of objects is created: sheet for Syncfusion or excel, wb and ws
                // for Interop. Later branches test UseSyncfusionLibs again to choose the matching
                // pair.
                if (UseSyncfusionLibs)
                {
                    if (IsDebugEnabled)
                    {
                        LogDebug(data, "Using Syncfusion libraries");
                    }
                    xls = new ExcelEngine();
                    xls.Excel.UseNativeStorage = false;
                    workbook = xls.Excel.Workbooks.Create();
                    sheet = workbook.ActiveSheet;
                }
                else
                {
                    if (IsDebugEnabled)
                    {
                        LogDebug(data, "Using Office Interop libraries");
                    }
                    GC.Collect();
                    try
                    {
                        excel = new Excel.ApplicationClass();
                    }
                    catch (Exception e)
                    {
                        if (IsErrorEnabled)
                        {
                            LogError(data, "Unable to open Excel Application");
                        }
                        // Excel failing to start is logged and then passed to the outer handler.
                        // At that point excel is still null, so no cleanup is tried.
                        throw e;
                    }
                    excel.Visible = false;
                    // can't save a workbook without adding one, so get the default one...
                    wb = excel.Workbooks.Add(System.Reflection.Missing.Value);
                    ws = (Excel._Worksheet)wb.ActiveSheet;

                }
                // Rows and columns are 1-based. With the header enabled and two items, the header
                // fills row 1, the items fill rows 2 and 3, and rowCount ends at 4.
                int rowCount = 1;
                // The input must be an object array. If the array is empty, the loop body never
                // runs, so the workbook is saved with no rows at all, not even the header.
                foreach (object val in (object[])data[InputVariable])
                {
                    // The header is written inside the loop on the first item. This is why an
                    // empty input gets no header.
                    if (outputFieldNamesOnFirstRow)
                    {
                        if (IsDebugEnabled)
                        {
                            LogDebug(data, "First row is names");
                        }
                        for (int i = 0; i < fields.Length; i++)
                        {
                            if (UseSyncfusionLibs)
                            {
                                // Column i + 1 of row 1 gets the attribute's ColName. The same
                                // index is used for the data cells, so names and values stay
                                // aligned.
                                sheet.Range[1, i + 1].Value2 = fields[i].ColName;
                            }
                            else
                            {
                                ws.Cells[1, i + 1] = fields[i].ColName;
                            }
                        }
                        outputFieldNamesOnFirstRow = false;
                        rowCount++;
                    }

                    if (IsDebugEnabled)
                    {
                        LogDebug(data, String.Format("writing down row #{0}", rowCount));
                    }

                    for (int i = 0; i < fields.Length; i++)
                    {
                        // The value is read through the property that the hashtable maps to this
                        // column's attribute. The call is made on the current item, which must
                        // have that property.
                        object v = TypeOfValues.InvokeMember(((PropertyInfo)fieldProperties[fields[i]]).Name, BindingFlags.GetProperty, null, val, null);

                        if (IsDebugEnabled)
                        {
                            LogDebug(data, String.Format("cell {0},{1} Value:{2}\tNumberFormat:{3}", rowCount, i, v, fields[i].NumberFormat));
                        }

                        if (UseSyncfusionLibs)
                        {
                            sheet.Range[rowCount, i + 1].Value2 = v;
                            // Each cell gets the number format declared on its column's attribute,
                            // so every row of a column is formatted the same way.
                            sheet.Range[rowCount, i + 1].NumberFormat = fields[i].NumberFormat;
                        }
                        else
                        {
                            ws.Cells[rowCount, i + 1] = v;
                            ((Excel.Range)ws.Cells[rowCount, i + 1]).NumberFormat = fields[i].NumberFormat;
                        }

                    }
                    // This moves to the next row after each item. The header step has already
                    // advanced rowCount once.
                    rowCount++;
                }

                if (UseSyncfusionLibs)
                {

                    if (IsDebugEnabled)
                    {
                        LogDebug(data, "Saving workbook");
                    }
                    MemoryStream ms = new MemoryStream();
                    // The Syncfusion workbook is saved into memory in XLS format. The result
                    // contents come straight from the stream, so no file is written to disk.
                    workbook.SaveAs(ms, ExcelSaveType.SaveAsXLS);
                    result.Contents = ms.ToArray();
                    workbook.Close();
                    // The workbook is closed and the engine disposed only after the bytes have
                    // been copied to the result.
                    xls.Dispose();
                    if (IsDebugEnabled)
                    {
                        LogDebug(data, "Workbook saved");
                    }
                }
                else
                {

                    // GetTempFileName creates an empty file to reserve a unique name. That file is
                    // deleted so that only the name is kept for SaveAs.
                    String tempFile = Path.GetTempFileName();
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch (Exception e)
                    {
                        if (IsErrorEnabled)
                        {
                            LogError(data, "Unable to delete temp file");
                        }
                        throw e;
                    }
                    // If the delete did not take effect, the run stops here instead of saving over
                    // the existing temporary file.
                    if (File.Exists(tempFile))
                    {
                        throw new ArgumentException("Unable to delete temp file");
                    }

                    excel.Visible = false;
                    excel.UserControl = false;

                    if (IsDebugEnabled)
                    {
                        LogDebug(data, "saving " + tempFile);
                    }
                    // The workbook is saved in the xlWorkbookNormal format to the temporary path.
                    // Its bytes are read back from that file below.
                    wb.SaveAs(tempFile,
                                Excel.XlFileFormat.xlWorkbookNormal,
                                Type.Missing, Type.Missing,
                                false, false,
                                Excel.XlSaveAsAccessMode.xlNoChange,
                                false, false,
                                Type.Missing, Type.Missing, Type.Missing);
                    if (IsDebugEnabled)
                    {
                        LogDebug(data, "saved!");
                    }

                    wb.Close(null, null, null);
                    excel.Workbooks.Close();
                    excel.Quit();

                    // Garbage collection

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
                    // The references are cleared after release, so if reading the file below
                    // throws, the catch block finds excel null and does not quit or release these
                    // objects a second time.
                    ws = null;
                    wb = null;
                    excel = null;
                    GC.Collect();

                    FileStream fs = File.OpenRead(tempFile);
                    BinaryReader br = new BinaryReader(fs);
                    FileInfo fi = new FileInfo(tempFile);
                    // The whole file is read in one call. Its length is cast to int, which limits
                    // the read to files that fit in the int range.
                    result.Contents = br.ReadBytes((int)fi.Length);
                    br.Close();
                    fs.Close();
                    // The temporary file is deleted only after a successful read. A failure while
                    // reading leaves it on disk.
                    File.Delete(tempFile);

                }
                // The result is stored only if every step succeeded, so a failed run adds no
                // result variable.
                data[ResultVariableName] = result;
            }
            catch (Exception ex)
            {
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message : " + ex.Message);
                }
                // A run that stops after Excel started closes the workbook unsaved, quits Excel and
                // releases its objects, so the hidden Excel process does not keep running.
                if (excel != null)
                {
                    if (wb != null)
                    {
                        wb.Close(false, null, null);
                    }
                    excel.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
                    if (ws != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                    }
                    if (wb != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
                    }
                }
                throw ex;
            }
        }
        /// <summary>
        /// This declares the result variable as a FileDataType for later components. When no name
        /// is set it declares nothing and returns null, not an empty array.
        /// </summary>
        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            if ((ResultVariableName != null) && (ResultVariableName != ""))
            {
                return new DataDefinition[] { new DataDefinition(ResultVariableName, typeof(FileDataType), false) };
            }
            else
                return null;
        }
    }
}
