/*
 * Tests for the DynamicClassWrite step, run against the NPOI-based workbook replacement. Step
 * builds a step with the settings most tests share. Run puts two Order records under "orders",
 * runs the step and reopens the returned FileDataType's bytes with NPOI's HSSF. Text reads a cell
 * back as a string. The tests check column order, the header row, the file name, saved settings,
 * the declared result variable, the errors, and the example program run end to end through a
 * temporary file.
 */
using System;
using System.IO;
using Generated.IntegrationProject1;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace IntegrationProject1.Tests
{
    /// <summary>
    /// Price is declared before Customer but has the higher Position, so the tests see columns
    /// ordered by ExcelField Position, not by declaration.
    /// </summary>
    public class Order
    {
        [ExcelField(2, "Price", "0.00")]
        public double Price { get; set; }

        [ExcelField(1, "Customer", "@")]
        public string Customer { get; set; }

        /// <summary>
        /// This property has no ExcelField, and LastCellNum being 2 shows that it adds no column.
        /// </summary>
        public int NotWritten { get; set; }
    }

    public class DynamicClassWriteTests
    {
        /// <summary>
        /// OutputFileName gets a fixed value here, which GetValue returns only while VariableName
        /// stays empty.
        /// </summary>
        private static DynamicClassWrite Step()
        {
            DynamicClassWrite step = new DynamicClassWrite();
            step.TypeOfValues = typeof(Order);
            step.InputVariable = "orders";
            step.ResultVariableName = "file";
            step.OutputFileName.Value = "orders.xls";
            return step;
        }

        /// <summary>
        /// Each call overwrites "orders" with the same two records: with the header row, rows 0 to
        /// 2 are filled, and without it, rows 0 to 1.
        /// </summary>
        private static ISheet Run(DynamicClassWrite step, VariableData data)
        {
            data["orders"] = new object[] { new Order { Customer = "Ann", Price = 2.5 }, new Order { Customer = "Bob", Price = 10 } };
            step.Run(data);
            // The workbook is read from the result variable's bytes rather than from disk, and the
            // replacement's workbook holds a single sheet at index 0.
            return new HSSFWorkbook(new MemoryStream(((FileDataType)data["file"]).Contents)).GetSheetAt(0);
        }

        private static string Text(ISheet sheet, int row, int column)
        {
            // NPOI counts rows and cells from 0, while the replacement's Range takes 1-based
            // indices, so Range row 1 is row 0 here.
            return sheet.GetRow(row).GetCell(column).ToString();
        }

        [Fact]
        public void WritesHeaderThenOneRowPerRecordInAttributeOrder()
        {
            VariableData data = new VariableData();
            ISheet sheet = Run(Step(), data);

            Assert.Equal("orders.xls", ((FileDataType)data["file"]).FileName);
            Assert.Equal(new[] { "Customer", "Price" }, new[] { Text(sheet, 0, 0), Text(sheet, 0, 1) });
            Assert.Equal(new[] { "Ann", "Bob" }, new[] { Text(sheet, 1, 0), Text(sheet, 2, 0) });
            Assert.Equal(10, sheet.GetRow(2).GetCell(1).NumericCellValue);
            Assert.Equal("0.00", sheet.GetRow(1).GetCell(1).CellStyle.GetDataFormatString());
            Assert.Equal(2, sheet.GetRow(1).LastCellNum);
            Assert.Equal(2, sheet.LastRowNum);
        }

        [Fact]
        public void WithoutHeaderFirstRecordIsRowOneAndFileNameComesFromVariable()
        {
            DynamicClassWrite step = Step();
            step.OutputFieldNamesOnFirstRow = false;
            // With VariableName set, GetValue reads data["name"] instead of the fixed
            // "orders.xls".
            step.OutputFileName.VariableName = "name";
            VariableData data = new VariableData();
            data["name"] = "named.xls";
            ISheet sheet = Run(step, data);

            Assert.Equal("named.xls", ((FileDataType)data["file"]).FileName);
            Assert.Equal(new[] { "Ann", "Bob" }, new[] { Text(sheet, 0, 0), Text(sheet, 1, 0) });
            Assert.Equal(1, sheet.LastRowNum);
        }

        [Fact]
        public void SettingsAreSavedAndReopened()
        {
            DynamicClassWrite step = Step();
            step.OutputFieldNamesOnFirstRow = false;
            step.Separator = ';';
            step.UseSyncfusionLibs = false;
            ObjectWriteStream saved = new ObjectWriteStream();
            step.WriteToStream(saved);
            DynamicClassWrite reopened = new DynamicClassWrite();
            reopened.ReadFromStream(new ObjectReadStream(saved));

            Assert.False(reopened.OutputFieldNamesOnFirstRow);
            Assert.Equal(typeof(Order), reopened.TypeOfValues);
            Assert.Equal("orders", reopened.InputVariable);
            Assert.Equal(';', reopened.Separator);
            Assert.Equal("orders.xls", reopened.OutputFileName.GetValue(new VariableData()));
            Assert.Equal("file", reopened.ResultVariableName);
            Assert.False(reopened.UseSyncfusionLibs);

            // A step saved before the library could be chosen opens with Syncfusion.
            ObjectReadStream savedValues = new ObjectReadStream(saved);
            // Only these six names are copied, so the library flag's key is absent from the stream
            // that ReadFromStream reads.
            ObjectWriteStream older = new ObjectWriteStream();
            foreach (string name in new[] { "_OutputFieldNamesOnFirstRow", "_TypeOfValues", "_InputVariable", "_Separator", "_OutputFileName", "_ResultVariableName" })
            {
                older.AddValue(name, savedValues.GetValue(name, typeof(object)));
            }
            DynamicClassWrite olderStep = new DynamicClassWrite();
            olderStep.ReadFromStream(new ObjectReadStream(older));
            Assert.True(olderStep.UseSyncfusionLibs);
            Assert.Equal("orders", olderStep.InputVariable);
        }

        [Fact]
        public void DeclaresTheResultVariableOnlyWhenNamed()
        {
            // Assert.Single needs exactly one definition, and a new step with no
            // ResultVariableName gives null rather than an empty array.
            DataDefinition added = Assert.Single(Step().GetAddedData());
            Assert.Equal("file", added.Name);
            Assert.Equal(typeof(FileDataType), added.DataType);
            Assert.Null(new DynamicClassWrite().GetAddedData());
        }

        [Fact]
        public void RunFailsWithoutInputOrWithoutMarkedProperties()
        {
            // Assert.Throws matches only the exact type Exception, not a subclass.
            Exception missing = Assert.Throws<Exception>(() => Step().Run(new VariableData()));
            Assert.Equal("Parameter 'orders' doesn't exist", missing.Message);

            DynamicClassWrite unmarked = new DynamicClassWrite();
            unmarked.InputVariable = "orders";
            VariableData data = new VariableData();
            // Even with an empty array, a step with no TypeOfValues set fails with a message
            // naming ExcelFieldAttribute.
            data["orders"] = new object[0];
            Exception noFields = Assert.Throws<Exception>(() => unmarked.Run(data));
            Assert.Contains("ExcelFieldAttribute", noFields.Message);
        }

        [Fact]
        public void ExampleWritesOneRowPerLineOfTheFile()
        {
            string input = Path.GetTempFileName();
            File.WriteAllLines(input, new[] { "Acme,3,19.99,2026-12-01", "Globex,12,1250.5,2026-12-14" });
            Example.Program.Main(new[] { input, input + ".xls" });
            ISheet sheet = new HSSFWorkbook(File.OpenRead(input + ".xls")).GetSheetAt(0);

            Assert.Equal("Date", Text(sheet, 0, 3));
            // Price has Position 3, so it sits at column index 2, and Globex is the second line,
            // so it sits on row 2 below the header.
            Assert.Equal(1250.5, sheet.GetRow(2).GetCell(2).NumericCellValue);
            // DateCellValue turns the stored date number back into a DateTime.
            Assert.Equal(new DateTime(2026, 12, 1), sheet.GetRow(1).GetCell(3).DateCellValue);
            Assert.Equal(2, sheet.LastRowNum);
        }
    }
}
