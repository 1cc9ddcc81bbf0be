// Stand-in for SQL Server, which can't be had here: a small TDS 7.4 server, written from the public
// MS-TDS specification, that opens a MariaDB session with each client's login and runs its SQL
// batches and sp_executesql calls there through MySqlConnector. It serves what DatabaseHelper's
// SqlClient calls need: no TLS, SQL logins, result sets, row counts and errors, and the few SQL
// Server statements MariaDB lacks (sys.databases, USE master, ALTER DATABASE ... SET SINGLE_USER).
// Usage: TdsFront.exe [listen address] [MariaDB host]; both default to 127.0.0.1, port 1433 and 3306.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySqlConnector;

namespace TdsFront
{
    internal static class Program
    {
        internal static string MariaDbHost = "127.0.0.1";

        private static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1"), 1433);
            if (args.Length > 1)
                MariaDbHost = args[1];
            listener.Start();
            Console.WriteLine("TDS front listening on " + listener.LocalEndpoint + ", MariaDB at " + MariaDbHost);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }

    internal class Session
    {
        /// <summary>
        /// The packet size asked for in LOGIN7 is never read; this fixed size is used and
        /// announced, where SQL Server honors the client's request.
        /// </summary>
        private const int PacketSize = 4096;
        private const byte Tabular = 0x04;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private MySqlConnectionStringBuilder _login;
        private MySqlConnection _db;
        private byte _packetId;

        public Session(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(message); break;
                        case 0x01: Execute(Encoding.Unicode.GetString(message, AllHeaders(message), message.Length - AllHeaders(message)), null, false); break;
                        case 0x03: Rpc(message); break;
                        // Messages are handled one at a time, so an attention arrives only after
                        // the batch it meant to stop has finished; it is acknowledged but cancels
                        // nothing, unlike SQL Server.
                        case 0x06: Send(Done(0xFD, DoneAttention, 0)); break;
                        // Other message types, such as transaction manager requests, get an empty
                        // DONE and are not carried out, unlike SQL Server.
                        default: Send(Done(0xFD, 0, 0)); break;
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (_db != null)
                    _db.Dispose();
                _client.Close();
            }
        }

