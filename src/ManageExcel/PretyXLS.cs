/*
 * Builds an .xls (HSSF) workbook in memory from caller-supplied cells or DataTables and returns it
 * as bytes. The constructor fills the document properties and rewrites the RGB values of several
 * palette indexes, so the colour indexes callers pass show those values. Rows go either to a
 * current sheet held in the sheet field, which CreatSingleShet must set before AddRow or
 * SetColumnSize, or to new sheets built in one call by the AddShet overloads. AddRow and
 * AddShet(List) get their styles from GetCellStyte, which caches one style per font size, colour
 * and alignment across all sheets. AsByteArray serialises whatever has been built so far.
 */
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MilaLia.Core.Extensions;
using System.Data;

namespace ManageExcel
{
    public class PretyXLS
    {
        /// <summary>
        /// Target of AddRow and SetColumnSize. It stays null until CreatSingleShet runs, so those
        /// calls throw NullReferenceException before that.
        /// </summary>
        private ISheet sheet;
        private readonly HSSFWorkbook hssfworkbook = new HSSFWorkbook();
        private HSSFPalette palette;
        /// <summary>
        /// Style cache shared by every sheet of this workbook; entries are never removed.
        /// </summary>
        private readonly List<MyCellStyles> UsedStyles = new List<MyCellStyles>();

        public PretyXLS()
        {
            // The same fixed text is written as both company and subject in the file's document
            // properties.
            DocumentSummaryInformation dsi = PropertySetFactory.CreateDocumentSummaryInformation();
            dsi.Company = "MilaLia";
            hssfworkbook.DocumentSummaryInformation = dsi;

            SummaryInformation si = PropertySetFactory.CreateSummaryInformation();
            si.Subject = "MilaLia";
            hssfworkbook.SummaryInformation = si;
            palette = hssfworkbook.GetCustomPalette();
            SetColorsPalete();
        }

        public void CreatSingleShet(string shetName)
        {
            sheet = hssfworkbook.CreateSheet(ToSafeSheetName(shetName));
        }

        /// <summary>
        /// Strips the characters Excel rejects in sheet names. PretyXLS2007 reuses this helper.
        /// </summary>
        internal static string ToSafeSheetName(string originalName)
        {
            char[] forbiddenChars = { '*', ':', '/', '?', ']', '[', '\\' };
            return originalName.RemovePieces(forbiddenChars);
        }

        /// <summary>
        /// Appends one row after the sheet's current last row and places cells left to right from
        /// collbegin. Each cell moves the column on by its CollSpan and, when wider than one, is
        /// merged across that many columns. Example: collbegin 2 with spans 1, 3, 1 puts cells at
        /// columns 2, 3 and 6, with 3 to 5 merged. A span of 0 leaves the column unchanged, so the
        /// next cell is created at the same index.
        /// </summary>
        public void AddRow(Cell[] celulas, int fontSize, int collbegin)
        {
            int rownum = sheet.LastRowNum + 1;
            IRow row = sheet.CreateRow(rownum);
            int i = collbegin;
            foreach (Cell c in celulas)
            {

                ICell cell = row.CreateCell(i);
                cell.SetCellValue(c.Value);
                // A cell FontSize of 0, as left by the four-argument Cell constructor, falls back
                // to the row's fontSize.
                cell.CellStyle = GetCellStyte(
                    c.FontSize == 0 ? fontSize : c.FontSize, c.ColorIndex, c.CellAlign);
                if (c.CollSpan > 1)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(rownum, rownum, i, i + c.CollSpan - 1));
                }

