// Stand-in for SQL Server's query engine (the real one can't be had here): in-memory tables made
// from CREATE TABLE statements, and the three statement forms the service bus extension sends:
// INSERT INTO t (cols) VALUES (@p,...), UPDATE t SET c=@p,... WHERE c=@p, SELECT * FROM t WHERE c=@p.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// A table: its columns (int or text) and its rows.
    /// </summary>
    public class Table
    {
        public List<string> Columns = new List<string>();
        public List<bool> IsInt = new List<bool>();
        public List<object[]> Rows = new List<object[]>();

        /// <summary>
        /// The position of a column, its name with or without [brackets], in any case.
        /// </summary>
        public int Ordinal(string column)
        {
            int i = Columns.FindIndex(c => string.Equals(c, column.Trim().Trim('[', ']'), StringComparison.OrdinalIgnoreCase));
            if (i < 0)
            {
                throw new Exception(string.Format("Invalid column name '{0}'.", column.Trim()));
            }
            return i;
        }

        /// <summary>
        /// A value as the column stores it: an int or a string; null stays null.
        /// </summary>
        public object Convert(int ordinal, object value)
        {
            return value == null ? null : IsInt[ordinal] ? (object)System.Convert.ToInt32(value) : System.Convert.ToString(value);
        }
    }

    /// <summary>
    /// What a statement gives back: the rows it touched or read, and for a SELECT the table they come from.
    /// </summary>
    public class Result
    {
        public int Count;
        public Table Table;
        public List<object[]> Rows;
    }

    public class Database
    {
        /// <summary>
        /// A table name: dbo. and [brackets] allowed.
        /// </summary>
        private const string Name = @"(?:\[?dbo\]?\.)?\[?(?<t>\w+)\]?";
        private const string Where = @"\s+WHERE\s+(?<w>\[?\w+\]?)\s*=\s*(?<p>@\w+)\s*;?\s*$";
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex Create = new Regex(@"^\s*CREATE\s+TABLE\s+" + Name + @"\s*\((?<c>.*)\)\s*$", Options);
        private static readonly Regex Insert = new Regex(@"^\s*INSERT\s+INTO\s+" + Name + @"\s*\((?<c>[^)]*)\)\s*VALUES\s*\((?<v>[^)]*)\)\s*;?\s*$", Options);
        private static readonly Regex Update = new Regex(@"^\s*UPDATE\s+" + Name + @"\s+SET\s+(?<s>.+?)" + Where, Options);
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+" + Name + Where, Options);

        private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Makes the tables of a schema: CREATE TABLE statements ended by ';', "--" comments allowed;
        /// an int column holds ints, any other type text.
        /// </summary>
        public Database(string schema)
        {
            foreach (string statement in Regex.Replace(schema, "--.*", "").Split(';').Where(s => s.Trim().Length > 0))
            {
                Match m = Create.Match(statement);
                if (!m.Success)
                {
                    throw new Exception("Not a CREATE TABLE statement: " + statement.Trim());
                }
                var table = new Table();
                foreach (string column in Regex.Split(m.Groups["c"].Value, @",(?![^(]*\))"))
                {
                    string[] parts = column.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    table.Columns.Add(parts[0].Trim('[', ']'));
                    table.IsInt.Add(parts[1].Equals("int", StringComparison.OrdinalIgnoreCase));
                }
                tables[m.Groups["t"].Value] = table;
            }
        }

        /// <summary>
        /// Runs one statement with its parameters (names with their '@'); anything it can't run throws,
        /// with a message in SQL Server's words where there is one.
        /// </summary>
        public Result Execute(string sql, IDictionary<string, object> parameters)
        {
            lock (tables)
            {
                Match m;
                if ((m = Insert.Match(sql)).Success)
                {
                    Table table = Find(m);
                    string[] columns = m.Groups["c"].Value.Split(','), values = m.Groups["v"].Value.Split(',');
                    if (columns.Length != values.Length)
                    {
                        throw new Exception("The number of columns in the INSERT statement differs from the number of values.");
                    }
                    var row = new object[table.Columns.Count];
                    for (int i = 0; i < columns.Length; i++)
                    {
                        int ordinal = table.Ordinal(columns[i]);
                        row[ordinal] = table.Convert(ordinal, Parameter(parameters, values[i]));
                    }
                    table.Rows.Add(row);
                    return new Result { Count = 1 };
                }
                if ((m = Update.Match(sql)).Success)
                {
                    Table table = Find(m);
                    var sets = m.Groups["s"].Value.Split(',').Select(s => s.Split('='))
                        .Select(s => new { Ordinal = table.Ordinal(s[0]), Value = Parameter(parameters, s[1]) }).ToList();
                    List<object[]> rows = Matching(table, m, parameters);
                    foreach (object[] row in rows)
                    {
                        sets.ForEach(s => row[s.Ordinal] = table.Convert(s.Ordinal, s.Value));
                    }
                    return new Result { Count = rows.Count };
                }
                if ((m = Select.Match(sql)).Success)
                {
                    Table table = Find(m);
                    List<object[]> rows = Matching(table, m, parameters).Select(r => (object[])r.Clone()).ToList();
                    return new Result { Count = rows.Count, Table = table, Rows = rows };
                }
                throw new Exception("The SQL Server stand-in runs only INSERT INTO t (cols) VALUES (@p,...), UPDATE t SET c=@p,... WHERE c=@p and SELECT * FROM t WHERE c=@p: " + sql);
            }
        }

        private Table Find(Match m)
        {
            Table table;
            if (!tables.TryGetValue(m.Groups["t"].Value, out table))
            {
                throw new Exception(string.Format("Invalid object name '{0}'.", m.Groups["t"].Value));
            }
            return table;
        }

        /// <summary>
        /// The rows whose WHERE column equals the WHERE parameter; a null matches nothing.
        /// </summary>
        private static List<object[]> Matching(Table table, Match m, IDictionary<string, object> parameters)
        {
            int ordinal = table.Ordinal(m.Groups["w"].Value);
            object value = table.Convert(ordinal, Parameter(parameters, m.Groups["p"].Value));
            return table.Rows.Where(r => value != null && value.Equals(r[ordinal])).ToList();
        }

        private static object Parameter(IDictionary<string, object> parameters, string name)
        {
            object value;
            if (!parameters.TryGetValue(name.Trim(), out value))
            {
                throw new Exception(string.Format("Must declare the scalar variable \"{0}\".", name.Trim()));
            }
            return value;
        }
    }
}
