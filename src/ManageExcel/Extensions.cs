/*
 * Reads NPOI sheets back into plain .NET structures. The GetCells family collects the non-null
 * cells inside an inclusive row and column window, clipping the window to the rows and cells each
 * row actually has. ToDataTable turns one sheet into a DataTable whose column names come from a
 * chosen header row. ExportToDataSet and ExportFirstSheetToDataTable load a workbook through
 * Utils.LoadExcel and run ToDataTable with row 0 as header, giving one table per sheet or only the
 * first sheet. Header names pass through GatherColumnNames and GetUniqueColumnName, so gaps and
 * repeats in the header still give one distinct name per column.
 */
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using System.Data;

namespace ManageExcel
{
    public static class Extensions
    {
        /// <summary>
        /// A null end column means each row is read up to its own LastCellNum, so ragged rows are
        /// all covered.
        /// </summary>
        public static List<ICell> GetCells(this ISheet sheet, int rowStartIndex, int colStartIndex)
        {
            return sheet.GetCells(rowStartIndex, sheet.LastRowNum, colStartIndex, null);
        }

        public static List<ICell> GetCellsFromColumn(this ISheet sheet, int colIndex, int rowStartIndex)
        {
            return sheet.GetCells(rowStartIndex, sheet.LastRowNum, colIndex, colIndex);
        }

        public static List<ICell> GetCellsFromRow(this ISheet sheet, int rowIndex, int colStartIndex)
        {
            return sheet.GetCells(rowIndex, rowIndex, colStartIndex, null);
        }

        /// <summary>
        /// Bounds are inclusive. When colEndIndex is null, the lifted comparison colEndIndex &lt;
        /// colStartIndex is false, so only an end row before the start row returns the empty list
        /// early. An end row past LastRowNum is clipped to it.
        /// </summary>
        public static List<ICell> GetCells(this ISheet sheet, int rowStartIndex, int rowEndIndex, int colStartIndex, int? colEndIndex)
        {
            var ret = new List<ICell>();
            if (rowEndIndex < rowStartIndex || colEndIndex < colStartIndex)
                return ret;

            if (rowEndIndex > sheet.LastRowNum)
                rowEndIndex = sheet.LastRowNum;

            for (int rowIndex = rowStartIndex; rowIndex <= rowEndIndex; rowIndex++)
            {
                var row = sheet.GetRow(rowIndex);
                // Rows never written have no IRow and are skipped rather than producing entries.
                if (row == null)
                    continue;

                var rowColEndIndex = colEndIndex;
                // LastCellNum is one past the last cell index, so the inclusive loop also asks for
                // that index. GetCell yields null there and the null check drops it.
                if (rowColEndIndex == null || rowColEndIndex > row.LastCellNum)
                    rowColEndIndex = row.LastCellNum;

                for (int colIndex = colStartIndex; colIndex <= rowColEndIndex; colIndex++)
                {
                    var cell = row.GetCell(colIndex);
                    if (cell != null)
                        ret.Add(cell);
                }
            }

            return ret;
        }

