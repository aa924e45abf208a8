/*
 * Writes a sample workbook in both Excel formats and reads them back. A two-row client DataTable
 * comes first. The .xlsx gets a hand-built "Vendas" sheet of styled rows ending in a SUM formula,
 * then the table as a second sheet. The .xls gets only the table. Both files go to the folder
 * named by the first argument, or the current directory. Each is then read through
 * Extensions.ExportToDataSet, printing every sheet's column names and rows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

namespace ManageExcel.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : ".";
            // Done first so the WriteAllBytes calls below do not fail on a new folder path; an
            // existing folder is left as it is.
            Directory.CreateDirectory(folder);

            var dt = new DataTable("Clientes");
            dt.Columns.Add("Nome");
            dt.Columns.Add("Cidade");
            dt.Rows.Add("Ana", "Lisboa");
            dt.Rows.Add("Rui", "Porto");

            var xlsx = new PretyXLS2007();
            xlsx.CreatSingleShet("Vendas");
            short none = HSSFColor.Automatic.Index;
            xlsx.AddRow(new[]
            {
                new PretyXLS2007.Cell("Produto", 1, HSSFColor.LightBlue.Index, HorizontalAlignment.Center),
                new PretyXLS2007.Cell("Qtd", 1, HSSFColor.LightBlue.Index, HorizontalAlignment.Center),
                new PretyXLS2007.Cell("Preço", 1, HSSFColor.LightBlue.Index, HorizontalAlignment.Center)
            }, 11, 0);
            xlsx.AddRow(new[]
            {
                new PretyXLS2007.Cell("Caneta", 1, none, HorizontalAlignment.Left),
                new PretyXLS2007.Cell("10", 1, none, HorizontalAlignment.Right),
                new PretyXLS2007.Cell("1.5", 1, none, HorizontalAlignment.Right)
            }, 11, 0);
            xlsx.AddRow(new[]
            {
                new PretyXLS2007.Cell("Caderno", 1, none, HorizontalAlignment.Left),
                new PretyXLS2007.Cell("4", 1, none, HorizontalAlignment.Right),
                new PretyXLS2007.Cell("3.25", 1, none, HorizontalAlignment.Right)
            }, 11, 0);
            // "Total" spans two columns, so the formula lands in column C under the prices. C2:C3
            // are the Caneta and Caderno rows (the header is row 1), giving 1.5 + 3.25 = 4.75.
            xlsx.AddRow(new[]
            {
                new PretyXLS2007.Cell("Total", 2, none, HorizontalAlignment.Left),
                new PretyXLS2007.Cell("SUM(C2:C3)", 1, none, HorizontalAlignment.Right, isFormula: true, euroCurrencyFormat: true)
            }, 11, 0);
            // Called after every row is in place, so the SUM sees both prices and its computed
            // value is stored in the file.
            xlsx.EvaluateAllFormulaCells();
            xlsx.AddShet(dt, HSSFColor.LightBlue.Index, HSSFColor.LightGreen.Index);
            File.WriteAllBytes(Path.Combine(folder, "report.xlsx"), xlsx.AsByteArray());

            var xls = new PretyXLS();
            xls.AddShet(dt, HSSFColor.LightBlue.Index, HSSFColor.LightGreen.Index);
            File.WriteAllBytes(Path.Combine(folder, "report.xls"), xls.AsByteArray());

            foreach (string file in new[] { "report.xlsx", "report.xls" })
            {
                Console.WriteLine(file);
                // Each sheet comes back as one table whose column names come from the sheet's
                // first row, so report.xlsx prints two tables and report.xls one.
                foreach (DataTable table in Extensions.ExportToDataSet(Path.Combine(folder, file)).Tables)
                {
                    Console.WriteLine("  " + table.TableName + ": " + string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                    foreach (DataRow row in table.Rows)
                        Console.WriteLine("    " + string.Join(" | ", row.ItemArray));
                }
            }
        }
    }
}
