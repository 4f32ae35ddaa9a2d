/*
 * Runs end-to-end checks of the callback service. Each test posts a JSON delivery report carrying
 * a fresh GUID as a marker. It then finds the rows holding that marker in the SQLite log table
 * and, on success, in the day's Excel workbook. A relayed call must leave exactly two log rows,
 * one for the inbound call and one for the outbound API call, and both must hold the reply the
 * client saw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using Mono.Data.Sqlite;
using OfficeOpenXml;
using Xunit;

namespace callback_localtext.Tests
{
    /// <summary>
    /// Through the host that run.sh starts: nginx, fastcgi-mono-server4 and both stand-ins.
    /// </summary>
    public class ServiceTests
    {
        const string ApiUrl = "http://127.0.0.1:18080/api/solus/callback_localtext_delrep";
        /// <summary>
        /// Folder of the running host; the SQLite file and the workbook folder are both resolved
        /// under it.
        /// </summary>
        static readonly string RunDir = Environment.GetEnvironmentVariable("CALLBACK_RUN_DIR");

        static string Post(string json)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string reply = client.UploadString("http://127.0.0.1:8088/Service1.svc/ESB_callback_localtext_delrep", json);
                // The service wraps its answer as a JSON string, so deserializing to string yields
                // the inner text. On a non-success status, UploadString throws WebException
                // instead of returning.
                return new JavaScriptSerializer().Deserialize<string>(reply);
            }
        }

        static List<string[]> LogRows(string marker)
        {
            var rows = new List<string[]>();
            using (var db = new SqliteConnection("Data Source=" + Path.Combine(RunDir, "tds.sqlite")))
            {
                db.Open();
                // Ordered by Id so the row for the inbound call comes before the row for the
                // outbound API call.
                var cmd = new SqliteCommand("SELECT RequestUri, RequestMessage, ResponseMessage FROM ServiceLog WHERE RequestMessage LIKE @m ORDER BY Id", db);
                cmd.Parameters.AddWithValue("@m", "%" + marker + "%");
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        rows.Add(new[] { reader.GetString(0), reader.GetString(1), reader.GetString(2) });
            }
            return rows;
        }

        static List<string[]> AssertBothLogRows(string marker, string reply)
        {
            var rows = LogRows(marker);
            Assert.Equal(2, rows.Count);
            Assert.EndsWith("/Service1.svc/ESB_callback_localtext_delrep", rows[0][0]);
            Assert.Equal(ApiUrl, rows[1][0]);
            Assert.All(rows, r => Assert.Equal(reply, r[2]));
            return rows;
        }

        [Fact]
        public void RelaysADeliveryReportAndLogsItInTheDatabaseAndTheWorkbook()
        {
            string marker = Guid.NewGuid().ToString("N");
            string reply = Post("{\"targetId\":42,\"key_values\":{\"Membercode\":\"M1\"},\"profiles\":[{\"identity\":\"" + marker + "\"},{\"email\":\"b@example.com\"}]}");

            Assert.Equal("{\"Status\": \"Delivery report taken for target 42: 2 profiles\"}", reply);
            Assert.Contains("\"Membercode\":\"M1\"", AssertBothLogRows(marker, reply)[0][1]);

            // On a non-Windows runtime the backslash path is not rooted, so Path.Combine keeps
            // RunDir and treats the path as one directory name beneath it. On Windows the rooted
            // argument would make Combine drop RunDir.
            string workbook = Path.Combine(RunDir, @"E:\svcuser\callback_excel\", $"Logs_{DateTime.Now:yyyyMMdd}.xlsx");
            using (var package = new ExcelPackage(new FileInfo(workbook)))
            {
                var sheet = package.Workbook.Worksheets["Logs"];
                // Range(2, End.Row - 1) covers rows 2 through End.Row, for example rows 2 to 5
                // when End.Row is 5. Single requires exactly one row whose column 2 contains the
                // marker.
                int row = Enumerable.Range(2, sheet.Dimension.End.Row - 1).Single(r => sheet.Cells[r, 2].Text.Contains(marker));
                Assert.Equal(reply, sheet.Cells[row, 3].Value);
                Assert.Equal(ApiUrl, sheet.Cells[row, 4].Value);
            }
        }

        [Fact]
        public void ReportsTheApisRefusalAsBadGatewayAndLogsIt()
        {
            string marker = Guid.NewGuid().ToString("N");
            // targetId 0 is expected to be refused by the API, and the service then answers 502
            // with the API's error message as its body.
            var error = Assert.Throws<WebException>(() => Post("{\"targetId\":0,\"profiles\":[{\"identity\":\"" + marker + "\"}]}"));
            var response = (HttpWebResponse)error.Response;
            Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
            string reply = new JavaScriptSerializer().Deserialize<string>(new StreamReader(response.GetResponseStream()).ReadToEnd());

            Assert.Equal("The remote server returned an error: (400) Bad Request.", reply);
            AssertBothLogRows(marker, reply);
        }
    }
}
