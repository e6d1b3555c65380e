// Stand-in for SQL Server, for running the site where SQL Server can't be had: a small TDS 7.4
// server on 127.0.0.1:1433 that the site's System.Data.SqlClient connects to unchanged. Each
// statement runs in SQLite on a database file; the schema file runs first when that file is new.
// It holds only what the site's pages send: no TLS, SQL batches, sp_executesql RPCs whose
// parameters are NVARCHAR, and local transactions.
// Usage: dotnet SqlServer.dll <database file> <schema.sql>
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

class Program
{
    static SqliteConnection db;

    static void Main(string[] args)
    {
        bool isNew = !File.Exists(args[0]);
        db = new SqliteConnection("Data Source=" + args[0]);
        db.Open();
        if (isNew)
        {
            using var schema = db.CreateCommand();
            schema.CommandText = Translate(File.ReadAllText(args[1]));
            schema.ExecuteNonQuery();
        }
        var listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433, database " + args[0]);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client.GetStream()).Run()) { IsBackground = true }.Start();
        }
    }

    // T-SQL that SQLite reads otherwise: identity keys, scope_identity() (a batch runs whole
    // under the lock, so the last rowid is its own insert's), and '+' beside a string literal.
    public static string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)\s+primary\s+key", "integer primary key autoincrement", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bscope_identity\s*\(\s*\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
        string[] parts = Regex.Split(sql, "('(?:[^']|'')*')");
        for (int i = 0; i < parts.Length; i += 2)
        {
            if (i > 0) parts[i] = Regex.Replace(parts[i], @"^(\s*)\+", "$1||");
            if (i < parts.Length - 1) parts[i] = Regex.Replace(parts[i], @"\+(\s*)$", "||$1");
        }
        return string.Concat(parts);
    }

    // A transaction holds the database for its session's thread until it ends, so no other
    // session's statement runs inside it.
    public static void Begin()
    {
        Monitor.Enter(db);
        Execute("begin", new Dictionary<string, string>());
    }

    public static void End(string verb)
    {
        try { Execute(verb, new Dictionary<string, string>()); }
        finally { Monitor.Exit(db); }
    }

    // Runs one statement; returns its columns and rows (none for a statement without results)
    // and the rows it changed.
    public static (string[] names, List<object[]> rows, int changed) Execute(string sql, Dictionary<string, string> parameters)
    {
        // Statements from every session run one at a time on this single SQLite connection. SQL
        // Server runs sessions side by side and locks only what each statement touches.
        lock (db)
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = Translate(sql);
            foreach (var p in parameters)
                cmd.Parameters.AddWithValue(p.Key, (object)p.Value ?? DBNull.Value);
            using var reader = cmd.ExecuteReader();
            var names = new string[reader.FieldCount];
            for (int i = 0; i < names.Length; i++) names[i] = reader.GetName(i);
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[names.Length];
                for (int i = 0; i < row.Length; i++) row[i] = reader.GetValue(i);
                rows.Add(row);
            }
            reader.Close();
            return (names, rows, reader.RecordsAffected);
        }
    }
}

class Session
{
    const byte Batch = 0x01, Rpc = 0x03, Transaction = 0x0E, Login = 0x10, PreLogin = 0x12;
    const byte DoneFinal = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    readonly Stream stream;
    int packetSize = 4096;
    bool inTransaction;

