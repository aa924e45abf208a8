/*
 * Exercises the .xls writer PretyXLS, reopening its AsByteArray output as an HSSFWorkbook. The
 * tests check merged regions, fills, font sizes, column width and cell text across three cases:
 * wide cells with their own font size, sheets built from rows of cells with a column offset, and
 * DataTable sheets with and without alternate-row colour.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using Xunit;

namespace ManageExcel.Tests
{
    public class PretyXLSTests
    {
        [Fact]
        public void AddRow_MergesWideCellsAndStylesThem()
        {
            var xls = new PretyXLS();
            xls.CreatSingleShet("Folha");
            // After CreatSingleShet the first AddRow lands on row 1 (A2:B2 below). "Titulo" spans
            // two columns, so "Nota" goes to column 2. "Titulo" asks for 14 points, while "Nota"
            // names no size and takes the 10 passed here.
            xls.AddRow(new[]
            {
                new PretyXLS.Cell("Titulo", 2, HSSFColor.Pink.Index, HorizontalAlignment.Center, 14),
                new PretyXLS.Cell("Nota", 1, HSSFColor.Automatic.Index, HorizontalAlignment.Left)
            }, 10, 0);
            // Width is in 1/256ths of a character and reads back unchanged.
            xls.SetColumnSize(0, 5000);

            var wb = new HSSFWorkbook(new MemoryStream(xls.AsByteArray()));
            var sheet = wb.GetSheetAt(0);
            var row = sheet.GetRow(sheet.LastRowNum);
            Assert.Equal(1, sheet.NumMergedRegions);
            Assert.Equal("A2:B2", sheet.GetMergedRegion(0).FormatAsString());
            Assert.Equal("Titulo", row.GetCell(0).StringCellValue);
            Assert.Equal("Nota", row.GetCell(2).StringCellValue);
            Assert.Equal(HSSFColor.Pink.Index, row.GetCell(0).CellStyle.FillForegroundColor);
            // A cell given the automatic colour index gets no fill at all.
            Assert.Equal(FillPattern.NoFill, row.GetCell(2).CellStyle.FillPattern);
            Assert.Equal(14, row.GetCell(0).CellStyle.GetFont(wb).FontHeightInPoints);
            Assert.Equal(10, row.GetCell(2).CellStyle.GetFont(wb).FontHeightInPoints);
            Assert.Equal(5000, sheet.GetColumnWidth(0));
        }

        [Fact]
        public void AddShet_FromRowsOfCells()
        {
            var xls = new PretyXLS();
            xls.AddShet(new List<PretyXLS.Cell[]>
            {
                new[] { new PretyXLS.Cell("Resumo", 2, HSSFColor.Automatic.Index, HorizontalAlignment.Center) },
                new[]
                {
                    new PretyXLS.Cell("a", 1, HSSFColor.Automatic.Index, HorizontalAlignment.Left),
                    new PretyXLS.Cell("b", 1, HSSFColor.Automatic.Index, HorizontalAlignment.Left)
                }
            }, "Folha", 10, 1);

            var sheet = new HSSFWorkbook(new MemoryStream(xls.AsByteArray())).GetSheet("Folha");
            Assert.Equal(1, sheet.NumMergedRegions);
            Assert.Equal("B2:C2", sheet.GetMergedRegion(0).FormatAsString());
            Assert.Equal("Resumo", sheet.GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal("a", sheet.GetRow(2).GetCell(1).StringCellValue);
            Assert.Equal("b", sheet.GetRow(2).GetCell(2).StringCellValue);
        }

        [Fact]
        public void AddShet_FromDataTable_ColoursHeaderAndAlternateRows()
        {
            var dt = new DataTable("Clientes");
            dt.Columns.Add("Nome");
            dt.Columns.Add("Idade", typeof(int));
            dt.Rows.Add("Ana", 30);
            dt.Rows.Add("Rui", 41);
            var xls = new PretyXLS();
            xls.AddShet(dt, HSSFColor.Yellow.Index, HSSFColor.LightGreen.Index);
            // The name argument replaces the table's own, and false turns the alternate-row fill
            // off, as checked on row 2.
            xls.AddShet(dt, HSSFColor.Yellow.Index, HSSFColor.LightGreen.Index, "Sem cor", false);

            var wb = new HSSFWorkbook(new MemoryStream(xls.AsByteArray()));
            var sheet = wb.GetSheet("Clientes");
            Assert.Equal("Nome", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal(HSSFColor.Yellow.Index, sheet.GetRow(0).GetCell(1).CellStyle.FillForegroundColor);
            Assert.Equal("Ana", sheet.GetRow(1).GetCell(0).StringCellValue);
            // The int column is still written as text, read back with StringCellValue.
            Assert.Equal("41", sheet.GetRow(2).GetCell(1).StringCellValue);
            // The first data row stays unfilled, and only the second gets the alternate colour.
            Assert.Equal(FillPattern.NoFill, sheet.GetRow(1).GetCell(0).CellStyle.FillPattern);
            Assert.Equal(HSSFColor.LightGreen.Index, sheet.GetRow(2).GetCell(0).CellStyle.FillForegroundColor);
            Assert.Equal(FillPattern.NoFill, wb.GetSheet("Sem cor").GetRow(2).GetCell(0).CellStyle.FillPattern);
        }
    }
}
