/*
 * Checks both ExcelLogger layouts in a fresh folder. Two calls of each method must produce one
 * header row followed by two data rows. The newer layout goes to a Logs sheet in a Logs_yyyyMMdd
 * workbook, and the older one goes to the workbook and sheet named yyyy-MM-dd.
 */
using System;
using System.IO;
using OfficeOpenXml;
using Xunit;

namespace callback_localtext.Tests
{
    public class ExcelLoggerTests
    {
        [Fact]
        public void AppendsNumberedRowsUnderOneHeaderInTheDaysWorkbook()
        {
            // A GUID-named temp folder stops files left by earlier runs from adding rows.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var logger = new ExcelLogger(folder);
            logger.LogRequestResponse("{\"a\":1}", "ok", "http://api/1", "2026-12-13 10:00:00", "2026-12-13 10:00:01");
            logger.LogRequestResponse("{\"a\":2}", "done", "http://api/2", "2026-12-13 10:00:02", "2026-12-13 10:00:03");
            logger.LogRequestResponseByDateSheet("req1", "res1", "http://api/1", "t1", "t2");
            logger.LogRequestResponseByDateSheet("req2", "res2", "http://api/2", "t3", "t4");

            using (var package = new ExcelPackage(new FileInfo(Path.Combine(folder, $"Logs_{DateTime.Now:yyyyMMdd}.xlsx"))))
            {
                var sheet = package.Workbook.Worksheets["Logs"];
                Assert.Equal("S.No", sheet.Cells[1, 1].Value);
                // Bold must cover all six header cells, row 1 columns 1 to 6.
                Assert.True(sheet.Cells[1, 1, 1, 6].Style.Font.Bold);
                // Column 1 is a running serial, 1 for the first data row and 2 for the second;
                // Convert accepts it whatever numeric type it was stored as.
                Assert.Equal(1, Convert.ToInt32(sheet.Cells[2, 1].Value));
                Assert.Equal("ok", sheet.Cells[2, 3].Value);
                Assert.Equal("2026-12-13 10:00:01", sheet.Cells[2, 6].Value);
                Assert.Equal(2, Convert.ToInt32(sheet.Cells[3, 1].Value));
                Assert.Equal("done", sheet.Cells[3, 3].Value);
                // End row 3 means the sheet holds nothing beyond the header and the two records.
                Assert.Equal(3, sheet.Dimension.End.Row);
            }

            string day = DateTime.Now.ToString("yyyy-MM-dd");
            using (var package = new ExcelPackage(new FileInfo(Path.Combine(folder, day + ".xlsx"))))
            {
                var sheet = package.Workbook.Worksheets[day];
                Assert.Equal("RequestURL", sheet.Cells[1, 1].Value);
                Assert.Equal("ResponseMessage", sheet.Cells[1, 5].Value);
                Assert.Equal("http://api/1", sheet.Cells[2, 1].Value);
                Assert.Equal("req2", sheet.Cells[3, 3].Value);
                Assert.Equal("res2", sheet.Cells[3, 5].Value);
            }
        }
    }
}
