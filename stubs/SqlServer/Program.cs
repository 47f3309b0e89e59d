// Stand-in for SQL Server (the real one can't be had here): a small TDS 7.4 endpoint on loopback that
// System.Data.SqlClient opens without encryption (PRELOGIN answers "encryption not supported"), logs in
// with any credentials, and runs the parameterized statements it is sent (an RPC of sp_executesql)
// on the in-memory tables of Database, made at start from the schema file in App.config.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            var database = new Database(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["SchemaFile"])));
            var listener = new TcpListener(IPAddress.Parse(settings["Address"]), int.Parse(settings["Port"]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on {0}", listener.LocalEndpoint);
            for (ushort spid = 51; ; spid++)
            {
                var connection = new TdsConnection(listener.AcceptTcpClient(), database, spid);
                new Thread(connection.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One client connection: reads TDS messages and answers each with a tabular result.
    /// </summary>
    public class TdsConnection
    {
        private const int PacketSize = 4096;
        /// <summary>
        /// The collation announced at login and given to text columns: Latin1_General, code page 1252.
        /// </summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TcpClient client;
        private readonly Stream stream;
        private readonly Database database;
        private readonly ushort spid;

        public TdsConnection(TcpClient client, Database database, ushort spid)
        {
            this.client = client;
            stream = client.GetStream();
            this.database = database;
            this.spid = spid;
        }

        public void Run()
        {
            using (client)
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = Receive(out type)) != null)
                    {
                        var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        try
                        {
                            switch (type)
                            {
                                case 0x12: PreLogin(reply); break;
                                case 0x10: Login(reply, message); break;
                                case 0x03: Rpc(reply, message); break;
                                default: throw new Exception(string.Format("The SQL Server stand-in takes no TDS message of type 0x{0:X2}.", type));
                            }
                        }
                        catch (Exception e)
                        {
                            reply.BaseStream.SetLength(0);
                            Error(reply, e.Message);
                        }
                        Send(((MemoryStream)reply.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        /// <summary>
        /// Options VERSION, ENCRYPTION (not supported), INSTOPT (ok), THREADID (empty) and MARS (off).
        /// </summary>
        private static void PreLogin(BinaryWriter w)
        {
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write((byte)i);
                WriteBigEndian(w, offset);
                WriteBigEndian(w, options[i].Length);
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in options)
            {
                w.Write(option);
            }
        }

        /// <summary>
        /// Any LOGIN7 is accepted: the database it names, the collation and the packet size are
        /// announced (ENVCHANGE), then LOGINACK for TDS 7.4 and DONE.
        /// </summary>
        private static void Login(BinaryWriter w, byte[] login)
        {
            string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            EnvChange(w, 1, BVarChar(database), BVarChar("master"));
            EnvChange(w, 7, Prefixed(Collation), new byte[] { 0 });
            EnvChange(w, 4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
            Token(w, 0xAD, t =>
            {
                t.Write((byte)1);
                t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                t.Write(BVarChar("SQL Server stand-in"));
                t.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            Done(w, 0xFD, 0, 0);
        }

        /// <summary>
        /// An RPC of sp_executesql: the statement, the declarations (not needed: values carry their
        /// types) and the parameters, read as int or nvarchar, then run.
        /// </summary>
        private void Rpc(BinaryWriter w, byte[] rpc)
        {
            var r = new BinaryReader(new MemoryStream(rpc), Encoding.Unicode);
            r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
            ushort nameLength = r.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("The SQL Server stand-in runs no procedure '{0}'.", procedure));
            }
            r.ReadUInt16(); // option flags
            var values = new List<object>();
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (r.BaseStream.Position < rpc.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte(); // status flags
                object value = ReadValue(r);
                values.Add(value);
                parameters[name] = value;
            }
            Result result = database.Execute((string)values[0], parameters);
            if (result.Table != null)
            {
                Rows(w, result);
            }
            Done(w, 0xFF, 0x0011, result.Count); // DONEINPROC: more, count
            Done(w, 0xFE, 0, 0); // DONEPROC: final
        }

        /// <summary>
        /// A value of type INTN or NVARCHAR, NVARCHAR(MAX) included; null as null.
        /// </summary>
        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0x26)
            {
                r.ReadByte();
                byte length = r.ReadByte();
                return length == 0 ? null : length == 8 ? r.ReadInt64() : length == 4 ? r.ReadInt32() : length == 2 ? r.ReadInt16() : (object)r.ReadByte();
            }
            if (type != 0xE7)
            {
                throw new Exception(string.Format("The SQL Server stand-in takes no parameter of TDS type 0x{0:X2}.", type));
            }
            ushort maxLength = r.ReadUInt16();
            r.ReadBytes(5); // collation
            if (maxLength != 0xFFFF)
            {
                ushort length = r.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
            }
            if (r.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            var text = new MemoryStream();
            for (int chunk; (chunk = r.ReadInt32()) != 0; )
            {
                text.Write(r.ReadBytes(chunk), 0, chunk);
            }
            return Encoding.Unicode.GetString(text.ToArray());
        }

        /// <summary>
        /// COLMETADATA (int columns as INTN(4), text as NVARCHAR(MAX), all nullable) and one ROW per row.
        /// </summary>
        private static void Rows(BinaryWriter w, Result result)
        {
            Table table = result.Table;
            w.Write((byte)0x81);
            w.Write((ushort)table.Columns.Count);
            for (int i = 0; i < table.Columns.Count; i++)
            {
                w.Write(0u);
                w.Write((ushort)0x0001);
                w.Write(table.IsInt[i] ? new byte[] { 0x26, 4 } : new byte[] { 0xE7, 0xFF, 0xFF });
                if (!table.IsInt[i])
                {
                    w.Write(Collation);
                }
                w.Write(BVarChar(table.Columns[i]));
            }
            foreach (object[] row in result.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    if (table.IsInt[i])
                    {
                        w.Write((byte)(row[i] == null ? 0 : 4));
                        if (row[i] != null)
                        {
                            w.Write((int)row[i]);
                        }
                    }
                    else if (row[i] == null)
                    {
                        w.Write(ulong.MaxValue);
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes((string)row[i]);
                        w.Write((ulong)text.Length);
                        if (text.Length > 0)
                        {
                            w.Write(text.Length);
                            w.Write(text);
                        }
                        w.Write(0);
                    }
                }
            }
        }

        /// <summary>
        /// ERROR (class 16) and a final DONE marked error.
        /// </summary>
        private static void Error(BinaryWriter w, string message)
        {
            Token(w, 0xAA, t =>
            {
                t.Write(50000);
                t.Write((byte)1);
                t.Write((byte)16);
                t.Write((ushort)message.Length);
                t.Write(Encoding.Unicode.GetBytes(message));
                t.Write(BVarChar("SQL Server stand-in"));
                t.Write((byte)0);
                t.Write(1);
            });
            Done(w, 0xFD, 0x0002, 0);
        }

        private static void Done(BinaryWriter w, byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        private static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            Token(w, 0xE3, t =>
            {
                t.Write(type);
                t.Write(newValue);
                t.Write(oldValue);
            });
        }

        /// <summary>
        /// A token with a two-byte length before its body.
        /// </summary>
        private static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            var t = new BinaryWriter(new MemoryStream());
            body(t);
            byte[] bytes = ((MemoryStream)t.BaseStream).ToArray();
            w.Write(token);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }

        /// <summary>
        /// B_VARCHAR: a one-byte count of characters, then the text in UTF-16.
        /// </summary>
        private static byte[] BVarChar(string text)
        {
            byte[] bytes = new byte[1 + text.Length * 2];
            bytes[0] = (byte)text.Length;
            Encoding.Unicode.GetBytes(text, 0, text.Length, bytes, 1);
            return bytes;
        }

        private static byte[] Prefixed(byte[] bytes)
        {
            var prefixed = new byte[bytes.Length + 1];
            prefixed[0] = (byte)bytes.Length;
            bytes.CopyTo(prefixed, 1);
            return prefixed;
        }

        private static void WriteBigEndian(BinaryWriter w, int value)
        {
            w.Write((byte)(value >> 8));
            w.Write((byte)value);
        }

        /// <summary>
        /// One message, put together from its packets up to the one marked end-of-message (other
        /// status bits, such as reset-connection from pooling, change nothing here); null at end of stream.
        /// </summary>
        private byte[] Receive(out byte type)
        {
            type = 0;
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                if (!ReadFully(header))
                {
                    return null;
                }
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A tabular result (type 0x04) in packets of at most PacketSize bytes, the last marked end-of-message.
        /// </summary>
        private void Send(byte[] data)
        {
            byte packetId = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length == data.Length ? 1 : 0);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[4] = (byte)(spid >> 8);
                packet[5] = (byte)spid;
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }
    }
}
