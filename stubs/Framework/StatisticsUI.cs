// Stand-in for the product database connection: the database is a SQLite file (DatabasePath in the
// options file, relative to that file) opened through Mono.Data.Sqlite. SQL Server's "SELECT TOP n"
// is the only dialect change: it becomes "LIMIT n" at the end of the same (sub)query.
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace StatisticsUI
{
    public class GenericDbConnection
    {
        private SqliteConnection connection;

        public void Connect()
        {
            string options = CRMIMODULELib.Options.FilePath;
            string path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(options)), CRMIMODULELib.Options.Get("DatabasePath"));
            connection = new SqliteConnection("Data Source=" + path + ";FailIfMissing=True");
            connection.Open();
        }

        public DataSet GetDataSet(string query)
        {
            DataSet ds = new DataSet();
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(ToSqlite(query), connection))
            {
                adapter.Fill(ds);
            }
            return ds;
        }

        public void Close()
        {
            connection.Close();
        }

        private static string ToSqlite(string query)
        {
            Match top;
            while ((top = Regex.Match(query, @"SELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase)).Success)
            {
                // The end of this (sub)query: the parenthesis that closes it, or the end of the text.
                int depth = 0, end = top.Index + top.Length;
                for (; end < query.Length && depth >= 0; end++)
                {
                    depth += query[end] == '(' ? 1 : query[end] == ')' ? -1 : 0;
                }
                if (depth < 0)
                {
                    end--;
                }
                query = query.Substring(0, end) + " LIMIT " + top.Groups[1].Value + " " + query.Substring(end);
                query = query.Remove(top.Index, top.Length).Insert(top.Index, "SELECT ");
            }
            return query;
        }
    }
}
