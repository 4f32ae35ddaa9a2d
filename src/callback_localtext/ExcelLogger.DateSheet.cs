/*
 * Appends one request/response record to a workbook for each local calendar day, where the file
 * and its only sheet share the yyyy-MM-dd name. The first call of a day creates the file, writes a
 * header row and puts the data on row 2. Later calls that day reopen the file and append below the
 * last used row.
 */
using OfficeOpenXml;
using System;
using System.IO;
using System.Linq.Expressions;

namespace callback_localtext
{
    public partial class ExcelLogger
    {
        /// <summary>
        /// The older layout: a workbook and its one sheet named by the date, five columns.
        /// </summary>
        public void LogRequestResponseByDateSheet(string request, string response,string Url,
            string requestdatetime,string responsedatetime)
        {
            // The date comes from the local clock at call time, so calls on either side of
            // midnight go to different files whatever date-time strings are passed in.
            string worksheetName = DateTime.Now.Date.ToString("yyyy-MM-dd");
            string fileName = Path.Combine(_folderPath, $"{worksheetName}.xlsx");

            FileInfo fileInfo = new FileInfo(fileName);

            if (fileInfo.Exists)
            {
                using (ExcelPackage package = new ExcelPackage(fileInfo))
                {
                    ExcelWorksheet worksheet = package.Workbook.Worksheets[worksheetName];
                    // Dimension is null for a sheet with no cells, which gives 0 and so row 1.
                    // When rows 1 and 2 are filled, End.Row is 2 and the new record lands on row
                    // 3.
                    int lastRow = worksheet.Dimension?.End.Row ?? 0;
                    lastRow++;

                    worksheet.Cells[lastRow, 1].Value = Url;
                    worksheet.Cells[lastRow, 2].Value = requestdatetime;
                    worksheet.Cells[lastRow, 3].Value = request;
                    worksheet.Cells[lastRow, 4].Value = responsedatetime;
                    worksheet.Cells[lastRow, 5].Value = response;
                    package.Save();
                }
            }
            else
            {
                // SaveAs is needed here because this package starts with no file behind it.
                using (ExcelPackage package = new ExcelPackage())
                {
                    ExcelWorksheet worksheet = package.Workbook.Worksheets.Add(worksheetName);

                    // Adding column headers
                    worksheet.Cells[1, 1].Value = "RequestURL";
                    worksheet.Cells[1, 2].Value = "RequestDateTime";
                    worksheet.Cells[1, 3].Value = "RequestMessage";
                    worksheet.Cells[1, 4].Value = "ResponseDateTime";
                    worksheet.Cells[1, 5].Value = "ResponseMessage";

                    worksheet.Cells[2, 1].Value = Url;
                    worksheet.Cells[2, 2].Value = requestdatetime;
                    worksheet.Cells[2, 3].Value = request;
                    worksheet.Cells[2, 4].Value = responsedatetime;
                    worksheet.Cells[2, 5].Value = response;
                    package.SaveAs(fileInfo);
                }
            }
        }
    }
}
