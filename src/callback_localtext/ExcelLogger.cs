/*
 * Appends one row per API call to a daily Excel workbook in a given folder, using EPPlus. The
 * constructor creates the folder when it is absent. Each log call opens or creates that day's
 * file, finds the next free row on the Logs sheet, writes a bold header on an empty sheet, then
 * saves. The file is reopened on every call, so rows from separate calls build up in the same
 * workbook.
 */
using System;
using System.IO;
using System.Web;
using OfficeOpenXml;
using OfficeOpenXml.Table;

namespace callback_localtext
{
    public partial class ExcelLogger
    {
        private readonly string _folderPath;

        public ExcelLogger(string folderPath)
        {
            _folderPath = folderPath;
            ExcelPackage.LicenseContext = LicenseContext.Commercial;

            if (!Directory.Exists(_folderPath))
                Directory.CreateDirectory(_folderPath);
        }

        /// <summary>
        /// Log request and response to an Excel file inside the specified folder.
        /// File format: Logs_20251022.xlsx
        /// </summary>
        /// <param name="request">Request payload</param>
        /// <param name="response">Response payload</param>
        /// <param name="apiUrl">Target API URL</param>
        /// <param name="sentTime">Time when request was sent</param>
        /// <param name="receivedTime">Time when response was received</param>
        public void LogRequestResponse(string request, string response, string apiUrl, string sentTime, string receivedTime)
        {
            try
            {
                ExcelPackage.License.SetNonCommercialPersonal("CRMDB");

                // File name by date
                string dateSuffix = DateTime.Now.ToString("yyyyMMdd");
                // The yyyyMMdd suffix changes at local midnight, so each calendar day gets its own
                // workbook.
                string fileName = $"Logs_{dateSuffix}.xlsx";
                string filePath = Path.Combine(_folderPath, fileName);

                using (ExcelPackage package = new ExcelPackage(new FileInfo(filePath)))
                {
                    ExcelWorksheet sheet =
                        package.Workbook.Worksheets["Logs"] ??
                        package.Workbook.Worksheets.Add("Logs");

                    // An empty sheet has no Dimension. Otherwise the next row is one past the last
                    // used row: a header plus three entries ends at row 4, so the new entry goes
                    // in row 5 with serial number 4.
                    bool isNewFile = sheet.Dimension == null;
                    int row = isNewFile ? 1 : sheet.Dimension.End.Row + 1;

                    // Add header row if new file
                    if (isNewFile)
                    {
                        sheet.Cells[1, 1].Value = "S.No";
                        sheet.Cells[1, 2].Value = "Request";
                        sheet.Cells[1, 3].Value = "Response";
                        sheet.Cells[1, 4].Value = "API URL";
                        sheet.Cells[1, 5].Value = "Sent Request";
                        sheet.Cells[1, 6].Value = "Received Response";

                        using (var range = sheet.Cells[1, 1, 1, 6])
                        {
                            range.Style.Font.Bold = true;
                        }

                        row = 2;
                    }

                    // Auto serial number
                    int serialNo = row - 1;

                    // Write log data
                    sheet.Cells[row, 1].Value = serialNo;
                    // The timestamps are stored as the strings passed in, not as Excel dates.
                    sheet.Cells[row, 2].Value = request;
                    sheet.Cells[row, 3].Value = response;
                    sheet.Cells[row, 4].Value = apiUrl;
                    sheet.Cells[row, 5].Value = sentTime;
                    sheet.Cells[row, 6].Value = receivedTime;

                    // Column widths are refitted across the whole sheet on every call, before
                    // saving.
                    sheet.Cells.AutoFitColumns();
                    package.Save();
                }
            }
            catch (Exception ex)
            {
                // Failures are not rethrown. The message overwrites a fixed error file, so only
                // the latest failure is kept.
                System.IO.File.WriteAllText(@"E:\svcuser\callback_excel\Error_log.txt", ex.Message);
            }
        }
    }
}
