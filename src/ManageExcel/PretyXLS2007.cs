/*
 * Builds .xlsx (XSSF) workbooks in memory, either empty or wrapped around an existing workbook
 * whose first sheet becomes the current sheet. It follows the same scheme as PretyXLS. The sheet
 * field is the target of both AddRow overloads and SetColumnSize, the AddShet overloads build
 * whole new sheets, and GetCellStyte caches styles, here also keyed by borders and number format.
 * Unlike the .xls builder, AddRow and AddShet(List) turn formula cells into formulas and text that
 * parses as a number into numeric cells. EvaluateAllFormulaCells computes formula results across
 * the workbook, and AsByteArray serialises it.
 */
using NPOI.HSSF.Util;
using NPOI.SS.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.XSSF.UserModel;
using MilaLia.Core.Extensions;
using System.Data;

namespace ManageExcel
{
    public class PretyXLS2007
    {
        /// <summary>
        /// Public, so callers can work on the current sheet directly. It is set by CreatSingleShet
        /// or by the workbook-wrapping constructor.
        /// </summary>
        public ISheet sheet;
        /// <summary>
        /// Holds an XSSF workbook despite its name, and is public for direct access by callers.
        /// </summary>
        public readonly XSSFWorkbook hssfworkbook = new XSSFWorkbook();
        private HSSFPalette palette;
        private readonly List<MyCellStyles> UsedStyles = new List<MyCellStyles>();

        public PretyXLS2007()
        {
            var props = hssfworkbook.GetProperties();
            // Sets the creator in the core document properties to a fixed name.
            props.CoreProperties.Creator = "MilaLia";

            palette = new HSSFWorkbook().GetCustomPalette();
            SetColorsPalete();
        }

        /// <summary>
        /// Adopts an existing workbook and targets its first sheet, so AddRow and SetColumnSize can
        /// write into it without calling CreatSingleShet.
        /// </summary>
        public PretyXLS2007(XSSFWorkbook wb)
        {
            hssfworkbook = wb;
            sheet = hssfworkbook.GetSheetAt(0);
            palette = new HSSFWorkbook().GetCustomPalette();
            SetColorsPalete();
        }

        public void CreatSingleShet(string shetName)
        {
            sheet = hssfworkbook.CreateSheet(PretyXLS.ToSafeSheetName(shetName));
        }

        /// <summary>
        /// Same character filter as PretyXLS.ToSafeSheetName; only AddShet(List) uses this copy.
        /// </summary>
        private static string ToSafeSheetName(string originalName)
        {
            char[] forbiddenChars = { '*', ':', '/', '?', ']', '[', '\\' };
            return originalName.RemovePieces(forbiddenChars);
        }

        public void AddRow(Cell[] celulas, int fontSize, int collbegin)
        {
            // On a sheet with no physical rows the first row goes to index 0; otherwise it goes
            // right after the last row.
            int rownum = sheet.PhysicalNumberOfRows > 0 ? sheet.LastRowNum + 1 : 0;
            IRow row = sheet.CreateRow(rownum);
            int i = collbegin;
            foreach (Cell c in celulas)
            {
                ICell cell = row.CreateCell(i);
                cell.SetCellValue(c.Value);
                cell.CellStyle = GetCellStyte(
                    c.FontSize == 0 ? fontSize : c.FontSize, c.ColorIndex, c.CellAlign, c.EuroCurrencyFormat, c.ShowBorders, c.DataFormat);
                // For a formula cell, Value holds the formula text, which replaces the string set
                // above.
                if (c.IsFormula)
                {
                    cell.SetCellType(CellType.Formula);
                    cell.SetCellFormula(c.Value);
                }
                // After style and formula, Value is tried as an int, then as a double, using the
                // current culture. A match makes the cell numeric and overwrites any string or
                // formula written before. Example: '007' becomes the number 7, and '3.5' becomes
                // 3.5 under a culture that uses '.' as its decimal separator.
                int intValue = 0;
                double doubleValue = 0;
                var isParsable = int.TryParse(c.Value, out intValue);
                var isParsableDouble = false;
                if (!isParsable)
                    isParsableDouble = double.TryParse(c.Value, out doubleValue);
                if (isParsable)
                {
                    cell.SetCellType(CellType.Numeric);
                    cell.SetCellValue(intValue);
                }
                if (isParsableDouble)
                {
                    cell.SetCellType(CellType.Numeric);
                    cell.SetCellValue(doubleValue);
                }
                // Span handling matches PretyXLS.AddRow: columns i to i + CollSpan - 1 are merged,
                // then i moves past the span.
                if (c.CollSpan > 1)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(rownum, rownum, i, i + c.CollSpan - 1));
                }

