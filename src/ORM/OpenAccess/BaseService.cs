/*
 * Maps entity classes onto database tables by reflection. BaseService<T> caches T's writable and
 * [Key] properties per closed type and creates the table on first use. It turns Add, Update and
 * Delete into parameterised statements whose placeholders @p0, @p1… are numbered in the order Arg
 * collects values. Reads load the whole table in rowid order, build objects with Fill, and apply
 * predicate, sorting and paging in memory, so a subclass overriding GetList(where) also shapes
 * GetOne, GetCount, paging and Delete(where).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Oracle.StandIn;

namespace BrateRex.Qx.ORM.OpenAccess
{
    /// <summary>
    /// Sort order of a list: by one entity property, ascending or descending.
    /// </summary>
    public class OrderBy
    {
        private string column;
        private bool descending;

        public static OrderBy FromString(string column)
        {
            return new OrderBy { column = column };
        }

        /// <summary>
        /// Drops the Convert node C# adds when a value-type member is boxed to object, so o =&gt;
        /// o.CMD_ORDER yields column CMD_ORDER. A body that is still not a member access throws
        /// InvalidCastException.
        /// </summary>
        public static OrderBy FromExpression<T>(Expression<Func<T, object>> key, bool descending)
        {
            Expression body = key.Body;
            if (body is UnaryExpression) body = ((UnaryExpression)body).Operand;
            return new OrderBy { column = ((MemberExpression)body).Member.Name, descending = descending };
        }

        /// <summary>
        /// column must name a public property of T in exact case. LINQ ordering is stable, so rows
        /// with equal keys keep GetList's rowid order, and null keys sort first.
        /// </summary>
        internal IEnumerable<T> Sort<T>(IEnumerable<T> rows)
        {
            PropertyInfo property = typeof(T).GetProperty(column);
            Func<T, object> key = o => property.GetValue(o, null);
            return descending ? rows.OrderByDescending(key) : rows.OrderBy(key);
        }
    }

    /// <summary>
    /// Data access of one entity: the table of the entity's name, one column per settable property,
    /// the row identified by the properties marked [Key]. Every write is saved at once.
    /// </summary>
    public class BaseService<T> where T : class, new()
    {
        /// <summary>
        /// Static fields exist once per closed generic type, so each entity has its own column
        /// list, key list and created flag. Get-only properties are excluded, so they are never
        /// stored.
        /// </summary>
        private static readonly PropertyInfo[] Columns = typeof(T).GetProperties().Where(p => p.CanWrite).ToArray();
        private static readonly PropertyInfo[] Keys = Columns.Where(p => p.IsDefined(typeof(KeyAttribute), true)).ToArray();
        private static readonly string Table = typeof(T).Name;
        private static bool created;

        /// <summary>
        /// created is set only after the statement returns, so a failed CREATE is retried on the
        /// next call.
        /// </summary>
        private static void EnsureTable()
        {
            if (created) return;
            OracleDatabase.Execute("CREATE TABLE IF NOT EXISTS " + Table + " ("
                + string.Join(", ", Columns.Select(p => p.Name + " " + SqlType(p.PropertyType)).ToArray()) + ")");
            created = true;
        }

        private static string SqlType(Type type)
        {
            // Unwrapping Nullable first makes int? INTEGER and DateTime? DATETIME. String, bool
            // and every other type fall to TEXT.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(int) || type == typeof(long)) return "INTEGER";
            if (type == typeof(decimal) || type == typeof(double)) return "NUMERIC";
            if (type == typeof(DateTime)) return "DATETIME";
            return "TEXT";
        }

        /// <summary>
        /// Matches columns to properties by name, ignoring case, and skips columns without a
        /// writable property. A database null leaves the default (null for int?, 0 for int).
        /// ChangeType with the invariant culture turns, say, a long from an INTEGER column into an
        /// int.
        /// </summary>
        private static List<TRow> Fill<TRow>(DataTable table) where TRow : new()
        {
            var rows = new List<TRow>();
            foreach (DataRow row in table.Rows)
            {
                var item = new TRow();
                foreach (DataColumn column in table.Columns)
                {
                    PropertyInfo property = typeof(TRow).GetProperty(column.ColumnName,
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property == null || !property.CanWrite || row.IsNull(column)) continue;
                    Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(item, Convert.ChangeType(row[column], type, CultureInfo.InvariantCulture), null);
                }
                rows.Add(item);
            }
            return rows;
        }

        private static string KeyFilter(List<object> args, T entity)
        {
            return string.Join(" AND ", Keys.Select(k => k.Name + " IS " + Arg(args, k.GetValue(entity, null))).ToArray());
        }

        private static string Arg(List<object> args, object value)
        {
            args.Add(value);
            return "@p" + (args.Count - 1);
        }

        public virtual IList<T> GetList(Expression<Func<T, bool>> where)
        {
            EnsureTable();
            // Each call reads the full table and runs the compiled predicate on every row.
            Func<T, bool> test = where.Compile();
            return Fill<T>(OracleDatabase.Query("SELECT * FROM " + Table + " ORDER BY rowid")).Where(o => Matches(test, o)).ToList();
        }

        /// <summary>As in SQL, a condition that meets a null value does not match.</summary>
        private static bool Matches(Func<T, bool> test, T row)
        {
            try { return test(row); }
            catch (NullReferenceException) { return false; }
            catch (ArgumentNullException) { return false; }
        }

        public IList<T> GetList(Expression<Func<T, bool>> where, int? pageIndex, int pageSize)
        {
            return GetList(where, pageIndex, pageSize, null);
        }

        public IList<T> GetList(Expression<Func<T, bool>> where, int? pageIndex, int pageSize, OrderBy orderBy)
        {
            // Calls the virtual GetList, so a subclass's narrowing comes before sorting. pageIndex
            // is zero-based: index 2 with size 10 skips 20 rows and takes 10, while a null index
            // returns every row.
            IEnumerable<T> rows = GetList(where);
            if (orderBy != null) rows = orderBy.Sort(rows);
            if (pageIndex != null) rows = rows.Skip(pageIndex.Value * pageSize).Take(pageSize);
            return rows.ToList();
        }

        public T GetOne(Expression<Func<T, bool>> where)
        {
            // First match in rowid order, or null when nothing matches.
            return GetList(where).FirstOrDefault();
        }

        public int GetCount(Expression<Func<T, bool>> where)
        {
            return GetList(where).Count;
        }

        public void Add(T entity)
        {
            EnsureTable();
            var args = new List<object>();
            // Keys included, every column is written. Column names and placeholders come from the
            // same Columns array, so placeholder N lines up with column N.
            string values = string.Join(", ", Columns.Select(p => Arg(args, p.GetValue(entity, null))).ToArray());
            OracleDatabase.Execute("INSERT INTO " + Table + " (" + string.Join(", ", Columns.Select(p => p.Name).ToArray())
                + ") VALUES (" + values + ")", args.ToArray());
        }

        public void Add(T entity, bool commit)
        {
            Add(entity);
        }

        public void Add(IEnumerable<T> entities)
        {
            // The sequence is materialised before the first write, so a lazy source is enumerated
            // once.
            foreach (T entity in entities.ToList()) Add(entity);
        }

        public void Update(T entity)
        {
            EnsureTable();
            var args = new List<object>();
            // Keys are left out of SET, so Update cannot change a key; the row is found by the
            // entity's current key values.
            string set = string.Join(", ", Columns.Except(Keys).Select(p => p.Name + " = " + Arg(args, p.GetValue(entity, null))).ToArray());
            OracleDatabase.Execute("UPDATE " + Table + " SET " + set + " WHERE " + KeyFilter(args, entity), args.ToArray());
        }

        public void Update(T entity, bool commit)
        {
            Update(entity);
        }

        public void Update(IEnumerable<T> entities)
        {
            foreach (T entity in entities.ToList()) Update(entity);
        }

        public void Delete(T entity)
        {
            EnsureTable();
            var args = new List<object>();
            OracleDatabase.Execute("DELETE FROM " + Table + " WHERE " + KeyFilter(args, entity), args.ToArray());
        }

        public void Delete(Expression<Func<T, bool>> where)
        {
            // Selects matches with the same in-memory predicate as GetList, then deletes them one
            // statement per row, each by its key.
            Delete(GetList(where));
        }

        public void Delete(IEnumerable<T> entities)
        {
            foreach (T entity in entities.ToList()) Delete(entity);
        }

        public IList<TRow> GetListBySQL<TRow>(string sql, params object[] args) where TRow : new()
        {
            // TRow needs only a parameterless constructor, since Fill maps result columns by name.
            EnsureTable();
            return Fill<TRow>(OracleDatabase.Query(sql, args));
        }

        public int ExecuteNonQuery(string sql)
        {
            EnsureTable();
            return OracleDatabase.Execute(sql);
        }
    }
}