        /// <summary>
        /// The sheet's row enumerator yields only existing rows, so gaps in the sheet leave no
        /// empty DataRows. Rows above headerRowIndex are ignored, the header row supplies column
        /// names, and every later row becomes one DataRow.
        /// </summary>
        public static DataTable ToDataTable(this ISheet sheet, int headerRowIndex)
        {
            var table = new DataTable(sheet.SheetName);

            var rowEnumerator = sheet.GetRowEnumerator();
            while (rowEnumerator.MoveNext())
            {
                var row = (IRow)rowEnumerator.Current;

                if (row.RowNum < headerRowIndex)
                {
                    // skip
                }
                else if (row.RowNum == headerRowIndex)
                {
                    // row.Cells holds only existing cells, so GatherColumnNames fills skipped
                    // columns with generated names to keep each DataColumn at the same position as
                    // its sheet column.
                    var columns = GetDataColumns(row.Cells);
                    if (columns.Any())
                    {
                        table.Columns.AddRange(columns.ToArray());
                    }
                }
                else
                {
                    // A data row wider than the header, or any row when no header row was found,
                    // adds default-named columns until the table can hold index LastCellNum - 1.
                    while (table.Columns.Count < row.LastCellNum)
                        table.Columns.Add();
                    var dataRow = table.NewRow();
                    for (int j = 0; j < row.LastCellNum; j++)
                    {
                        var cell = row.GetCell(j);
                        if (cell == null)
                        {
                            dataRow[j] = null;
                        }
                        else
                        {
                            // Blank cells become the literal marker text and numbers their NPOI
                            // text form rather than a double. Strings and booleans keep their raw
                            // value and errors their error code. Formulas and any other type
                            // become the formula text prefixed with '='.
                            switch (cell.CellType)
                            {
                                case CellType.Blank:
                                    dataRow[j] = "[null]";
                                    break;
                                case CellType.Boolean:
                                    dataRow[j] = cell.BooleanCellValue;
                                    break;
                                case CellType.Numeric:
                                    dataRow[j] = cell.ToString();
                                    break;
                                case CellType.String:
                                    dataRow[j] = cell.StringCellValue;
                                    break;
                                case CellType.Error:
                                    dataRow[j] = cell.ErrorCellValue;
                                    break;
                                case CellType.Formula:
                                default:
                                    dataRow[j] = "=" + cell.CellFormula;
                                    break;

                            }
                        }
                    }

                    table.Rows.Add(dataRow);
                }
            }

            return table;

        }

        private static IEnumerable<DataColumn> GetDataColumns(List<ICell> cells)
        {
            return GatherColumnNames(cells).Select(x => new DataColumn(x));
        }

        /// <summary>
        /// Names are the trimmed cell text. Example: header cells at columns 0 and 2 that both read
        /// 'Name' give 'Name', then '' for the missing column 1, then 'Name1'.
        /// </summary>
        private static IEnumerable<string> GatherColumnNames(List<ICell> cells)
        {
            var returnValue = new List<string>();
            foreach (var cell in cells)
            {
                while (returnValue.Count < cell.ColumnIndex)
                    returnValue.Add(GetUniqueColumnName(returnValue, ""));
                returnValue.Add(GetUniqueColumnName(returnValue, cell.ToString().Trim()));
            }
            return returnValue;
        }

        /// <summary>
        /// Appends 1, 2 and so on to the base name until it is not already in the list. A second
        /// empty name becomes '1' and a third becomes '2'.
        /// </summary>
        private static string GetUniqueColumnName(IEnumerable<string> columnNames, string columnName)
        {
            var returnValue = columnName;

            var iterator = 1;
            while (columnNames.Contains(returnValue))
            {
                returnValue = columnName + iterator;
                iterator++;
            }

            return returnValue;
        }

        /// <summary>
        /// Every sheet is read with row 0 as the header, and each table is named after its sheet.
        /// </summary>
        public static DataSet ExportToDataSet(string excelPath)
        {
            IWorkbook cWorkbook = Utils.LoadExcel(excelPath);

            var ds = new DataSet();

            for (int i = 0; i < cWorkbook.NumberOfSheets; i++)
            {
                var sheet = cWorkbook.GetSheetAt(i);
                var table = sheet.ToDataTable(0);
                ds.Tables.Add(table);
            }
            return ds;
        }

        /// <summary>
        /// Same conversion as ExportToDataSet, but only for the sheet at index 0.
        /// </summary>
        public static DataTable ExportFirstSheetToDataTable(string excelPath)
        {
            IWorkbook cWorkbook = Utils.LoadExcel(excelPath);
            var sheet = cWorkbook.GetSheetAt(0);
            return sheet.ToDataTable(0);
        }

    }
}
