// Stand-in for the product's Oracle database and its client, which can't be had here:
// an embedded SQLite file opened through Mono.Data.Sqlite. The file is named by the appSettings
// key "OracleDatabase" ("~/" is the site's folder); a new file gets the tables of the schema
// file named by "OracleSchema". Of Oracle's own SQL it accepts only what the product's given
// SQL uses: TO_DATE(text, format) and "... where rownum=1".
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using Mono.Data.Sqlite;

namespace Oracle.StandIn
{
    public static class OracleDatabase
    {
        private static readonly object Gate = new object();
        private static SqliteConnection connection;

        private static string MapPath(string path)
        {
            return path.StartsWith("~/") && HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(path) : path;
        }

        private static SqliteConnection Open()
        {
            if (connection != null) return connection;
            string file = MapPath(ConfigurationManager.AppSettings["OracleDatabase"]);
            bool created = !File.Exists(file);
            SqliteFunction.RegisterFunction(typeof(ToDate));
            connection = new SqliteConnection("Data Source=" + file + ";Version=3;");
            connection.Open();
            string schema = ConfigurationManager.AppSettings["OracleSchema"];
            if (created && !string.IsNullOrEmpty(schema)) Run(File.ReadAllText(MapPath(schema)), new object[0], c => c.ExecuteNonQuery());
            return connection;
        }

        /// <summary>Turns the Oracle forms that the given SQL uses into SQLite's.</summary>
        private static string Translate(string sql)
        {
            return Regex.Replace(sql, @"\bwhere\s+rownum\s*=\s*1\b", "LIMIT 1", RegexOptions.IgnoreCase);
        }

        private static TResult Run<TResult>(string sql, object[] args, Func<SqliteCommand, TResult> action)
        {
            lock (Gate)
            {
                using (var command = new SqliteCommand(Translate(sql), Open()))
                {
                    for (int i = 0; i < args.Length; i++) command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
                    return action(command);
                }
            }
        }

        /// <summary>Runs a statement; values are passed as @p0, @p1, ...</summary>
        public static int Execute(string sql, params object[] args)
        {
            return Run(sql, args, c => c.ExecuteNonQuery());
        }

        /// <summary>Runs a query; values are passed as @p0, @p1, ...</summary>
        public static DataTable Query(string sql, params object[] args)
        {
            return Run(sql, args, c =>
            {
                var table = new DataTable();
                using (var reader = c.ExecuteReader()) table.Load(reader);
                return table;
            });
        }
    }

    /// <summary>Oracle's TO_DATE(text, format).</summary>
    [SqliteFunction(Name = "TO_DATE", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class ToDate : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            string format = Convert.ToString(args[1]).ToLowerInvariant().Replace("mm", "MM").Replace("hh24", "HH").Replace("mi", "mm");
            return DateTime.ParseExact(Convert.ToString(args[0]), format, CultureInfo.InvariantCulture);
        }
    }
}
