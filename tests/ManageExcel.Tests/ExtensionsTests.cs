/*
 * Checks the sheet-reading extensions against small workbooks. One test reads ranges, columns and
 * rows out of a 3x3 grid of labelled cells. Another converts a header row with duplicate, blank
 * and numeric names and a mixed-type data row with ToDataTable. A third writes a two-sheet file
 * with PretyXLS2007 and reads it back whole and by first sheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace ManageExcel.Tests
{
    public class ExtensionsTests
    {
        /// <summary>
        /// Reads StringCellValue, so it suits only string cells, which is all the grid below holds.
        /// </summary>
        private static string[] Names(List<ICell> cells)
        {
            return cells.Select(c => c.StringCellValue).ToArray();
        }

        [Fact]
        public void GetCells_ReadRangesColumnsAndRows()
        {
            var sheet = new XSSFWorkbook().CreateSheet("Grelha");
            for (int r = 0; r < 3; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < 3; c++)
                {
                    // The leading empty string forces string concatenation, since char plus int
                    // alone would add numerically. Each cell holds its own address: for example,
                    // c=1 and r=1 give "B2".
                    row.CreateCell(c).SetCellValue("" + (char)('A' + c) + (r + 1));
                }
            }

            Assert.Equal(new[] { "B2", "C2", "B3", "C3" }, Names(sheet.GetCells(1, 1)));
            Assert.Equal(new[] { "C2", "C3" }, Names(sheet.GetCellsFromColumn(2, 1)));
            Assert.Equal(new[] { "B3", "C3" }, Names(sheet.GetCellsFromRow(2, 1)));
            // With the arguments read as first row, last row, first column, last column, rows 1 to
            // 50 are cut to the existing rows 1 and 2, and columns 0 to 1 give A and B.
            Assert.Equal(new[] { "A2", "B2", "A3", "B3" }, Names(sheet.GetCells(1, 50, 0, 1)));
            // A first row after the last row, or (next line) a first column after the last, gives
            // an empty list rather than an error.
            Assert.Empty(sheet.GetCells(2, 1, 0, 2));
            Assert.Empty(sheet.GetCells(0, 2, 2, 1));
        }

        [Fact]
        public void ToDataTable_NamesColumnsUniquely_AndReadsEachCellType()
        {
            var sheet = new XSSFWorkbook().CreateSheet("Dados");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("titulo");
            var header = sheet.CreateRow(1);
            header.CreateCell(0).SetCellValue("Nome");
            header.CreateCell(1).SetCellValue(" Nome ");
            header.CreateCell(2).SetCellValue("Ativo");
            header.CreateCell(3).SetCellValue("Total");
            header.CreateCell(4).SetCellValue("Qtd");
            header.CreateCell(6).SetCellValue(2024);
            var row = sheet.CreateRow(2);
            row.CreateCell(0).SetCellValue("Ana");
            row.CreateCell(1);
            row.CreateCell(2).SetCellValue(true);
            row.CreateCell(3).SetCellFormula("1+2");
            row.CreateCell(4).SetCellValue(4);
            row.CreateCell(7).SetCellValue("extra");

            var table = sheet.ToDataTable(1);

            Assert.Equal("Dados", table.TableName);
            // " Nome " is trimmed and, clashing with "Nome", becomes "Nome1". Column 5 has no
            // header cell and gets "Column1", the numeric header becomes "2024", and column 7,
            // present only in the data row, gets "Column2".
            Assert.Equal(new[] { "Nome", "Nome1", "Ativo", "Total", "Qtd", "Column1", "2024", "Column2" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Row 0, above the header, is skipped, leaving only row 2.
            Assert.Single(table.Rows);
            // The blank cell reads as "[null]", the boolean as "True", and the formula as its text
            // with a leading "=" rather than its result. Cells 5 and 6, never created, read as
            // DBNull.
            Assert.Equal(new object[] { "Ana", "[null]", "True", "=1+2", "4", DBNull.Value, DBNull.Value, "extra" }, table.Rows[0].ItemArray);
        }

        [Fact]
        public void ExportToDataSet_AndFirstSheet_ReadAWorkbookFile()
        {
            var dt = new DataTable("Clientes");
            dt.Columns.Add("Nome");
            dt.Rows.Add("Ana");
            var xlsx = new PretyXLS2007();
            xlsx.CreatSingleShet("Vendas");
            xlsx.AddRow(new[] { new PretyXLS2007.Cell("Produto", 1, HSSFColor.Automatic.Index, HorizontalAlignment.Left) }, 10, 0);
            xlsx.AddRow(new[] { new PretyXLS2007.Cell("Caneta", 1, HSSFColor.Automatic.Index, HorizontalAlignment.Left) }, 10, 0);
            xlsx.AddShet(dt, HSSFColor.Yellow.Index, HSSFColor.LightGreen.Index);
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "livro.xlsx");
            File.WriteAllBytes(path, xlsx.AsByteArray());

            var ds = Extensions.ExportToDataSet(path);
            var first = Extensions.ExportFirstSheetToDataTable(path);

            Assert.Equal(new[] { "Vendas", "Clientes" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal("Caneta", ds.Tables[0].Rows[0]["Produto"]);
            Assert.Equal("Ana", ds.Tables[1].Rows[0]["Nome"]);
            Assert.Equal("Vendas", first.TableName);
            Assert.Equal("Caneta", first.Rows[0]["Produto"]);
            Directory.Delete(Path.GetDirectoryName(path), true);
        }
    }
}
