using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Generated.IntegrationProject1;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;

namespace Example
{
    /// <summary>
    /// One line of the orders file: the type that a user would pick for TypeOfValues.
    /// </summary>
    public class OrderLine
    {
        [ExcelField(1, "Customer", "@")]
        public string Customer { get; set; }

        [ExcelField(2, "Quantity", "0")]
        public int Quantity { get; set; }

        [ExcelField(3, "Price", "#,##0.00")]
        public decimal Price { get; set; }

        [ExcelField(4, "Date", "yyyy-mm-dd")]
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// Does the host's part: reads the records from a text file (customer,quantity,price,yyyy-MM-dd
    /// a line), runs the step on them and writes the workbook that it returns.
    /// Usage: Example ORDERS.txt OUTPUT.xls
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ArrayList records = new ArrayList();
            foreach (string line in File.ReadAllLines(args[0]))
            {
                string[] fields = line.Split(',');
                OrderLine order = new OrderLine();
                order.Customer = fields[0].Trim();
                order.Quantity = int.Parse(fields[1], CultureInfo.InvariantCulture);
                order.Price = decimal.Parse(fields[2], CultureInfo.InvariantCulture);
                order.Date = DateTime.ParseExact(fields[3].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                records.Add(order);
            }

            DynamicClassWrite step = new DynamicClassWrite();
            step.TypeOfValues = typeof(OrderLine);
            step.InputVariable = "orders";
            step.OutputFileName.Value = args[1];
            step.ResultVariableName = "workbook";
            VariableData data = new VariableData();
            data["orders"] = records.ToArray();
            step.Run(data);

            FileDataType result = (FileDataType)data["workbook"];
            File.WriteAllBytes(result.FileName, result.Contents);
            Console.WriteLine("{0}: {1} bytes, {2} records", result.FileName, result.Contents.Length, records.Count);
        }
    }
}
