/*
 * Holds one shared MySQL connection to devicedb for the client. OpenConnect must run before
 * ExecuteQuery or ExecuteNoneQuery, and CloseConnect ends the connection until the next
 * OpenConnect.
 */
using System.Data;
using MySql.Data.MySqlClient;

namespace Client.PubBLL
{
    /// <summary>
    /// 数据库访问（注册用户、温度历史）
    /// </summary>
    public class MySqlClient
    {
        /// <summary>
        /// The one database that schema.sql creates; no caller names it.
        /// </summary>
        private const string strDBName = "devicedb";
        /// <summary>
        /// Created lazily on the first GetInstance and kept for the life of the program.
        /// </summary>
        private static MySqlClient _mySqlClient;
        private MySqlConnection _Conn;

        public static MySqlClient GetInstance()
        {
            if (_mySqlClient == null)
            {
                _mySqlClient = new MySqlClient();
            }
            return _mySqlClient;
        }

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        public void OpenConnect(string ip, string user, string password)
        {
            // The builder assembles the connection string from its parts, so host, user and
            // password go in as separate keys.
            MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder { Server = ip, UserID = user, Password = password, Database = strDBName };
            _Conn = new MySqlConnection(csb.ConnectionString);
            _Conn.Open();
        }

        /// <summary>
        /// 查询
        /// </summary>
        public DataTable ExecuteQuery(string sql)
        {
            DataTable dt = new DataTable();
            new MySqlDataAdapter(sql, _Conn).Fill(dt);
            return dt;
        }

        /// <summary>
        /// 执行增删改，改变了行时返回true，失败时返回false
        /// </summary>
        public bool ExecuteNoneQuery(string sql, MySqlCmdType type)
        {
            try
            {
                // True only when at least one row changed; an UPDATE matching no rows and a
                // MySqlException both give false.
                return new MySqlCommand(sql, _Conn).ExecuteNonQuery() > 0;
            }
            catch (MySqlException)
            {
                // Only MySqlException is caught; other exceptions reach the caller.
                return false;
            }
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public void CloseConnect()
        {
            // Nulling the field makes a repeated call do nothing.
            if (_Conn != null)
            {
                _Conn.Close();
                _Conn = null;
            }
        }
    }
}
