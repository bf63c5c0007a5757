// Stand-in for SQL Server: its database, loaded from a plain data file and written back after
// each change. The file, tab-separated: "database NAME", then per table "table NAME COLUMN..."
// and its rows, one a line; NULL is a null value, whole numbers are numbers. A batch of T-SQL is
// parsed whole, then run; only the forms that Program sends are known, others are SQL errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Row = System.Collections.Generic.Dictionary<string, object>;
using Expression = System.Func<System.Collections.Generic.Dictionary<string, object>, object>;
using Condition = System.Func<System.Collections.Generic.Dictionary<string, object>, bool>;

namespace SqlServer
{
    class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message) : base(message) => Number = number;
    }

    class Table
    {
        public List<string> Columns;
        public List<Row> Rows = new List<Row>();

        public Row NewRow(IEnumerable<object> values) =>
            Columns.Zip(values, (c, v) => new { c, v }).ToDictionary(p => p.c, p => p.v, StringComparer.OrdinalIgnoreCase);

        public void Check(IEnumerable<string> columns)
        {
            foreach (var name in columns.Where(c => !Columns.Contains(c, StringComparer.OrdinalIgnoreCase)))
                throw new SqlError(207, $"Invalid column name '{name}'.");
        }
    }

    class Database
    {
        public string Name;
        readonly string path;
        readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        public Database(string path)
        {
            this.path = path;
            Table table = null;
            foreach (var fields in File.ReadAllLines(path).Where(l => l != "").Select(l => l.Split('\t')))
                if (fields[0] == "database")
                    Name = fields[1];
                else if (fields[0] == "table")
                    tables[fields[1]] = table = new Table { Columns = fields.Skip(2).ToList() };
                else
                    table.Rows.Add(table.NewRow(fields.Select(Parse)));
        }

        static object Parse(string text) => text == "NULL" ? null : long.TryParse(text, out var n) ? (object)n : text;

        public static string Format(object value) => value == null ? "NULL" : Convert.ToString(value, CultureInfo.InvariantCulture);

        public void Save() => File.WriteAllLines(path, new[] { "database\t" + Name }.Concat(tables.SelectMany(t =>
            new[] { string.Join("\t", new[] { "table", t.Key }.Concat(t.Value.Columns)) }
                .Concat(t.Value.Rows.Select(r => string.Join("\t", t.Value.Columns.Select(c => Format(r[c]))))))));

        public Table Find(string name) => tables.TryGetValue(name, out var table) ? table : throw new SqlError(208, $"Invalid object name '{name}'.");

        // sys.tables has a row with the name of each table.
        public IEnumerable<Row> Rows(string name) => name.Equals("sys.tables", StringComparison.OrdinalIgnoreCase)
            ? tables.Keys.Select(k => new Row(StringComparer.OrdinalIgnoreCase) { ["name"] = k })
            : Find(name).Rows;

        // Runs a batch with the parameters as variables: each statement's DONE (DONEINPROC in an
        // RPC) goes to the reply, then the final DONE (or DONEPROC), or the error that stopped it.
        public void Run(string sql, Row variables, Reply reply, byte done)
        {
            lock (this)
                try
                {
                    var batch = new Batch(this, sql, variables, reply, (byte)(done == 0xFD ? 0xFD : 0xFF));
                    batch.Statements(() => batch.AtEnd)();
                    reply.Done(done, 0, null);
                }
                catch (SqlError e)
                {
                    reply.Error(e.Number, 16, e.Message);
                    reply.Done(done, 2, null);
                }
        }
    }

    // Parses T-SQL into actions; an expression is a function of the row in hand.
    class Batch
    {
        readonly Database db;
        readonly List<string> tokens;
        readonly Row variables;
        readonly Reply reply;
        readonly byte done;
        int at;

        public Batch(Database db, string sql, Row variables, Reply reply, byte done)
        {
            this.db = db;
            this.variables = variables;
            this.reply = reply;
            this.done = done;
            tokens = Regex.Matches(sql, @"'(?:[^']|'')*'|@?\w+|\S").Cast<Match>().Select(m => m.Value).ToList();
        }

        public bool AtEnd => at == tokens.Count;

        static bool IsName(string token) => Regex.IsMatch(token, @"^[A-Za-z_]\w*$");

        string Peek => AtEnd ? "" : tokens[at];

        bool Is(string word, int ahead = 0) => at + ahead < tokens.Count && tokens[at + ahead].Equals(word, StringComparison.OrdinalIgnoreCase);

        string Next() => !AtEnd ? tokens[at++] : throw new SqlError(102, "Incorrect syntax near the end of the batch.");

        bool Accept(string word) => Is(word) && ++at > 0;

        void Expect(string word)
        {
            if (!Accept(word))
                throw new SqlError(102, $"Incorrect syntax near '{Peek}'.");
        }

        // A table name, with an optional dbo. prefix; sys.tables keeps its schema.
        string TableName()
        {
            var name = Next();
            return !Accept(".") ? name : name.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? Next() : name + "." + Next();
        }

        // Parses statements until end() holds; the action runs them in turn.
        public Action Statements(Func<bool> end)
        {
            var statements = new List<Action>();
            while (!end())
                statements.Add(Statement());
            return () => statements.ForEach(s => s());
        }

        Action Statement()
        {
            var word = Next().ToUpperInvariant();
            Action action;
            if (word == "DECLARE" || word == "SET")
            {
                var name = Next();
                if (word == "DECLARE")
                {
                    Next(); // the type, then its length if it has one
                    if (Is("("))
                        List(Next);
                }
                var value = word == "SET" || Is("=") ? Assigned() : row => null;
                action = () => variables[name] = value(null);
            }
            else if (word == "IF")
            {
                var condition = Condition();
                var then = Statement();
                action = () => { if (condition(null)) then(); };
            }
            else if (word == "BEGIN")
                action = Statements(() => Accept("END"));
            else if (word == "UPDATE")
                action = Update();
            else if (word == "INSERT")
                action = Insert();
            else if (word == "SELECT")
            {
                at--;
                var names = new List<string>();
                var query = Select(names);
                action = () =>
                {
                    var rows = query();
                    reply.Rows(names, rows);
                    reply.Done(done, 1, rows.Count);
                };
            }
            else
                throw new SqlError(102, $"Incorrect syntax near '{tokens[at - 1]}'.");
            Accept(";");
            return action;
        }

        Expression Assigned()
        {
            Expect("=");
            return Expression();
        }

        // UPDATE table SET column = expression, ... [WHERE condition]
        Action Update()
        {
            var name = TableName();
            Expect("SET");
            var sets = new List<KeyValuePair<string, Expression>>();
            do
                sets.Add(new KeyValuePair<string, Expression>(Next(), Assigned()));
            while (Accept(","));
            var where = Accept("WHERE") ? Condition() : row => true;
            return () =>
            {
                var table = db.Find(name);
                table.Check(sets.Select(s => s.Key));
                var rows = table.Rows.Where(where).ToList();
                foreach (var row in rows)
                    foreach (var change in sets.Select(s => new { s.Key, Value = s.Value(row) }).ToList())
                        row[change.Key] = change.Value;
                if (rows.Count > 0)
                    db.Save();
                reply.Done(done, 1, rows.Count);
            };
        }

        // INSERT [INTO] table(column, ...) VALUES(expression, ...); the other columns are NULL.
        Action Insert()
        {
            Accept("INTO");
            var name = TableName();
            var columns = List(Next);
            Expect("VALUES");
            var values = List(Expression);
            return () =>
            {
                var table = db.Find(name);
                table.Check(columns);
                var row = table.NewRow(table.Columns.Select(c => (object)null));
                for (int i = 0; i < columns.Count; i++)
                    row[columns[i]] = values[i](null);
                table.Rows.Add(row);
                db.Save();
                reply.Done(done, 1, 1);
            };
        }

        // (item, ...)
        List<T> List<T>(Func<T> item)
        {
            Expect("(");
            var items = new List<T>();
            do
                items.Add(item());
            while (Accept(","));
            Expect(")");
            return items;
        }

        // SELECT expression, ... FROM table [WHERE condition]; names gets the column names.
        Func<List<object[]>> Select(List<string> names)
        {
            Expect("SELECT");
            var columns = new List<Expression>();
            do
            {
                names.Add(IsName(Peek) ? Peek : "");
                columns.Add(Expression());
            }
            while (Accept(","));
            Expect("FROM");
            var name = TableName();
            var where = Accept("WHERE") ? Condition() : row => true;
            return () => db.Rows(name).Where(where).Select(row => columns.Select(c => c(row)).ToArray()).ToList();
        }

        // predicate [AND predicate ...]
        Condition Condition()
        {
            var condition = Predicate();
            while (Accept("AND"))
            {
                var left = condition;
                var right = Predicate();
                condition = row => left(row) && right(row);
            }
            return condition;
        }

        // EXISTS(select), (condition) or expression = expression; NULL equals nothing.
        Condition Predicate()
        {
            if (Accept("EXISTS"))
            {
                Expect("(");
                var query = Select(new List<string>());
                Expect(")");
                return row => query().Count > 0;
            }
            if (Is("(") && !Is("SELECT", 1))
            {
                Next();
                var inner = Condition();
                Expect(")");
                return inner;
            }
            var left = Expression();
            Expect("=");
            var right = Expression();
            return row =>
            {
                object a = left(row), b = right(row);
                return a != null && b != null && Database.Format(a).Equals(Database.Format(b), StringComparison.OrdinalIgnoreCase);
            };
        }

        // A number, 'string', NULL, @variable, column or (scalar subquery).
        Expression Expression()
        {
            var token = Next();
            if (token.StartsWith("'"))
            {
                var text = token.Substring(1, token.Length - 2).Replace("''", "'");
                return row => text;
            }
            if (long.TryParse(token, out var number))
                return row => number;
            if (token.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                return row => null;
            if (token.StartsWith("@"))
                return row => variables.TryGetValue(token, out var value) ? value
                    : throw new SqlError(137, $"Must declare the scalar variable \"{token}\".");
            if (token == "(" && Is("SELECT"))
            {
                var query = Select(new List<string>());
                Expect(")");
                return row =>
                {
                    var rows = query();
                    return rows.Count > 1 ? throw new SqlError(512, "Subquery returned more than 1 value.") : rows.Count == 0 ? null : rows[0][0];
                };
            }
            if (!IsName(token))
                throw new SqlError(102, $"Incorrect syntax near '{token}'.");
            return row => row != null && row.TryGetValue(token, out var value) ? value
                : throw new SqlError(207, $"Invalid column name '{token}'.");
        }
    }
}
