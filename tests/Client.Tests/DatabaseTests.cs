/*
 * Runs three xUnit tests against a live devicedb database. Two of them drive the client's
 * MySqlClient singleton through OpenConnect, a statement or query, and CloseConnect. The third
 * seeds rows through its own parameterised Execute helper and then reads them back through the
 * singleton. Each test builds its names from a fresh GUID fragment, and its finally block closes
 * the connection and deletes what it inserted even when an assertion fails. The names carry a
 * quote, so the escaping in the hand-built statements is exercised.
 */
using System;
using System.Data;
using Client.PubBLL;
using MySql.Data.MySqlClient;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Registration (LoginWnd.btnRegister_MouseUp) and the history query (TmperShowWnd) through
    /// MySqlClient, on the MariaDB that tests/run.sh loads from src/schema.sql.
    /// </summary>
    public class DatabaseTests
    {
        private const string strHost = "127.0.0.1";
        private const string strPsd = "YOUR_DB_PASSWORD";

        /// <summary>
        /// Reads every row of user and compares column 1, trimmed and lower-cased on both sides, so
        /// 'Bob ' matches 'bob'; an empty table gives false. The column is taken by position, so
        /// the test depends on the column order of user.
        /// </summary>
        private static bool IsRegistered(MySqlClient mClient, string strUser)
        {
            // The duplicate check of LoginWnd.btnRegister_MouseUp.
            DataTable dt = mClient.ExecuteQuery("select * from user");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i][1].ToString().Trim().ToLower() == strUser.Trim().ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens a fresh connection on each call and disposes it when the using block ends. Values
        /// travel as parameters, so a quote in a device or user name needs no escaping here.
        /// </summary>
        private static void Execute(string strSql, params MySqlParameter[] parameters)
        {
            using (MySqlConnection conn = new MySqlConnection("Server=" + strHost + ";User ID=root;Password=" + strPsd + ";Database=devicedb"))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(strSql, conn);
                cmd.Parameters.AddRange(parameters);
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void RegisterInsertsAUserThatTheDuplicateCheckThenFinds()
        {
            // The apostrophe breaks the SQL literal unless EscapeString is applied, and the eight
            // hex characters keep each run's name unique.
            string strNewUser = "o'reg" + Guid.NewGuid().ToString("N").Substring(0, 8);
            MySqlClient mClient = MySqlClient.GetInstance();
            mClient.OpenConnect(strHost, "root", strPsd);
            try
            {
                Assert.False(IsRegistered(mClient, strNewUser));
                string strCmd = "insert into user (ID,UserName,Password,EmailAddr) values(0,'" + MySqlHelper.EscapeString(strNewUser)
                    + "','" + MySqlHelper.EscapeString("123456")
                    + "','" + MySqlHelper.EscapeString("a@b.c") + "')";
                Assert.True(mClient.ExecuteNoneQuery(strCmd, MySqlCmdType.Insert));
                // Passing the name upper-cased checks that the duplicate test ignores case.
                Assert.True(IsRegistered(mClient, strNewUser.ToUpper()));
            }
            finally
            {
                mClient.CloseConnect();
                // The cleanup uses the helper's own connection, so the row is deleted even if an
                // assertion above threw.
                Execute("delete from user where UserName = @name", new MySqlParameter("@name", strNewUser));
            }
        }

        [Fact]
        public void StatementThatFailsOrChangesNoRowReturnsFalse()
        {
            MySqlClient mClient = MySqlClient.GetInstance();
            mClient.OpenConnect(strHost, "root", strPsd);
            try
            {
                Assert.False(mClient.ExecuteNoneQuery("insert into nosuchtable (ID) values(0)", MySqlCmdType.Insert));
                // ID -1 matches no row, so a statement that runs without error but changes nothing
                // must also give false.
                Assert.False(mClient.ExecuteNoneQuery("update user set EmailAddr='' where ID = -1", MySqlCmdType.Update));
            }
            finally
            {
                mClient.CloseConnect();
            }
        }

        [Fact]
        public void HistoryQueryReturnsOnlyThatDevicesRowsInsideTheRange()
        {
            string strDev = "T'" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DateTime dtStart = new DateTime(2026, 1, 2, 8, 0, 0);
            DateTime dtEnd = dtStart.AddHours(2);
            // The rows lying exactly on 08:00 and 10:00 must come back, because the query uses >=
            // and <=. The rows one second outside the range must not. Neither must the row for
            // strDev + "x", which shares the prefix but is a different device.
            foreach (var row in new[] { Tuple.Create(strDev, 20.5, dtStart), Tuple.Create(strDev, 21.5, dtEnd),
                                        Tuple.Create(strDev, 30.0, dtStart.AddSeconds(-1)), Tuple.Create(strDev, 31.0, dtEnd.AddSeconds(1)),
                                        Tuple.Create(strDev + "x", 40.0, dtStart.AddHours(1)) })
            {
                Execute("insert into tmperhistory (DeviceID, T1, Time) values (@dev, @t1, @time)",
                    new MySqlParameter("@dev", row.Item1), new MySqlParameter("@t1", row.Item2), new MySqlParameter("@time", row.Item3));
            }
            MySqlClient mClient = MySqlClient.GetInstance();
            mClient.OpenConnect(strHost, "root", strPsd);
            try
            {
                // As TmperShowWnd.btnQueryHistory_MouseLeftButtonUp builds it.
                string ssql = "select * from tmperhistory where DeviceID='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(strDev) + "' and Time >= '" + dtStart.ToString("yyyy-MM-dd HH:mm:ss") + "' and Time <='" + dtEnd.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                DataTable dt = mClient.ExecuteQuery(ssql);
                Assert.Equal(2, dt.Rows.Count);
                // Rows are read by index: row 0 is the 08:00 reading of 20.5 and row 1 the 10:00
                // reading, in the order they were inserted.
                Assert.Equal(20.5, double.Parse(dt.Rows[0]["T1"].ToString()));
                Assert.Equal(dtEnd, DateTime.Parse(dt.Rows[1]["Time"].ToString()));
            }
            finally
            {
                mClient.CloseConnect();
                // The pattern strDev% also removes the strDev + "x" row. GUID hex contains no % or
                // _, so the pattern matches no other test's rows.
                Execute("delete from tmperhistory where DeviceID like @dev", new MySqlParameter("@dev", strDev + "%"));
            }
        }
    }
}
