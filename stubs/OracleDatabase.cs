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

    /// <summary>
    /// Oracle's TO_DATE(text, format). As Oracle does, it reads the numbers of the text in the
    /// order of the format's fields and passes over the punctuation between them, so
    /// "2026/12/14 8:05:09" is read by 'yyyy-mm-dd hh24:mi:ss'.
    /// </summary>
    [SqliteFunction(Name = "TO_DATE", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class ToDate : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            string[] fields = Regex.Matches(Convert.ToString(args[1]).ToLowerInvariant(), "yyyy|mm|dd|hh24|hh|mi|ss").Cast<Match>().Select(m => m.Value).ToArray();
            int[] numbers = Regex.Matches(Convert.ToString(args[0]), "[0-9]+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
            Func<string, int> part = field =>
            {
                int i = Array.IndexOf(fields, field);
                return i >= 0 && i < numbers.Length ? numbers[i] : 0;
            };
            var date = new DateTime(part("yyyy"), Math.Max(part("mm"), 1), Math.Max(part("dd"), 1), part("hh24") + part("hh"), part("mi"), part("ss"));
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