    public Session(Stream stream) { this.stream = stream; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, data) = ReadMessage();
                var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                if (type == PreLogin) WritePreLogin(reply);
                else if (type == Login) WriteLoginAck(reply, data);
                else if (type == Batch) RunStatement(reply, Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), new Dictionary<string, string>(), false);
                else if (type == Rpc) RunRpc(reply, data);
                else if (type == Transaction) RunTransaction(reply, data);
                else throw new InvalidDataException("TDS packet type " + type + " is not handled");
                WriteMessage(((MemoryStream)reply.BaseStream).ToArray());
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            if (inTransaction) Program.End("rollback");
            stream.Dispose();
        }
    }

    (byte, byte[]) ReadMessage()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            stream.ReadExactly(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
            if ((header[1] & 1) != 0) return (header[0], message.ToArray());
        }
    }

    void WriteMessage(byte[] data)
    {
        int id = 1, max = packetSize - 8;
        for (int at = 0; at < data.Length || at == 0; at += max, id++)
        {
            int n = Math.Min(max, data.Length - at);
            bool last = at + n >= data.Length;
            stream.Write([0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id, 0]);
            stream.Write(data, at, n);
            if (last) break;
        }
        stream.Flush();
    }

    static int SkipHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

    // PRELOGIN reply: server version, and encryption not supported, so no TLS is set up.
    static void WritePreLogin(BinaryWriter w)
    {
        w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 11, 0, 0x0C, 0x38, 0, 0, 0x02 });
    }

    void WriteLoginAck(BinaryWriter w, byte[] login)
    {
        // Of the login record only the packet size and the database name are read. The name is
        // echoed back as the new database, so any database name is accepted, unlike SQL Server,
        // which refuses one that doesn't exist.
        packetSize = BitConverter.ToInt32(login, 8);
        string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
        EnvChange(w, 1, BVarChar(database), BVarChar("master"));
        EnvChange(w, 7, new byte[] { 5, 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[] { 0 });
        EnvChange(w, 4, BVarChar(packetSize.ToString()), BVarChar("4096"));
        byte[] name = BVarChar("SQL Server stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + name.Length + 4));
        w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
        w.Write(name);
        w.Write(new byte[] { 11, 0, 0x0C, 0x38 });
        Done(w, DoneFinal, 0, 0, 0);
    }

    // RPC of sp_executesql (procedure id 10): the statement, its parameter declarations, then
    // the parameters' values.
    void RunRpc(BinaryWriter w, byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
        r.BaseStream.Position = SkipHeaders(data);
        // Where SQL Server would run any stored procedure or a call by name, a call to anything
        // else here ends the whole session, because the exception reaches the catch in Run and the
        // stream is then disposed.
        if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10) throw new InvalidDataException("only sp_executesql is handled");
        r.ReadUInt16();
        var values = new List<(string name, string value)>();
        while (r.BaseStream.Position < data.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            if (r.ReadByte() != 0xE7) throw new InvalidDataException("only NVARCHAR parameters are handled");
            ushort maxLength = r.ReadUInt16();
            r.ReadBytes(5);
            values.Add((name, maxLength == 0xFFFF ? ReadPlp(r) : ReadShort(r)));
        }
        var parameters = new Dictionary<string, string>();
        for (int i = 2; i < values.Count; i++) parameters[values[i].name] = values[i].value;
        RunStatement(w, values[0].value, parameters, true);
    }

    // Transaction manager request: begin (5), commit (7) or rollback (8) of a local transaction.
    void RunTransaction(BinaryWriter w, byte[] data)
    {
        ushort request = BitConverter.ToUInt16(data, SkipHeaders(data));
        byte[] descriptor = [8, 1, 0, 0, 0, 0, 0, 0, 0];
        if (request == 5)
        {
            Program.Begin();
            inTransaction = true;
            EnvChange(w, 8, descriptor, [0]);
        }
        else
        {
            inTransaction = false;
            Program.End(request == 7 ? "commit" : "rollback");
            EnvChange(w, (byte)(request == 7 ? 9 : 10), [0], descriptor);
        }
        Done(w, DoneFinal, 0, 0, 0);
    }

    static string ReadShort(BinaryReader r)
    {
        ushort length = r.ReadUInt16();
        return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
    }

    static string ReadPlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var text = new MemoryStream();
        for (int chunk = r.ReadInt32(); chunk != 0; chunk = r.ReadInt32()) text.Write(r.ReadBytes(chunk));
        return Encoding.Unicode.GetString(text.ToArray());
    }

    void RunStatement(BinaryWriter w, string sql, Dictionary<string, string> parameters, bool rpc)
    {
        try
        {
            var (names, rows, changed) = Program.Execute(sql, parameters);
            if (names.Length > 0) WriteRows(w, names, rows);
            ushort status = (ushort)(0x10 | (rpc ? 1 : 0));
            Done(w, rpc ? DoneInProc : DoneFinal, status, (ushort)(names.Length > 0 ? 0xC1 : 0), names.Length > 0 ? rows.Count : changed);
            if (rpc)
            {
                w.Write((byte)0x79);
                w.Write(0);
                Done(w, DoneProc, 0, 0, 0);
            }
        }
        catch (SqliteException e)
        {
            byte[] message = Encoding.Unicode.GetBytes(e.Message);
            byte[] server = BVarChar("stand-in");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + server.Length + 1 + 4));
            // Every SQLite failure goes out with one fixed error number, state and class, and only
            // SQLite's message. SQL Server sends the number and severity of the actual error.
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)(message.Length / 2));
            w.Write(message);
            w.Write(server);
            w.Write((byte)0);
            w.Write(1);
            Done(w, rpc ? DoneProc : DoneFinal, 0x02, 0, 0);
        }
    }

    // COLMETADATA and ROW tokens: a column whose values are all integers is INTN, any other
    // NVARCHAR.
    static void WriteRows(BinaryWriter w, string[] names, List<object[]> rows)
    {
        var isInt = new bool[names.Length];
        w.Write((byte)0x81);
        w.Write((ushort)names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            // Columns come back only as 8-byte integers or as NVARCHAR text, judged by the values
            // in the rows. A column of SQLite REAL values, or one holding no rows at all, goes out
            // as text, where SQL Server would describe each column by its declared type.
            isInt[i] = rows.All(row => row[i] is long || row[i] is DBNull);
            w.Write(0);
            w.Write((ushort)0x0009);
            if (isInt[i]) w.Write(new byte[] { 0x26, 8 });
            else w.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
            w.Write(BVarChar(names[i]));
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                if (row[i] is DBNull) w.Write(isInt[i] ? new byte[] { 0 } : new byte[] { 0xFF, 0xFF });
                else if (isInt[i]) { w.Write((byte)8); w.Write((long)row[i]); }
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                    w.Write((ushort)text.Length);
                    w.Write(text);
                }
            }
        }
    }

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    static byte[] BVarChar(string text)
    {
        byte[] bytes = Encoding.Unicode.GetBytes(text);
        return [(byte)text.Length, .. bytes];
    }
}
