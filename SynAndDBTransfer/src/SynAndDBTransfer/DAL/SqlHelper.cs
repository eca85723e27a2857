/*
 * Static helpers that open a fresh SqlConnection for each call against the given connection
 * string, and dispose the connection, command and adapter when the call ends.
 */
using System.Data;
using System.Data.SqlClient;

namespace SynAndDBTransfer.DAL
{
    /// <summary>
    /// 访问本地SQL Server数据库
    /// </summary>
    public sealed class SqlHelper
    {
        /// <summary>
        /// The private constructor means the class is used only through its static methods.
        /// </summary>
        private SqlHelper()
        {
        }

        /// <summary>
        /// 执行查询并填充DataSet，结果表依次命名为tableNames中的名字
        /// </summary>
        public static void FillDataset(string connectionString, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(commandText, connection))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                command.CommandType = commandType;
                for (int i = 0; i < tableNames.Length; i++)
                {
                    // The adapter names successive result sets Table, Table1, Table2 and so on, so
                    // with tableNames {"Bill","Dish"} the first result set fills DataTable Bill
                    // and the second fills Dish.
                    adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, tableNames[i]);
                }
                // Fill opens the closed connection itself and closes it again afterwards, which is
                // why no Open call comes before it.
                adapter.Fill(dataSet);
            }
        }

        /// <summary>
        /// 返回第一行第一列
        /// </summary>
        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(commandText, connection))
            {
                command.CommandType = commandType;
                connection.Open();
                // Returns null when the query yields no rows, and DBNull.Value when the first cell
                // is NULL.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行带参数的命令，返回受影响的行数
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(commandText, connection))
            {
                command.CommandType = commandType;
                command.Parameters.AddRange(commandParameters);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}
