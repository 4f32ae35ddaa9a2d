/*
 * Runs DAL against a database holding the logging procedures. Two inserts must return positive,
 * increasing ids, an update keyed by the second id must report 1, and an unknown procedure name
 * must surface as SqlException.
 */
using System.Collections;
using System.Data.SqlClient;
using Xunit;

namespace callback_localtext.Tests
{
    public class DALTests
    {
        [Fact]
        public void LogsARequestAndWritesTheReplyIntoThatRow()
        {
            var dal = new DAL();
            // 5000 characters, to check that the insert accepts a long request body.
            string longMessage = new string('x', 5000);
            int first = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog",
                new Hashtable { { "@RequestUri", "http://127.0.0.1/in" }, { "@RequestMessage", "{\"targetId\":1}" } });
            int second = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog",
                new Hashtable { { "@RequestUri", "http://127.0.0.1/api" }, { "@RequestMessage", longMessage } });
            Assert.True(first > 0);
            Assert.True(second > first);

            Assert.Equal(1, dal.execute_sprc("SP_UpdateLogs", new Hashtable { { "@Id", second }, { "@ResMessage", "é ok" } }));
            Assert.Throws<SqlException>(() => dal.execute_sprc("sp_Missing", new Hashtable()));
        }
    }
}