                i += c.CollSpan;
            }
        }

        /// <summary>
        /// Same as the other AddRow, except the row goes to the given rowIndex instead of after the
        /// last row, and merges use that index.
        /// </summary>
        public void AddRow(Cell[] celulas, int fontSize, int collbegin, int rowIndex)
        {

            IRow row = sheet.CreateRow(rowIndex);
            int i = collbegin;
            foreach (Cell c in celulas)
            {
                ICell cell = row.CreateCell(i);
                cell.SetCellValue(c.Value);
                cell.CellStyle = GetCellStyte(
                    c.FontSize == 0 ? fontSize : c.FontSize, c.ColorIndex, c.CellAlign, c.EuroCurrencyFormat, c.ShowBorders, c.DataFormat);
                if (c.IsFormula)
                {
                    cell.SetCellType(CellType.Formula);
                    cell.SetCellFormula(c.Value);
                }
                // Numeric conversion works as in the other AddRow: int first, and double only when
                // int parsing fails.
                int intValue = 0;
                double doubleValue = 0;
                var isParsable = int.TryParse(c.Value, out intValue);
                var isParsableDouble = false;
                if (!isParsable)
                    isParsableDouble = double.TryParse(c.Value, out doubleValue);
                if (isParsable)
                {
                    cell.SetCellType(CellType.Numeric);
                    cell.SetCellValue(intValue);
                }
                if (isParsableDouble)
                {
                    cell.SetCellType(CellType.Numeric);
                    cell.SetCellValue(doubleValue);
                }
                if (c.CollSpan > 1)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, i, i + c.CollSpan - 1));
                }

                i += c.CollSpan;
            }
        }

        /// <summary>
        /// Computes and stores the result of every formula cell in the workbook at the time of the
        /// call. Formulas added afterwards stay unevaluated until this runs again.
        /// </summary>
        public void EvaluateAllFormulaCells()
        {

            XSSFFormulaEvaluator.EvaluateAllFormulaCells(hssfworkbook);
        }

        /// <summary>
        /// Creates a new sheet and writes each array as one row, using the AddRow rules for style,
        /// formula, numeric parsing and spans. The sheet field is not changed. Rows go to
        /// LastRowNum + 1 without the empty-sheet check that AddRow makes.
        /// </summary>
        public void AddShet(List<Cell[]> celulas, string shetName, int fontSize, int collbegin)
        {
            ISheet shet = hssfworkbook.CreateSheet(ToSafeSheetName(shetName));

            foreach (Cell[] celulasOnShet in celulas)
            {
                int rownum = shet.LastRowNum + 1;
                IRow row = shet.CreateRow(rownum);

                var i = collbegin;
                foreach (Cell c in celulasOnShet)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(c.Value);
                    cell.CellStyle = GetCellStyte(
                        c.FontSize == 0 ? fontSize : c.FontSize, c.ColorIndex, c.CellAlign, c.EuroCurrencyFormat, c.ShowBorders, c.DataFormat);
                    if (c.IsFormula)
                    {
                        cell.SetCellType(CellType.Formula);
                        cell.SetCellFormula(c.Value);
                    }
                    int intValue = 0;
                    double doubleValue = 0;
                    var isParsable = int.TryParse(c.Value, out intValue);
                    var isParsableDouble = false;
                    if (!isParsable)
                        isParsableDouble = double.TryParse(c.Value, out doubleValue);
                    if (isParsable)
                    {
                        cell.SetCellType(CellType.Numeric);
                        cell.SetCellValue(intValue);
                    }
                    if (isParsableDouble)
                    {
                        cell.SetCellType(CellType.Numeric);
                        cell.SetCellValue(doubleValue);
                    }

                    if (c.CollSpan > 1)
                    {
                        shet.AddMergedRegion(new CellRangeAddress(rownum, rownum, i, i + c.CollSpan - 1));
                    }

                    i += c.CollSpan;
                }
            }
        }

        /// <summary>
        /// A TableName that is null, empty or whitespace is replaced by a fixed default sheet name.
        /// </summary>
        public void AddShet(DataTable dt, short headerRowColorIndex, short alternateRowColorIndex)
        {
            AddShet(dt, headerRowColorIndex, alternateRowColorIndex, string.IsNullOrWhiteSpace(dt.TableName) ? "Nova folha" : dt.TableName);
        }

        /// <summary>
        /// Same layout as PretyXLS.AddShet(DataTable): column names in row 0 with the header fill,
        /// data rows below as text, and auto-sized columns at the end. No numeric parsing or
        /// formula handling is done here, so every value stays a string cell.
        /// </summary>
        public void AddShet(DataTable dt, short headerRowColorIndex, short alternateRowColorIndex, string sheetName, bool withAltColor = true)
        {

            var shet = hssfworkbook.CreateSheet(PretyXLS.ToSafeSheetName(sheetName));
            shet.HorizontallyCenter = true;
            shet.VerticallyCenter = true;

            shet.DisplayGridlines = true;
            shet.IsPrintGridlines = true;

            shet.CreateRow(shet.LastRowNum);

            int NrColuns = dt.Columns.Count;

            ICellStyle headerCellStyte = hssfworkbook.CreateCellStyle();
            headerCellStyte.FillForegroundColor = headerRowColorIndex;
            headerCellStyte.FillPattern = FillPattern.SolidForeground;

            ICellStyle alternativCellStyle = hssfworkbook.CreateCellStyle();
            alternativCellStyle.FillForegroundColor = alternateRowColorIndex;
            alternativCellStyle.FillPattern = FillPattern.SolidForeground;

            IRow rowHeader = shet.CreateRow(0);
            for (int i = 0; i < NrColuns; i++)
            {
                ICell cell = rowHeader.CreateCell(i);
                cell.SetCellValue(dt.Columns[i].ColumnName);
                cell.CellStyle = headerCellStyte;
            }

            // rownum starts at 1, so the first data row keeps the default style and the second
            // gets the alternate fill when withAltColor is set.
            int rownum = 1;
            foreach (DataRow row in dt.Rows)
            {
                IRow newRow = shet.CreateRow(shet.LastRowNum + 1);
                int isAltRow = (rownum % 2);
                for (int i = 0; i < NrColuns; i++)
                {
                    ICell cell = newRow.CreateCell(i);
                    // Every value is written as its ToString text; DBNull gives an empty string.
                    cell.SetCellValue(row[i].ToString());
                    if (withAltColor && isAltRow == 0)
                        cell.CellStyle = alternativCellStyle;
                }
                rownum++;
            }

            // Auto-sizing needs the filled cells, so it runs last.
            for (int i = 0; i < NrColuns; i++)
                shet.AutoSizeColumn(i);

        }

    


        /// <summary>
        /// Finds a cached style whose six inputs all match, or builds and caches a new one. A fill
        /// is set unless npoiIndex is HSSFColor.Automatic, and borders are thin on all four sides
        /// when withBorders is set. The euro flag takes priority over dataFormat, which is used
        /// only when not blank. Unlike the .xls builder, font size is set directly in points, so 11
        /// stays 11.
        /// </summary>
        private ICellStyle GetCellStyte(int fontSize, short npoiIndex, HorizontalAlignment ha, bool euroCurrencyFormat,
            bool withBorders, string dataFormat)
        {
            // dataFormat is compared with string equality, so null and an empty string count as
            // different keys and produce separate styles.
            var s = UsedStyles.FirstOrDefault(x => x.FontSize == fontSize && x.ColorIndex == npoiIndex && x.HAlignment == ha &&
                                                   x.euroCurrencyFormat == euroCurrencyFormat && x.dataFormat == dataFormat &&
                                                   x.withBorders == withBorders);
            if (s == null)
            {
                var style = hssfworkbook.CreateCellStyle();

                if (HSSFColor.Automatic.Index != npoiIndex)
                {
                    style.FillForegroundColor = npoiIndex;
                    style.FillPattern = FillPattern.SolidForeground;
                }

                if (withBorders)
                {
                    style.BorderBottom = BorderStyle.Thin;
                    style.BorderTop = BorderStyle.Thin;
                    style.BorderRight = BorderStyle.Thin;
                    style.BorderLeft = BorderStyle.Thin;
                }

                // The format string is registered in the workbook's data format table, and the
                // index returned is stored on the style.
                if (euroCurrencyFormat) 
                    style.DataFormat = hssfworkbook.CreateDataFormat().GetFormat("#,##0.00\\ _€");
                else if (!string.IsNullOrWhiteSpace(dataFormat))
                    style.DataFormat = hssfworkbook.CreateDataFormat().GetFormat(dataFormat);

                style.Alignment = ha;

                IFont font = hssfworkbook.CreateFont();
                font.FontHeightInPoints = (short)fontSize;
                style.SetFont(font);

                UsedStyles.Add(new MyCellStyles
                {
                    ColorIndex = npoiIndex,
                    HAlignment = ha,
                    FontSize = fontSize,
                    Style = style, euroCurrencyFormat = euroCurrencyFormat, dataFormat = dataFormat,
                    withBorders = withBorders
                });
                return style;
            }
            return s.Style;
        }



        /// <summary>
        /// Serialises the current workbook state to a new byte array on each call.
        /// </summary>
        public byte[] AsByteArray()
        {
            using (MemoryStream fms = new MemoryStream())
            {
                hssfworkbook.Write(fms);
                return fms.ToArray();
            }
        }

        private void SetColorsPalete()
        {
            palette.SetColorAtIndex(HSSFColor.Pink.Index, 0xFF, 0x99, 0x99);
            palette.SetColorAtIndex(HSSFColor.Blue.Index, 0x66, 0xB2, 0xFF);
            palette.SetColorAtIndex(HSSFColor.Violet.Index, 0xCC, 0x99, 0xFF);
            palette.SetColorAtIndex(HSSFColor.Green.Index, 0x99, 0xFF, 0x99);
            palette.SetColorAtIndex(HSSFColor.White.Index, 255, 255, 255);
            palette.SetColorAtIndex(HSSFColor.BlueGrey.Index, 128, 128, 128);
            palette.SetColorAtIndex(HSSFColor.Yellow.Index, 255, 255, 0);
            palette.SetColorAtIndex(HSSFColor.Red.Index, 255, 51, 51);
            palette.SetColorAtIndex(HSSFColor.Orange.Index, 0xCC, 0x66, 0x00);
            palette.SetColorAtIndex(HSSFColor.SeaGreen.Index, 0xCC, 0xFF, 0xCC);
            palette.SetColorAtIndex(HSSFColor.Indigo.Index, 0x99, 0x4C, 0x00);
            palette.SetColorAtIndex(HSSFColor.LightGreen.Index, 0xCC, 0xE2, 0xC6);
            palette.SetColorAtIndex(HSSFColor.LightBlue.Index, 0xEB, 0xF0, 0xF3);
        }

        /// <summary>
        /// Targets the current sheet field. Width is in 1/256 of a character.
        /// </summary>
        public void SetColumnSize(int col_index, int colWidth)
        {
            sheet.SetColumnWidth(col_index, colWidth);
        }

        /// <summary>
        /// Describes one output cell. FontSize 0 means the row's default size, and IsFormula makes
        /// Value be written as a formula. No constructor sets ShowBorders, so borders need that
        /// property set after construction.
        /// </summary>
        public class Cell
        {
            public int CollSpan { get; set; }
            public string Value { get; set; }
            public short ColorIndex { get; set; }
            public HorizontalAlignment CellAlign { get; set; }
            public int FontSize { get; set; }
            public bool EuroCurrencyFormat { get; set; }
            public bool IsFormula { get; set; }
            public bool ShowBorders { get; set; }
            public string DataFormat { get; set; }

            /// <summary>
            /// Main constructor. It leaves FontSize at 0 and ShowBorders at false.
            /// </summary>
            public Cell(string val, int collSpan, short colorIndex, HorizontalAlignment cellAlign,
                bool isFormula, bool euroCurrencyFormat,
                string dataFormat)
            {
                IsFormula = isFormula;
                CollSpan = collSpan;
                Value = val;
                ColorIndex = colorIndex;
                CellAlign = cellAlign;
                EuroCurrencyFormat = euroCurrencyFormat;
                DataFormat = dataFormat;
            }

            public Cell(string val, int collSpan, short colorIndex, HorizontalAlignment cellAlign,
                bool isFormula, bool euroCurrencyFormat) :
                 this(val, collSpan, colorIndex, cellAlign, isFormula, euroCurrencyFormat,
                "")
            { }

            /// <summary>
            /// Sets FontSize after chaining. Only this overload and the five-argument fontSize
            /// overload produce a custom font size.
            /// </summary>
            public Cell(string val, int collSpan, short colorIndex, HorizontalAlignment cellAlign, int fontSize, string dataFormat) :
                 this(val, collSpan, colorIndex, cellAlign, false, false, dataFormat)
            {
                FontSize = fontSize;
            }

            public Cell(string val, int collSpan, short colorIndex, HorizontalAlignment cellAlign,
                int fontSize)
                : this(val, collSpan, colorIndex, cellAlign, fontSize, "")
            {
            }

            /// <summary>
            /// Shortest form: no formula, no euro format, an empty data format and font size 0, so
            /// the row default size applies.
            /// </summary>
            public Cell(string val, int collSpan, short colorIndex, HorizontalAlignment cellAlign) :
                 this(val, collSpan, colorIndex, cellAlign, 0)
            { }

            /// <summary>
            /// Custom number format with the default font size and no formula.
            /// </summary>
            public Cell(string val, int collSpan, short colorIndex, HorizontalAlignment cellAlign, string dataFormat) :
                 this(val, collSpan, colorIndex, cellAlign, false, false, dataFormat)
            {
            }

        }


        /// <summary>
        /// Pairs a cached style with its six inputs; GetCellStyte reuses a style only when all six
        /// fields match.
        /// </summary>
        private class MyCellStyles
        {
            public int FontSize { get; set; }
            public short ColorIndex { get; set; }
            public HorizontalAlignment HAlignment { get; set; }
            public ICellStyle Style { get; set; }
            public bool euroCurrencyFormat { get; set; }
            public string dataFormat { get; set; }
            public bool withBorders { get; set; }
        }
    }


}