        private byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(header))
                    return null;
                type = header[0];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(body))
                    return null;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadExactly(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = _stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        private void Send(byte[] payload, byte type = Tabular)
        {
            var offset = 0;
            do
            {
                var length = Math.Min(PacketSize - 8, payload.Length - offset);
                var last = offset + length == payload.Length;
                var packet = new byte[length + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = ++_packetId;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < payload.Length);
        }

        /// <summary>PRELOGIN: version 11.0, no encryption, no instance name, no MARS.</summary>
        private void PreLogin()
        {
            byte[][] options = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 } };
            var payload = new MemoryStream();
            var offset = options.Length * 5 + 1;
            for (var i = 0; i < options.Length; i++)
            {
                payload.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)(options[i].Length >> 8), (byte)options[i].Length }, 0, 5);
                offset += options[i].Length;
            }
            payload.WriteByte(0xFF);
            foreach (var option in options)
                payload.Write(option, 0, option.Length);
            Send(payload.ToArray());
        }

        /// <summary>LOGIN7: the user, password and database open the MariaDB session.</summary>
        private void Login(byte[] message)
        {
            Func<int, string> field = at => Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, at), BitConverter.ToUInt16(message, at + 2) * 2);
            var password = new byte[BitConverter.ToUInt16(message, 46) * 2];
            for (var i = 0; i < password.Length; i++)
            {
                var b = message[BitConverter.ToUInt16(message, 44) + i] ^ 0xA5;
                password[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            var database = field(68);
            _login = new MySqlConnectionStringBuilder
            {
                Server = Program.MariaDbHost,
                UserID = field(40),
                Password = Encoding.Unicode.GetString(password),
                Database = database,
                AllowUserVariables = true,
                Pooling = false
            };
            var tokens = new Tokens();
            try
            {
                Connect();
            }
            catch (MySqlException ex)
            {
                // Any MariaDB connect failure, an unknown database included, is reported as login
                // error 18456 with MariaDB's own message, where SQL Server reports a database it
                // cannot open as 4060.
                tokens.Error(18456, 14, ex.Message);
                tokens.Write(Done(0xFD, DoneError, 0));
                Send(tokens.ToArray());
                return;
            }
            tokens.EnvChange(1, database, "master");
            tokens.EnvChange(2, "us_english", "");
            tokens.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
            tokens.CollationChange(Collation);
            var ack = new Tokens();
            ack.Bytes(0x01, 0x74, 0x00, 0x00, 0x04);
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(11, 0, 0, 0);
            tokens.Token(0xAD, ack.ToArray());
            tokens.Write(Done(0xFD, 0, 0));
            Send(tokens.ToArray());
        }

        private void Connect()
        {
            if (_db != null)
                _db.Dispose();
            _db = new MySqlConnection(_login.ConnectionString);
            _db.Open();
            using (var mode = new MySqlCommand("SET sql_mode = 'MSSQL'", _db))
                mode.ExecuteNonQuery();
        }

        private static int AllHeaders(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        /// <summary>RPC: sp_executesql with its statement, its declarations and its parameters.</summary>
        private void Rpc(byte[] message)
        {
            var reader = new ValueReader(message, AllHeaders(message));
            var nameLength = reader.UInt16();
            var procedure = nameLength == 0xFFFF ? (reader.UInt16() == 10 ? "sp_executesql" : "?") : reader.Chars(nameLength);
            reader.UInt16();
            var parameters = new List<MySqlParameter>();
            while (!reader.End)
            {
                var name = reader.Chars(reader.Byte());
                reader.Byte();
                parameters.Add(new MySqlParameter(name, reader.Value()));
            }
            // Only sp_executesql, by name or by procedure id 10, is run; every other procedure,
            // system ones included, gets error 2812, unlike SQL Server.
            if (procedure.ToLowerInvariant() != "sp_executesql" || parameters.Count == 0)
            {
                var tokens = new Tokens();
                tokens.Error(2812, 16, "Could not find stored procedure '" + procedure + "'.");
                tokens.Write(Done(0xFE, DoneError, 0));
                Send(tokens.ToArray());
                return;
            }
            Execute((string)parameters[0].Value, parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2)), true);
        }

        private void Execute(string sql, List<MySqlParameter> parameters, bool rpc)
        {
            var tokens = new Tokens();
            var innerDone = (byte)(rpc ? 0xFF : 0xFD);
            try
            {
                if (_db == null)
                    throw new InvalidOperationException("Not logged in");
                if (!_db.Ping())
                    Connect();
                sql = Translate(sql);
                if (sql.Trim().Length == 0)
                {
                    tokens.Write(Done(innerDone, 0, 0));
                }
                else
                {
                    using (var command = new MySqlCommand(sql, _db))
                    {
                        if (parameters != null)
                            command.Parameters.AddRange(parameters.ToArray());
                        using (var reader = command.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                    tokens.ResultSet(reader, Done(innerDone, DoneMore | DoneCount, 0));
                            } while (reader.NextResult());
                            tokens.Write(Done(innerDone, (ushort)(reader.RecordsAffected >= 0 ? DoneCount : 0), Math.Max(0, reader.RecordsAffected)));
                        }
                    }
                }
                if (rpc)
                {
                    // The return status is always 0 and no output parameter values are sent back,
                    // unlike SQL Server.
                    tokens.Bytes(0x79, 0, 0, 0, 0);
                    tokens.Write(Done(0xFE, 0, 0));
                }
            }
            catch (Exception ex) when (ex is MySqlException || ex is InvalidOperationException)
            {
                // Error numbers are 50000 plus MariaDB's number, e.g. duplicate key 1062 becomes
                // 51062 rather than SQL Server's 2627 or 2601, and severity is always 16.
                tokens.Error(ex is MySqlException ? 50000 + ((MySqlException)ex).Number : 50000, 16, ex.Message);
                tokens.Write(Done((byte)(rpc ? 0xFE : 0xFD), DoneError, 0));
            }
            Send(tokens.ToArray());
        }

        /// <summary>The SQL Server statements that MariaDB lacks, in MariaDB's terms.</summary>
        private string Translate(string sql)
        {
            // SINGLE_USER only kills the other MariaDB sessions on that database and drops the
            // statement; no single-user mode remains, so new sessions can still connect, unlike
            // SQL Server.
            var singleUser = Regex.Match(sql, @"ALTER\s+DATABASE\s+\[?(\w+)\]?\s+SET\s+SINGLE_USER[^;]*;?", RegexOptions.IgnoreCase);
            if (singleUser.Success)
            {
                var sessions = new List<long>();
                using (var command = new MySqlCommand("SELECT ID FROM information_schema.PROCESSLIST WHERE DB = @db AND ID <> CONNECTION_ID()", _db))
                {
                    command.Parameters.AddWithValue("@db", singleUser.Groups[1].Value);
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            sessions.Add(Convert.ToInt64(reader.GetValue(0)));
                }
                foreach (var id in sessions)
                    using (var kill = new MySqlCommand("KILL " + id, _db))
                        kill.ExecuteNonQuery();
                sql = sql.Remove(singleUser.Index, singleUser.Length);
            }
            // After this the session works in MariaDB's mysql schema, not in a master database.
            sql = Regex.Replace(sql, @"\bUSE\s+\[?master\]?", "USE mysql", RegexOptions.IgnoreCase);
            // database_id is numbered by name order on each query, so ids shift as schemas come
            // and go: with a and c, c is 2; adding b makes c 3. SQL Server's ids stay fixed.
            return Regex.Replace(sql, @"\bsys\.databases\b",
                "(SELECT SCHEMA_NAME AS name, ROW_NUMBER() OVER (ORDER BY SCHEMA_NAME) AS database_id FROM information_schema.SCHEMATA) AS `databases`",
                RegexOptions.IgnoreCase);
        }

        private static byte[] Done(byte token, ushort status, long count)
        {
            var done = new byte[13];
            done[0] = token;
            BitConverter.GetBytes(status).CopyTo(done, 1);
            BitConverter.GetBytes(count).CopyTo(done, 5);
            return done;
        }
    }

    /// <summary>Writes TDS tokens (little-endian).</summary>
    internal class Tokens : MemoryStream
    {
        public void Bytes(params byte[] bytes)
        {
            Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] bytes)
        {
            Write(bytes, 0, bytes.Length);
        }

        public void UInt16(int value)
        {
            Write(BitConverter.GetBytes((ushort)value));
        }

        public void BVarChar(string text)
        {
            WriteByte((byte)text.Length);
            Write(Encoding.Unicode.GetBytes(text));
        }

        public void Token(byte token, byte[] body)
        {
            WriteByte(token);
            UInt16(body.Length);
            Write(body);
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            var body = new Tokens();
            body.WriteByte(type);
            body.BVarChar(newValue);
            body.BVarChar(oldValue);
            Token(0xE3, body.ToArray());
        }

        public void CollationChange(byte[] collation)
        {
            var body = new Tokens();
            body.Bytes(7, (byte)collation.Length);
            body.Write(collation);
            body.WriteByte(0);
            Token(0xE3, body.ToArray());
        }

        public void Error(int number, byte severity, string message)
        {
            var body = new Tokens();
            body.Write(BitConverter.GetBytes(number));
            body.Bytes(1, severity);
            body.UInt16(message.Length);
            body.Write(Encoding.Unicode.GetBytes(message));
            body.BVarChar("TdsFront");
            body.BVarChar("");
            body.Write(BitConverter.GetBytes(1));
            Token(0xAA, body.ToArray());
        }

        /// <summary>COLMETADATA, one ROW a record, then the given DONE.</summary>
        public void ResultSet(MySqlDataReader reader, byte[] done)
        {
            var types = new Type[reader.FieldCount];
            WriteByte(0x81);
            UInt16(reader.FieldCount);
            for (var i = 0; i < reader.FieldCount; i++)
            {
                types[i] = reader.GetFieldType(i);
                Bytes(0, 0, 0, 0, 0x01, 0x00);
                // Integers of 32 bits or less go out as int, wider or unsigned 32-bit ones as
                // bigint, and decimal as 8-byte float, so decimal values can lose precision,
                // unlike SQL Server's decimal type.
                if (types[i] == typeof(int) || types[i] == typeof(short) || types[i] == typeof(byte) || types[i] == typeof(sbyte) || types[i] == typeof(ushort))
                    Bytes(0x26, 4);
                else if (types[i] == typeof(long) || types[i] == typeof(uint) || types[i] == typeof(ulong))
                    Bytes(0x26, 8);
                else if (types[i] == typeof(bool))
                    Bytes(0x68, 1);
                else if (types[i] == typeof(double) || types[i] == typeof(float) || types[i] == typeof(decimal))
                    Bytes(0x6D, 8);
                else if (types[i] == typeof(DateTime))
                    Bytes(0x6F, 8);
                else if (types[i] == typeof(Guid))
                    Bytes(0x24, 16);
                else
                {
                    // Other types go out as nvarchar(max); byte arrays are decoded as UTF-8 text,
                    // where SQL Server would send binary.
                    types[i] = typeof(string);
                    Bytes(0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34);
                }
                BVarChar(reader.GetName(i));
            }
            long rows = 0;
            while (reader.Read())
            {
                rows++;
                WriteByte(0xD1);
                for (var i = 0; i < reader.FieldCount; i++)
                    Value(types[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
            }
            BitConverter.GetBytes(rows).CopyTo(done, 5);
            Write(done);
        }

        private void Value(Type type, object value)
        {
            if (type == typeof(string))
            {
                if (value == null)
                {
                    Write(BitConverter.GetBytes(ulong.MaxValue));
                    return;
                }
                var text = Encoding.Unicode.GetBytes(value is byte[] ? Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value));
                Write(BitConverter.GetBytes((long)text.Length));
                if (text.Length > 0)
                {
                    Write(BitConverter.GetBytes(text.Length));
                    Write(text);
                }
                Write(BitConverter.GetBytes(0));
                return;
            }
            if (value == null)
            {
                WriteByte(0);
                return;
            }
            byte[] bytes;
            if (type == typeof(bool))
                bytes = new[] { (byte)((bool)value ? 1 : 0) };
            else if (type == typeof(Guid))
                bytes = ((Guid)value).ToByteArray();
            else if (type == typeof(DateTime))
            {
                var time = (DateTime)value;
                bytes = new byte[8];
                BitConverter.GetBytes((int)(time.Date - new DateTime(1900, 1, 1)).TotalDays).CopyTo(bytes, 0);
                BitConverter.GetBytes((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3)).CopyTo(bytes, 4);
            }
            else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                bytes = BitConverter.GetBytes(Convert.ToDouble(value));
            else if (type == typeof(int) || type == typeof(short) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(ushort))
                bytes = BitConverter.GetBytes(Convert.ToInt32(value));
            else
                bytes = BitConverter.GetBytes(Convert.ToInt64(value));
            WriteByte((byte)bytes.Length);
            Write(bytes);
        }
    }

    /// <summary>Reads the parameters of an RPC request: names and TYPE_INFO-tagged values.</summary>
    internal class ValueReader
    {
        private readonly byte[] _data;
        private int _at;

        public ValueReader(byte[] data, int at)
        {
            _data = data;
            _at = at;
        }

        public bool End { get { return _at >= _data.Length; } }

        public byte Byte()
        {
            return _data[_at++];
        }

        public ushort UInt16()
        {
            _at += 2;
            return BitConverter.ToUInt16(_data, _at - 2);
        }

        public string Chars(int count)
        {
            _at += count * 2;
            return Encoding.Unicode.GetString(_data, _at - count * 2, count * 2);
        }

        private byte[] Take(int count)
        {
            var bytes = new byte[count];
            Buffer.BlockCopy(_data, _at, bytes, 0, count);
            _at += count;
            return bytes;
        }

        public object Value()
        {
            var type = Byte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                {
                    Byte();
                    var bytes = Take(Byte());
                    if (bytes.Length == 0)
                        return DBNull.Value;
                    if (type == 0x68)
                        return bytes[0] != 0;
                    if (type == 0x24)
                        return new Guid(bytes);
                    if (type == 0x6D)
                        return bytes.Length == 4 ? BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
                    if (type == 0x6F)
                        return bytes.Length == 4
                            ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2))
                            : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(bytes, 4) / 0.3));
                    return bytes.Length == 1 ? bytes[0] : bytes.Length == 2 ? BitConverter.ToInt16(bytes, 0) : bytes.Length == 4 ? BitConverter.ToInt32(bytes, 0) : (object)BitConverter.ToInt64(bytes, 0);
                }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    var maxLength = UInt16();
                    var text = type != 0xA5 && type != 0xAD;
                    if (text)
                        Take(5);
                    byte[] bytes;
                    if (maxLength == 0xFFFF)
                    {
                        var total = BitConverter.ToUInt64(Take(8), 0);
                        if (total == ulong.MaxValue)
                            return DBNull.Value;
                        var plp = new MemoryStream();
                        for (int chunk; (chunk = BitConverter.ToInt32(Take(4), 0)) > 0;)
                            plp.Write(Take(chunk), 0, chunk);
                        bytes = plp.ToArray();
                    }
                    else
                    {
                        var length = UInt16();
                        if (length == 0xFFFF)
                            return DBNull.Value;
                        bytes = Take(length);
                    }
                    if (!text)
                        return bytes;
                    // varchar values are decoded with the platform's default code page; the
                    // collation skipped above is not used, unlike SQL Server.
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Default.GetString(bytes);
                }
                default:
                    // Other parameter types, such as decimal (0x6A) or datetime2 (0x2A), are
                    // refused, though SQL Server accepts them.
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not served");
            }
        }
    }
}
