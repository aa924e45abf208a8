/*
 * Exercises PretyXLS2007 by building workbooks, serializing them with AsByteArray and loading the
 * bytes back through Utils.LoadExcel. The tests cover appending rows and writing at an explicit
 * index, merged wide cells and an evaluated formula. They also cover sheets built from cell rows
 * and from a DataTable, numeric text turned into numbers with shared styles, and the stripping of
 * characters Excel forbids in sheet names.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using Xunit;

namespace ManageExcel.Tests
{
    public class PretyXLS2007Tests
    {
        private static readonly short None = HSSFColor.Automatic.Index;

        [Fact]
        public void AddRow_AppendsAndWritesAtIndex_WithFormula()
        {
            var xlsx = new PretyXLS2007();
            xlsx.CreatSingleShet("Vendas");
            xlsx.AddRow(new[]
            {
                new PretyXLS2007.Cell("2", 1, None, HorizontalAlignment.Right),
                new PretyXLS2007.Cell("3.5", 1, None, HorizontalAlignment.Right)
            }, 11, 0);
            // The trailing 3 writes this row at index 3, leaving rows 1 and 2 empty. "Total" spans
            // A4:B4, which pushes the formula into column C.
            xlsx.AddRow(new[]
            {
                new PretyXLS2007.Cell("Total", 2, None, HorizontalAlignment.Left),
                new PretyXLS2007.Cell("SUM(A1:B1)", 1, None, HorizontalAlignment.Right, true, false)
            }, 11, 0, 3);
            // With no index the append continues after the row written at index 3, so "fim" lands
            // in row 4.
            xlsx.AddRow(new[] { new PretyXLS2007.Cell("fim", 1, None, HorizontalAlignment.Left) }, 11, 0);
            xlsx.EvaluateAllFormulaCells();

            var sheet = Utils.LoadExcel(new MemoryStream(xlsx.AsByteArray())).GetSheet("Vendas");
            Assert.Equal(2, sheet.GetRow(0).GetCell(0).NumericCellValue);
            Assert.Equal(3.5, sheet.GetRow(0).GetCell(1).NumericCellValue);
            Assert.Equal("A4:B4", sheet.GetMergedRegion(0).FormatAsString());
            Assert.Equal("Total", sheet.GetRow(3).GetCell(0).StringCellValue);
            Assert.Equal("SUM(A1:B1)", sheet.GetRow(3).GetCell(2).CellFormula);
            // 5.5 = 2 + 3.5, the value stored by EvaluateAllFormulaCells.
            Assert.Equal(5.5, sheet.GetRow(3).GetCell(2).NumericCellValue);
            Assert.Equal("fim", sheet.GetRow(4).GetCell(0).StringCellValue);
        }

        [Fact]
        public void AddShet_FromRowsOfCellsAndFromDataTable()
        {
            var dt = new DataTable("Clientes");
            dt.Columns.Add("Nome");
            dt.Rows.Add("Ana");
            dt.Rows.Add("Rui");
            var xlsx = new PretyXLS2007();
            xlsx.AddShet(new List<PretyXLS2007.Cell[]>
            {
                new[] { new PretyXLS2007.Cell("Resumo", 2, None, HorizontalAlignment.Center) },
                new[] { new PretyXLS2007.Cell("a", 1, None, HorizontalAlignment.Left) }
            }, "Folha", 10, 0);
            xlsx.AddShet(dt, HSSFColor.Yellow.Index, HSSFColor.LightGreen.Index);

            var wb = Utils.LoadExcel(new MemoryStream(xlsx.AsByteArray()));
            var folha = wb.GetSheet("Folha");
            Assert.Equal(1, folha.NumMergedRegions);
            Assert.Equal("Resumo", folha.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal("a", folha.GetRow(2).GetCell(0).StringCellValue);
            var clientes = wb.GetSheet("Clientes");
            Assert.Equal("Nome", clientes.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal(HSSFColor.Yellow.Index, clientes.GetRow(0).GetCell(0).CellStyle.FillForegroundColor);
            // The header takes the first colour, and the second data row ("Rui", row 2) takes the
            // second, alternate-row colour.
            Assert.Equal("Rui", clientes.GetRow(2).GetCell(0).StringCellValue);
            Assert.Equal(HSSFColor.LightGreen.Index, clientes.GetRow(2).GetCell(0).CellStyle.FillForegroundColor);
        }

        [Fact]
        public void CellValues_BecomeNumbers_AndFormatsReachReusedStyles()
        {
            var xlsx = new PretyXLS2007();
            xlsx.CreatSingleShet("Folha");
            xlsx.AddRow(new[]
            {
                new PretyXLS2007.Cell("7", 1, None, HorizontalAlignment.Left),
                new PretyXLS2007.Cell("2.5", 1, None, HorizontalAlignment.Left),
                new PretyXLS2007.Cell("7a", 1, None, HorizontalAlignment.Left),
                new PretyXLS2007.Cell("9.99", 1, None, HorizontalAlignment.Left, false, true),
                new PretyXLS2007.Cell("0.5", 1, None, HorizontalAlignment.Left, "0.00%") { ShowBorders = true }
            }, 10, 0);

            var wb = Utils.LoadExcel(new MemoryStream(xlsx.AsByteArray()));
            var row = wb.GetSheetAt(0).GetRow(0);
            Assert.Equal(7, row.GetCell(0).NumericCellValue);
            Assert.Equal(2.5, row.GetCell(1).NumericCellValue);
            Assert.Equal(CellType.String, row.GetCell(2).CellType);
            Assert.Equal("#,##0.00\\ _€", row.GetCell(3).CellStyle.GetDataFormatString());
            Assert.Equal(BorderStyle.None, row.GetCell(3).CellStyle.BorderLeft);
            Assert.Equal("0.00%", row.GetCell(4).CellStyle.GetDataFormatString());
            Assert.Equal(BorderStyle.Thin, row.GetCell(4).CellStyle.BorderLeft);
            Assert.Equal(row.GetCell(0).CellStyle.Index, row.GetCell(2).CellStyle.Index);
            // Four styles holds only if the plain left-aligned cells reuse one style, while the
            // euro and percent cells each get their own, besides the style a new workbook starts
            // with.
            Assert.Equal(4, wb.NumCellStyles);
        }

        [Fact]
        public void SheetNames_LoseForbiddenChars_AndEmptyTableNameGivesNovaFolha()
        {
            var xlsx = new PretyXLS2007();
            xlsx.CreatSingleShet("Vendas/2024?");
            // An empty row list still creates a sheet. Here *, :, [, ] and \ are removed from the
            // name, as "/" and "?" were above.
            xlsx.AddShet(new List<PretyXLS2007.Cell[]>(), "a*b:c[d]\\e", 10, 0);
            // A DataTable with no name falls back to "Nova folha".
            xlsx.AddShet(new DataTable(), HSSFColor.Yellow.Index, HSSFColor.LightGreen.Index);

            var wb = Utils.LoadExcel(new MemoryStream(xlsx.AsByteArray()));
            Assert.Equal("Vendas2024", wb.GetSheetName(0));
            Assert.Equal("abcde", wb.GetSheetName(1));
            Assert.Equal("Nova folha", wb.GetSheetName(2));
        }
    }
}