                i += c.CollSpan;
            }
        }

        /// <summary>
        /// Creates a new sheet and writes each array as one row in list order, with the same
        /// placement, span and style rules as AddRow. The sheet field is left unchanged.
        /// </summary>
        public void AddShet(List<Cell[]> celulas, string shetName, int fontSize, int collbegin)
        {
            ISheet shet = hssfworkbook.CreateSheet(ToSafeSheetName(shetName));
            foreach (Cell[] celulasOnShet in celulas)
            {
                int rownum = shet.LastRowNum + 1;
                IRow row = shet.CreateRow(rownum);

                int i = collbegin;
                foreach (Cell c in celulasOnShet)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(c.Value);
                    cell.CellStyle = GetCellStyte(
                        c.FontSize == 0 ? fontSize : c.FontSize, c.ColorIndex, c.CellAlign);
                    if (c.CollSpan > 1)
                    {
                        shet.AddMergedRegion(new CellRangeAddress(rownum, rownum, i, i + c.CollSpan - 1));
                    }

                    i += c.CollSpan;
                }
            }
        }

        /// <summary>
        /// A DataTable whose TableName is null, empty or whitespace gets a fixed default sheet
        /// name.
        /// </summary>
        public void AddShet(DataTable dt, short headerRowColorIndex, short alternateRowColorIndex)
        { 
            AddShet(dt, headerRowColorIndex, alternateRowColorIndex, string.IsNullOrWhiteSpace(dt.TableName) ? "Nova folha" : dt.TableName);
        }

        /// <summary>
        /// Writes the column names as row 0 and each DataRow after it, all as text. The header and
        /// alternate-row styles are created fresh on every call rather than taken from the style
        /// cache, and the alternate style carries only a fill.
        /// </summary>
        public void AddShet(DataTable dt, short headerRowColorIndex, short alternateRowColorIndex, string sheetName, bool withAltColor = true)
        { 

            ISheet shet = hssfworkbook.CreateSheet(ToSafeSheetName(sheetName));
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

            // rownum counts data rows from 1. With withAltColor set, the 2nd, 4th and later even
            // data rows take the alternate fill, while odd ones keep the default style.
            int rownum = 1;
            foreach (DataRow row in dt.Rows)
            {
                IRow newRow = shet.CreateRow(shet.LastRowNum + 1);
                int isAltRow = (rownum % 2);
                for (int i = 0; i < NrColuns; i++)
                {
                    ICell cell = newRow.CreateCell(i);
                    // Every value is stored as its ToString text, so numbers and dates land as
                    // strings and DBNull becomes an empty string.
                    cell.SetCellValue(row[i].ToString());
                    if (withAltColor && isAltRow == 0)
                        cell.CellStyle = alternativCellStyle;
                }
                rownum++;
            }

            // Sizing runs after all rows are written, so each width reflects the longest content
            // in its column.
            for (int i = 0; i < NrColuns; i++)
                shet.AutoSizeColumn(i);

        }
 
        /// <summary>
        /// Looks up a style by font size, fill index and alignment and creates it on a miss, so
        /// repeated combinations share one style and one font. HSSFColor.Automatic means no fill is
        /// applied. FontHeight is in twentieths of a point, so fontSize 11 becomes 220.
        /// </summary>
        private ICellStyle GetCellStyte(int fontSize, short npoiIndex, HorizontalAlignment ha)
        {
            var s = UsedStyles.FirstOrDefault(x => x.FontSize == fontSize && x.ColorIndex == npoiIndex && x.HAlignment == ha);
            if (s == null)
            {
                ICellStyle style = hssfworkbook.CreateCellStyle();
                if (HSSFColor.Automatic.Index != npoiIndex)
                {
                    style.FillForegroundColor = npoiIndex;
                    style.FillPattern = FillPattern.SolidForeground;
                }
                style.Alignment = ha;

                IFont font = hssfworkbook.CreateFont();
                font.FontHeight = 20 * fontSize;
                style.SetFont(font);

                UsedStyles.Add(new MyCellStyles
                {
                    ColorIndex = npoiIndex,
                    HAlignment = ha,
                    FontSize = fontSize,
                    Style = style
                });
                return style;
            }
            return s.Style;
        }

        public byte[] AsByteArray()
        {
            // The whole workbook is written to a fresh memory stream each time, so the method can
            // be called again after further changes.
            using (MemoryStream fms = new MemoryStream())
            {
                hssfworkbook.Write(fms);
                return fms.ToArray();
            }
        }

        /// <summary>
        /// Replaces the RGB values of these built-in palette indexes in this workbook. Any
        /// ColorIndex using one of them shows the colour set here instead of the default.
        /// </summary>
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
        /// Applies to the current sheet only. NPOI widths are in 1/256 of a character, so 20 * 256
        /// gives about 20 characters.
        /// </summary>
        public void SetColumnSize(int col_index, int colWidth)
        {
            sheet.SetColumnWidth(col_index, colWidth);
        }

        /// <summary>
        /// Describes one output cell: text value, number of columns spanned, palette fill index,
        /// horizontal alignment, and font size, where 0 means the row default.
        /// </summary>
        public class Cell
        {
            public int CollSpan { get; set; }
            public string Value { get; set; }
            public short ColorIndex { get; set; }
            public HorizontalAlignment CellAlign { get; set; }
            public int FontSize { get; set; }
            public Cell(string val, int collSpan, short colorIndex, HorizontalAlignment cellAlign, int fontSize)
            {
                CollSpan = collSpan;
                Value = val;
                ColorIndex = colorIndex;
                CellAlign = cellAlign;
                FontSize = fontSize;
            }

            public Cell(string val, int collSpan, short colorIndex, HorizontalAlignment cellAlign)
            {
                CollSpan = collSpan;
                Value = val;
                ColorIndex = colorIndex;
                CellAlign = cellAlign;
            }
        }

        /// <summary>
        /// Cache entry pairing a created style with the three values it was built from.
        /// </summary>
        private class MyCellStyles
        {
            public int FontSize { get; set; }
            public short ColorIndex { get; set; }
            public HorizontalAlignment HAlignment { get; set; }
            public ICellStyle Style { get; set; }
        }
    }


}
