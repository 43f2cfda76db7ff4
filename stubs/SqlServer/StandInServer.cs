// A stand-in for SQL Server, not SQL Server. It speaks the part of TDS 7.4 that System.Data.SqlClient
// uses in this project, over TCP on 127.0.0.1, and hands all SQL to one in-memory SQLite database.
// Start: dotnet run --project stubs/SqlServer -- PORT StudentsBusiness/Exam.sql
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class StandInServer
    {
        private static readonly byte[] _collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime _baseDate = new DateTime(1900, 1, 1);
        /// <summary>
        /// Every instance keeps its data in its own in-memory SQLite database, which exists only
        /// while the process runs, unlike SQL Server, which keeps databases on disk across
        /// restarts.
        /// </summary>
        private readonly SqliteConnection _db = new SqliteConnection("Data Source=:memory:");
        private readonly Dictionary<string, string> _procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly TcpListener _listener;

        public static void Main(string[] args)
        {
            StandInServer server = new StandInServer(int.Parse(args[0]), args[1]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
            server.Serve();
        }

        // Runs each batch of the script (split by lines holding GO), then listens on the port (0 takes a free one).
        public StandInServer(int port, string scriptPath)
        {
            _db.Open();
            foreach (string batch in Regex.Split(File.ReadAllText(scriptPath), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length > 0 && !DefineProcedure(batch))
                {
                    Run(new BinaryWriter(Stream.Null), batch, new List<SqliteParameter>(), 0xFD);
                }
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        // Serves every client, each on its own thread, until the process ends.
        public void Serve()
        {
            while (true)
            {
                TcpClient client = _listener.AcceptTcpClient();
                new Thread(() => ServeClient(client)) { IsBackground = true }.Start();
            }
        }

        private void ServeClient(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                MemoryStream message = new MemoryStream();
                byte[] header = new byte[8];
                try
                {
                    while (true)
                    {
                        stream.ReadExactly(header);
                        byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
                        stream.ReadExactly(payload);
                        message.Write(payload);
                        if ((header[1] & 0x01) == 0)
                        {
                            continue;
                        }
                        MemoryStream reply = new MemoryStream();
                        // One lock around the single database makes all clients take turns,
                        // whereas SQL Server runs sessions at the same time.
                        lock (_db)
                        {
                            Answer(header[0], message.ToArray(), new BinaryWriter(reply));
                        }
                        Send(stream, reply.ToArray());
                        message.SetLength(0);
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        // Replies as packets of type 4 of at most 4096 bytes, the last one flagged 0x01.
        private static void Send(NetworkStream stream, byte[] reply)
        {
            int offset = 0;
            byte packetID = 1;
            do
            {
                int size = Math.Min(4088, reply.Length - offset);
                bool last = offset + size == reply.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packetID++, 0 });
                stream.Write(reply, offset, size);
                offset += size;
            }
            while (offset < reply.Length);
        }

        private void Answer(byte type, byte[] payload, BinaryWriter w)
        {
            if (type == 0x12)
            {
                // PRELOGIN: VERSION, and ENCRYPTION not supported.
                w.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02 });
                return;
            }
            if (type == 0x10)
            {
                // LOGIN7: nothing is checked; the database named at offset 68 is the one reported.
                int databaseLength = BitConverter.ToUInt16(payload, 70);
                byte[] database = Counted(databaseLength, payload.AsSpan(BitConverter.ToUInt16(payload, 68), databaseLength * 2).ToArray());
                byte[] program = BVarChar("stand-in");
                w.Write((byte)0xAD);
                w.Write((ushort)(program.Length + 9));
                w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
                w.Write(program);
                w.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
                EnvChange(w, 1, database, new byte[1]);
                EnvChange(w, 7, Counted(5, _collation), new byte[1]);
                Done(w, 0xFD, 0, 0);
                return;
            }
            int start = BitConverter.ToInt32(payload, 0);  // skips ALL_HEADERS
            ushort status = 0;
            try
            {
                if (type == 0x01)
                {
                    string text = Encoding.Unicode.GetString(payload, start, payload.Length - start);
                    if (!DefineProcedure(text))
                    {
                        Run(w, text, new List<SqliteParameter>(), 0xFD);
                    }
                }
                else if (type == 0x03)
                {
                    RunProcedure(w, payload, start);
                    w.Write((byte)0x79);
                    w.Write(0);
                }
                else if (type == 0x0E)
                {
                    // Transaction request: 5 begin, 7 commit, 8 rollback.
                    ushort request = BitConverter.ToUInt16(payload, start);
                    // The transaction descriptor is always 1 here, whereas SQL Server hands each
                    // new transaction its own descriptor.
                    byte[] descriptor = Counted(8, BitConverter.GetBytes(1L));
                    Run(w, request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK", new List<SqliteParameter>(), 0xFD);
                    EnvChange(w, request == 5 ? (byte)8 : (byte)(request + 2), request == 5 ? descriptor : new byte[1], request == 5 ? new byte[1] : descriptor);
                }
            }
            catch (Exception e)
            {
                byte[] message = Encoding.Unicode.GetBytes(e.Message);
                w.Write((byte)0xAA);
                w.Write((ushort)(message.Length + 14));
                // Every error goes out as number 50000, state 1, class 16, carrying SQLite's
                // message, whereas SQL Server sends each error's own number and class; a syntax
                // error, for instance, is not 50000 there.
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)e.Message.Length);
                w.Write(message);
                w.Write((ushort)0);  // no server name, no procedure name
                w.Write(1);
                status = 0x02;
            }
            Done(w, type == 0x03 ? (byte)0xFE : (byte)0xFD, status, 0);
        }

        // An RPC names a procedure, or is sp_executesql (ProcID 10): statement, declarations, then its parameters.
        private void RunProcedure(BinaryWriter w, byte[] payload, int pos)
        {
            ushort nameLength = BitConverter.ToUInt16(payload, pos);
            string name = nameLength == 0xFFFF ? null : Encoding.Unicode.GetString(payload, pos + 2, nameLength * 2);
            pos += (name == null ? 4 : 2 + nameLength * 2) + 2;
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            while (pos < payload.Length)
            {
                string parameterName = Encoding.Unicode.GetString(payload, pos + 1, payload[pos] * 2);
                pos += 2 + payload[pos] * 2;  // name and status flags
                byte type = payload[pos++];
                object value = DBNull.Value;
                int length;
                if (type == 0x26 || type == 0x6F)
                {
                    // INTN or DATETIMN: max length, value length, value.
                    length = payload[pos + 1];
                    pos += 2;
                    if (length > 0)
                    {
                        value = type == 0x6F ? _baseDate.AddDays(BitConverter.ToInt32(payload, pos)).AddTicks(BitConverter.ToInt32(payload, pos + 4) * 100000L / 3)
                            : length == 8 ? BitConverter.ToInt64(payload, pos) : (object)BitConverter.ToInt32(payload, pos);
                    }
                }
                else if (type == 0xE7 || type == 0xA7)
                {
                    // NVARCHAR or VARCHAR: max length, collation, value length (FF FF is NULL), value.
                    length = BitConverter.ToUInt16(payload, pos + 7);
                    pos += 9;
                    if (length == 0xFFFF)
                    {
                        length = 0;
                    }
                    else
                    {
                        value = (type == 0xE7 ? Encoding.Unicode : Encoding.Latin1).GetString(payload, pos, length);
                    }
                }
                else
                {
                    // Parameters of any other type are refused here, whereas SQL Server accepts
                    // the full range of TDS parameter types.
                    throw new NotSupportedException("The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
                }
                pos += length;
                parameters.Add(new SqliteParameter(parameterName, value));
            }
            string sql = name == null ? (string)parameters[0].Value : _procedures[name];
            if (name == null)
            {
                parameters.RemoveRange(0, 2);
            }
            Run(w, sql, parameters, 0xFF);
        }

        // Keeps the body of CREATE PROCEDURE name ... AS body under its name.
        private bool DefineProcedure(string batch)
        {
            Match match = Regex.Match(batch, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\w+).*?\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (match.Success)
            {
                _procedures[match.Groups[1].Value] = match.Groups[2].Value;
            }
            return match.Success;
        }

        // Runs SQL on SQLite and writes each result set, then the rows it changed, each closed by the done token given.
        private void Run(BinaryWriter w, string sql, List<SqliteParameter> parameters, byte done)
        {
            using (SqliteCommand command = _db.CreateCommand())
            {
                // Only INT IDENTITY(1,1) is rewritten; every other statement reaches SQLite as
                // written, so T-SQL that SQLite does not understand fails here even though SQL
                // Server would run it.
                command.CommandText = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
                command.Parameters.AddRange(parameters);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            WriteResult(w, reader);
                            Done(w, done, 0x01, 0);
                        }
                    }
                    while (reader.NextResult());
                    if (reader.RecordsAffected >= 0)
                    {
                        Done(w, done, 0x11, reader.RecordsAffected);
                    }
                }
            }
        }

        // COLMETADATA, then a ROW for each row: a type with INT goes as INTN, with DATE as DATETIMN, else NVARCHAR.
        private static void WriteResult(BinaryWriter w, SqliteDataReader reader)
        {
            byte[] types = new byte[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                string typeName = reader.GetDataTypeName(i).ToUpperInvariant();
                // Column types come from SQLite's declared type names and are narrowed to three
                // kinds, while SQL Server describes each column by its real type; a BIGINT column,
                // for instance, is announced here as a 4-byte integer and read with GetInt32.
                types[i] = typeName.Contains("INT") ? (byte)0x26 : typeName.Contains("DATE") ? (byte)0x6F : (byte)0xE7;
                w.Write(0);
                w.Write((ushort)0x0001);  // nullable
                w.Write(types[i]);
                if (types[i] == 0xE7)
                {
                    w.Write((ushort)8000);
                    w.Write(_collation);
                }
                else
                {
                    w.Write((byte)(types[i] == 0x26 ? 4 : 8));
                }
                w.Write(BVarChar(reader.GetName(i)));
            }
            while (reader.Read())
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    if (types[i] == 0xE7)
                    {
                        byte[] text = reader.IsDBNull(i) ? null : Encoding.Unicode.GetBytes(reader.GetString(i));
                        w.Write(text == null ? (ushort)0xFFFF : (ushort)text.Length);
                        w.Write(text ?? new byte[0]);
                    }
                    else if (reader.IsDBNull(i))
                    {
                        w.Write((byte)0);
                    }
                    else if (types[i] == 0x26)
                    {
                        w.Write((byte)4);
                        w.Write(reader.GetInt32(i));
                    }
                    else
                    {
                        DateTime date = reader.GetDateTime(i);
                        w.Write((byte)8);
                        w.Write((date.Date - _baseDate).Days);
                        w.Write((int)(date.TimeOfDay.Ticks * 3 / 100000));
                    }
                }
            }
        }

        private static byte[] Counted(int count, byte[] data)
        {
            byte[] result = new byte[data.Length + 1];
            result[0] = (byte)count;
            data.CopyTo(result, 1);
            return result;
        }

        private static byte[] BVarChar(string text)
        {
            return Counted(text.Length, Encoding.Unicode.GetBytes(text));
        }

        private static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        private static void Done(BinaryWriter w, byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }
    }
}
