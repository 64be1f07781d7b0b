/*
 * Holds a MySQL connection built from the SpideTools connection string, and gives the program's
 * base directory.
 */
using MySql.Data.MySqlClient;
using System;
using System.Configuration;

namespace PassWord
{
    public class EsUser
    {
        // 数据库连接，连接字符串见 App.config 的 SpideTools
        public MySqlConnection MySqlConn;

        public EsUser(string dbName, int mode)
        {
            // A missing SpideTools entry makes the indexer return null, so this line throws
            // NullReferenceException; the connection is created closed and the caller opens and
            // disposes it.
            MySqlConn = new MySqlConnection(ConfigurationManager.ConnectionStrings["SpideTools"].ConnectionString);
        }

        // 当前程序目录，以目录分隔符结尾
        public static string GetAppPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
