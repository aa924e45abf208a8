/*
 * Loads spreadsheet workbooks from a path or stream, and fills a template workbook with row data.
 * FillExcel keeps the template's first row, clears the rows beneath it, writes one row per inner
 * list from row index 1, and returns the workbook's bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace ManageExcel
{
    public static class Utils
    {
        /// <summary>
        /// The factory works out the workbook format from the file content, and the file is closed
        /// once loading returns.
        /// </summary>
        public static IWorkbook LoadExcel(string excelPath)
        {
            // File exists?
            if (!File.Exists(excelPath))
                throw new FileNotFoundException();

            using (FileStream r = File.OpenRead(excelPath))
                return WorkbookFactory.Create(r);
        }

        public static IWorkbook LoadExcel(Stream stream)
        {
            // A null or zero-length stream yields null rather than an exception.
            if ((stream == null) || (stream.Length <= 0)) return null;

            // The caller's stream is disposed here, so it cannot be reused afterwards.
            using (stream)
                return WorkbookFactory.Create(stream);
        }

        public static byte[] FillExcel(List<List<Object>> info, Stream file)
        {
            PretyXLS2007 lPreety = new PretyXLS2007(new XSSFWorkbook(file));

            //Removendo linha de exemplo do arquivo
            for (int i = 1; i <= lPreety.sheet.LastRowNum; i++)
            {
                IRow exampleRow = lPreety.sheet.GetRow(i);
                if (exampleRow != null)
                    lPreety.sheet.RemoveRow(exampleRow);
            }
            
            int lRow = 1;
            foreach (List<Object> cells in info)
            {
                List<PretyXLS2007.Cell> nCells = new List<PretyXLS2007.Cell>();

                foreach (Object item in cells)
                {
                    // Each value is written as its string form, and a null value becomes an empty
                    // string.
                    nCells.Add(new PretyXLS2007.Cell(Convert.ToString(item),
                                                     1,
                                                     HSSFColor.Automatic.Index,
                                                     HorizontalAlignment.Center));
                }

                lPreety.AddRow(nCells.ToArray(), 10, 0, lRow);
                // Rows follow the order of info, so the third list lands on row index 3.
                lRow++;
            }

            return lPreety.AsByteArray();
        }
    }
}
