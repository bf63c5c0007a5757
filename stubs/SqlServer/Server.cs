// Stand-in for SQL Server, where none can be had: on localhost it answers the SQL Server
// Browser's look-up for one instance and speaks the TDS 7.4 of the managed SqlClient, for one
// SQL login and the database of a data file (Database.cs), doing only what Program asks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    static class Server
    {
        static string login, password;
        static Database db;

        // SqlServer.exe PORT INSTANCE LOGIN PASSWORD DATAFILE
        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            login = args[2];
            password = args[3];
            db = new Database(args[4]);
            var browser = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            new Thread(() => Browse(browser, args[1], port)) { IsBackground = true }.Start();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"Listening on localhost:{port}, instance {args[1]}, database {db.Name}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        // The Browser's CLNT_UCAST_INST request is 0x04 and the instance name; the answer is
        // 0x05, its length and "...;InstanceName;NAME;...;tcp;PORT;;".
        static void Browse(UdpClient udp, string instance, int port)
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var request = udp.Receive(ref from);
                if (request.Length < 2 || request[0] != 4 || !Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0').Equals(instance, StringComparison.OrdinalIgnoreCase))
                    continue;
                var text = Encoding.ASCII.GetBytes($"ServerName;localhost;InstanceName;{instance};IsClustered;No;Version;15.0.2000.5;tcp;{port};;");
                var answer = new byte[] { 5, (byte)text.Length, (byte)(text.Length >> 8) }.Concat(text).ToArray();
                udp.Send(answer, answer.Length, from);
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                byte type;
                byte[] message;
                while ((message = Read(stream, out type)) != null)
                {
                    var reply = new Reply();
                    if (type == 0x12) // PRELOGIN: VERSION 15.0 and ENCRYPTION, which is not supported
                        reply.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
                    else if (type == 0x10 && !Login(message, reply))
                    {
                        Write(stream, reply.Bytes);
                        return;
                    }
                    else if (type == 0x01) // SQL batch: ALL_HEADERS, then the text
                        db.Run(Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)),
                            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), reply, 0xFD);
                    else if (type == 0x03)
                        Rpc(message, reply);
                    else if (type != 0x10)
                        continue;
                    Write(stream, reply.Bytes);
                }
            }
        }

        // LOGIN7: a fixed part whose offset and length pairs (in characters) point at the strings.
        static bool Login(byte[] m, Reply reply)
        {
            Func<int, byte[]> field = at => new ArraySegment<byte>(m, BitConverter.ToUInt16(m, at), 2 * BitConverter.ToUInt16(m, at + 2)).ToArray();
            var user = Encoding.Unicode.GetString(field(40));
            // The password's bytes have their nibbles swapped and are XORed with 0xA5.
            var scrambled = field(44);
            for (int i = 0; i < scrambled.Length; i++)
            {
                var b = scrambled[i] ^ 0xA5;
                scrambled[i] = (byte)(b >> 4 | b << 4);
            }
            var database = Encoding.Unicode.GetString(field(68));
            if (user != login || Encoding.Unicode.GetString(scrambled) != password)
                reply.Error(18456, 14, $"Login failed for user '{user}'.");
            else if (database != "" && !database.Equals(db.Name, StringComparison.OrdinalIgnoreCase))
                reply.Error(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
            else
            {
                reply.Token(0xAD, r => // LOGINACK: SQL interface, TDS 7.4, program name and version
                {
                    r.Write(new byte[] { 1, 0x74, 0, 0, 4 });
                    r.Text("stand-in");
                    r.Write(new byte[] { 15, 0, 7, 0xD0 });
                });
                reply.Token(0xE3, r => { r.Write((byte)1); r.Text(db.Name); r.Text(""); }); // ENVCHANGE database
                reply.Token(0xE3, r => { r.Write((byte)7); r.Write((byte)5); r.Write(Reply.Collation); r.Write((byte)0); }); // and collation
                reply.Done(0xFD, 0, null);
                return true;
            }
            reply.Done(0xFD, 2, null);
            return false;
        }

        // RPC: ALL_HEADERS, the procedure (only sp_executesql, id 10), its options, then the
        // parameters: the statement, their declarations, and each NVARCHAR parameter's value.
        static void Rpc(byte[] m, Reply reply)
        {
            int at = BitConverter.ToInt32(m, 0);
            bool served = BitConverter.ToUInt32(m, at) == 0x000AFFFF;
            var values = new List<KeyValuePair<string, object>>();
            for (at += 6; served && at < m.Length;)
            {
                var name = Encoding.Unicode.GetString(m, at + 1, 2 * m[at]);
                at += 1 + 2 * m[at] + 1;
                if (!(served = m[at] == 0xE7 && BitConverter.ToUInt16(m, at + 1) != 0xFFFF))
                    break;
                int length = BitConverter.ToUInt16(m, at + 8);
                at += 10;
                values.Add(new KeyValuePair<string, object>(name, length == 0xFFFF ? null : Encoding.Unicode.GetString(m, at, length)));
                at += length == 0xFFFF ? 0 : length;
            }
            if (served)
                db.Run((string)values[0].Value, values.Skip(2).ToDictionary(v => v.Key, v => v.Value, StringComparer.OrdinalIgnoreCase), reply, 0xFE);
            else
            {
                reply.Error(2812, 16, "Only sp_executesql with NVARCHAR parameters is served here.");
                reply.Done(0xFE, 2, null);
            }
        }

        // A message is one or more packets of an 8-byte header (type, status with bit 0 set on
        // the last packet, big-endian length) and data.
        static byte[] Read(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!Fill(stream, header))
                    return null;
                type = header[0];
                var data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!Fill(stream, data))
                    return null;
                message.Write(data, 0, data.Length);
            } while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        static bool Fill(Stream stream, byte[] buffer)
        {
            for (int done = 0, n; done < buffer.Length; done += n)
                if ((n = stream.Read(buffer, done, buffer.Length - done)) <= 0)
                    return false;
            return true;
        }

        // Replies go out as tabular result packets (type 4) of at most 4096 bytes.
        static void Write(Stream stream, byte[] data)
        {
            for (int at = 0, id = 1; at < data.Length; id++)
            {
                int n = Math.Min(4088, data.Length - at);
                stream.Write(new byte[] { 4, (byte)(at + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id, 0 }, 0, 8);
                stream.Write(data, at, n);
                at += n;
            }
        }
    }

    // The tokens of a reply, little-endian.
    class Reply : BinaryWriter
    {
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public Reply() : base(new MemoryStream()) { }

        public byte[] Bytes => ((MemoryStream)BaseStream).ToArray();

        // B_VARCHAR, or US_VARCHAR when wide: the length in characters, then UTF-16.
        public void Text(string s, bool wide = false)
        {
            if (wide)
                Write((ushort)s.Length);
            else
                Write((byte)s.Length);
            Write(Encoding.Unicode.GetBytes(s));
        }

        // A token whose body follows its length.
        public void Token(byte token, Action<Reply> body)
        {
            var r = new Reply();
            body(r);
            Write(token);
            Write((ushort)r.Bytes.Length);
            Write(r.Bytes);
        }

        public void Error(int number, byte severity, string message) => Token(0xAA, r =>
        {
            r.Write(number);
            r.Write((byte)1);
            r.Write(severity);
            r.Text(message, true);
            r.Text("localhost");
            r.Text("");
            r.Write(1);
        });

        // DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF); status 1 is more to come, 2 an error.
        public void Done(byte token, int status, long? count)
        {
            Write(token);
            Write((ushort)(status | (count.HasValue ? 0x10 : 0)));
            Write((ushort)0);
            Write(count ?? 0);
        }

        // COLMETADATA with each column a nullable NVARCHAR(4000), then a ROW for each row.
        public void Rows(List<string> names, List<object[]> rows)
        {
            Write((byte)0x81);
            Write((ushort)names.Count);
            foreach (var name in names)
            {
                Write(0); // user type, then the flags: nullable
                Write((ushort)1);
                Write((byte)0xE7);
                Write((ushort)8000);
                Write(Collation);
                Text(name);
            }
            foreach (var row in rows)
            {
                Write((byte)0xD1);
                foreach (var value in row)
                {
                    var bytes = value == null ? null : Encoding.Unicode.GetBytes(Database.Format(value));
                    Write((ushort)(bytes?.Length ?? 0xFFFF));
                    Write(bytes ?? new byte[0]);
                }
            }
        }
    }
}
