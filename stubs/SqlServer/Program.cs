// Stand-in for Microsoft SQL Server, which can't be had here: it speaks as much of SQL Server's wire protocol (TDS)
// as the DAL's calls through System.Data.SqlClient need, and hands each statement to SQLite.
// Start: dotnet run --project stubs/SqlServer -- <port> <SQLite file>; any user name and password log in.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

var db = new SqliteConnection("Data Source=" + args[1]);
db.Open();
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("Listening on localhost," + args[0]);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client, db)) { IsBackground = true }.Start();
}

static void Serve(TcpClient client, SqliteConnection db)
{
    using var s = client.GetStream();
    try
    {
        while (true)
        {
            var (type, m) = Receive(s);
            var o = new BinaryWriter(new MemoryStream());
            if (type == 0x12)
            {
                o.Write(Convert.FromHexString("00000B00060100110001FF100007D0000002"));
            }
            else if (type == 0x10)
            {
                // collation ENVCHANGE, LOGINACK ("SQLite", version 16.0.2000), DONE
                o.Write(Convert.FromHexString("E3080007050904D0003400" + "AD1600017400000406530051004C00690074006500100007D0"
                    + "FD000000000000000000000000"));
            }
            else if (type == 0x01)
            {
                int skip = BitConverter.ToInt32(m, 0);
                Run(o, db, Encoding.Unicode.GetString(m, skip, m.Length - skip), []);
            }
            else if (type == 0x03)
            {
                // sp_executesql: the statement, the declarations, then the named values
                int p = BitConverter.ToInt32(m, 0) + 6;
                var values = new List<(string Name, string? Value)>();
                while (p < m.Length)
                {
                    string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                    p += 1 + m[p] * 2 + 2; // the name, its status byte and the type (NVARCHAR)
                    int max = BitConverter.ToUInt16(m, p);
                    p += 7;
                    string? value = null;
                    if (max == 0xFFFF)
                    {
                        // over 4000 characters: chunks of length and data, up to a length of 0
                        var chunks = new MemoryStream();
                        for (p += 8; BitConverter.ToInt32(m, p) > 0; p += 4 + BitConverter.ToInt32(m, p))
                        {
                            chunks.Write(m, p + 4, BitConverter.ToInt32(m, p));
                        }
                        p += 4;
                        value = Encoding.Unicode.GetString(chunks.ToArray());
                    }
                    else
                    {
                        int length = BitConverter.ToUInt16(m, p);
                        p += 2;
                        if (length != 0xFFFF)
                        {
                            value = Encoding.Unicode.GetString(m, p, length);
                            p += length;
                        }
                    }
                    values.Add((name, value));
                }
                Run(o, db, values[0].Value!, values.Skip(2));
            }
            else
            {
                // Packet types other than these get no reply here, whereas SQL Server answers an
                // attention (cancel) packet with an acknowledging DONE.
                continue;
            }
            Send(s, ((MemoryStream)o.BaseStream).ToArray());
        }
    }
    catch (IOException)
    {
        // the client closed the connection
    }
}

static (byte Type, byte[] Message) Receive(Stream s)
{
    var m = new MemoryStream();
    var h = new byte[8];
    do
    {
        s.ReadExactly(h);
        var body = new byte[(h[2] << 8 | h[3]) - 8];
        s.ReadExactly(body);
        m.Write(body);
    }
    while ((h[1] & 1) == 0);
    return (h[0], m.ToArray());
}

static void Send(Stream s, byte[] d)
{
    for (int i = 0; ; i += 4088)
    {
        int n = Math.Min(4088, d.Length - i);
        bool last = i + n == d.Length;
        s.Write([4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 0, 0]);
        s.Write(d, i, n);
        if (last) return;
    }
}

static void Done(BinaryWriter o, short status, long count)
{
    o.Write((byte)0xFD);
    o.Write(status);
    o.Write((short)0);
    o.Write(count);
}

static void Run(BinaryWriter o, SqliteConnection db, string sql, IEnumerable<(string Name, string? Value)> values)
{
    // the T-SQL that SQLite doesn't read
    sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
    sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
    sql = Regex.Replace(sql, @"\bN'", "'");
    var top = Regex.Match(sql, @"\bTOP\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);
    if (top.Success)
    {
        sql = sql.Remove(top.Index, top.Length).TrimEnd(' ', ';', '\r', '\n') + " LIMIT " + top.Groups[1].Value;
    }
    lock (db)
    {
        try
        {
            using var command = new SqliteCommand(sql, db);
            foreach (var (name, value) in values)
            {
                command.Parameters.AddWithValue(name, (object?)value ?? DBNull.Value);
            }
            using var r = command.ExecuteReader();
            do
            {
                if (r.FieldCount == 0) continue;
                var rows = new List<object[]>();
                while (r.Read())
                {
                    rows.Add(new object[r.FieldCount]);
                    r.GetValues(rows[^1]);
                }
                // a column's type is taken from its values: all integers, all numbers, or else text
                var kinds = new char[r.FieldCount];
                o.Write((byte)0x81);
                o.Write((short)r.FieldCount);
                for (int i = 0; i < r.FieldCount; i++)
                {
                    var set = rows.Select(row => row[i]).Where(v => v is not DBNull).ToList();
                    // SQL Server instead describes each column by its declared type. Here, an INT
                    // column holding only NULLs comes back as text. INT values and
                    // SCOPE_IDENTITY() both arrive as 8-byte integers, where SQL Server sends a
                    // 4-byte INT and numeric(38,0).
                    kinds[i] = set.Count == 0 || set.Any(v => v is not long and not double) ? 's' : set.All(v => v is long) ? 'i' : 'f';
                    o.Write(0);
                    o.Write((short)1);
                    o.Write(Convert.FromHexString(kinds[i] == 'i' ? "2608" : kinds[i] == 'f' ? "6D08" : "E7401F0904D00034"));
                    o.Write((byte)r.GetName(i).Length);
                    o.Write(Encoding.Unicode.GetBytes(r.GetName(i)));
                }
                foreach (var row in rows)
                {
                    o.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++)
                    {
                        if (row[i] is DBNull)
                        {
                            if (kinds[i] == 's') o.Write((ushort)0xFFFF);
                            else o.Write((byte)0);
                        }
                        else if (kinds[i] != 's')
                        {
                            o.Write((byte)8);
                            if (kinds[i] == 'i') o.Write((long)row[i]);
                            else o.Write(Convert.ToDouble(row[i]));
                        }
                        else
                        {
                            var text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture)!);
                            o.Write((ushort)text.Length);
                            o.Write(text);
                        }
                    }
                }
                Done(o, 0x11, rows.Count);
            }
            while (r.NextResult());
            Done(o, (short)(r.RecordsAffected < 0 ? 0 : 0x10), Math.Max(r.RecordsAffected, 0));
        }
        catch (SqliteException e)
        {
            var text = Encoding.Unicode.GetBytes(e.Message);
            o.Write((byte)0xAA);
            o.Write((short)(text.Length + 14));
            // The SQLite result code goes out as the error number, with state 1 and class 16
            // fixed, so SqlException.Number differs from the number SQL Server gives for the same
            // fault, such as a missing table.
            o.Write(e.SqliteErrorCode);
            o.Write((byte)1);
            o.Write((byte)16);
            o.Write((short)e.Message.Length);
            o.Write(text);
            o.Write((short)0);
            o.Write(0);
            Done(o, 2, 0);
        }
    }
}
