/*
 * Checks Utils.LoadExcel on both file formats, from a path and from a stream, including missing
 * and empty input. Also checks that FillExcel swaps a template's example rows for the given data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace ManageExcel.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void LoadExcel_ReadsXlsAndXlsx_FromPathAndStream()
        {
            var xls = new PretyXLS();
            xls.CreatSingleShet("Antigo");
            var xlsx = new PretyXLS2007();
            xlsx.CreatSingleShet("Novo");
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(dir, "a.xls"), xls.AsByteArray());
            File.WriteAllBytes(Path.Combine(dir, "a.xlsx"), xlsx.AsByteArray());

            // From a path, .xls yields an HSSFWorkbook and .xlsx an XSSF one. A stream carries no
            // file name, so the format must be recognised from its bytes alone.
            Assert.IsType<HSSFWorkbook>(Utils.LoadExcel(Path.Combine(dir, "a.xls")));
            Assert.Equal("Novo", Utils.LoadExcel(Path.Combine(dir, "a.xlsx")).GetSheetName(0));
            Assert.Equal("Antigo", Utils.LoadExcel(new MemoryStream(xls.AsByteArray())).GetSheetName(0));
            Assert.IsType<XSSFWorkbook>(Utils.LoadExcel(new MemoryStream(xlsx.AsByteArray())));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LoadExcel_MissingPathThrows_NullOrEmptyStreamGivesNull()
        {
            // A missing file throws, while a null or zero-length stream returns null instead.
            Assert.Throws<FileNotFoundException>(() => Utils.LoadExcel(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx")));
            Assert.Null(Utils.LoadExcel((Stream)null));
            Assert.Null(Utils.LoadExcel(new MemoryStream()));
        }

        [Fact]
        public void FillExcel_ReplacesTheTemplatesExampleRows()
        {
            var template = new XSSFWorkbook();
            var sheet = template.CreateSheet("Modelo");
            for (int i = 0; i < 3; i++)
            {
                sheet.CreateRow(i).CreateCell(0).SetCellValue(i == 0 ? "Nome" : "exemplo");
            }
            var input = new MemoryStream();
            // Passing true for leaveOpen keeps the MemoryStream usable after writing; it is then
            // rewound so FillExcel reads from the start.
            template.Write(input, true);
            input.Position = 0;

            // One data row: the int is written as a number and the null as an empty string.
            byte[] filled = Utils.FillExcel(new List<List<object>> { new List<object> { "Ana", 3, null } }, input);

            var result = Utils.LoadExcel(new MemoryStream(filled)).GetSheet("Modelo");
            Assert.Equal("Nome", result.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("Ana", result.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal(3, result.GetRow(1).GetCell(1).NumericCellValue);
            Assert.Equal("", result.GetRow(1).GetCell(2).StringCellValue);
            // LastRowNum 1 shows the second "exemplo" row was removed, while the first was
            // overwritten by the data.
            Assert.Equal(1, result.LastRowNum);
            Assert.Equal(0, result.NumMergedRegions);
        }
    }
}
