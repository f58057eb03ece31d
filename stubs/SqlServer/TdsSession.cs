// Part of the SQL Server stand-in: one client connection speaking TDS 7.4 (MS-TDS). PRELOGIN is
// answered with encryption not supported; LOGIN7 with ENVCHANGE, LOGINACK and DONE; SQL batches,
// RPC calls (a procedure by name, or sp_executesql) and transaction manager requests run on this
// connection's SqlEngine; a failed statement comes back as an ERROR token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Reads each request message, answers it with one reply message built by a TokenWriter, and
    /// runs SQL on a SqlEngine created at login, one request at a time. Unlike SQL Server, LOGIN7
    /// is not authenticated: user name and password are never read, and the requested database is
    /// only echoed back, never opened or checked.
    /// </summary>
    class TdsSession
    {
        const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, TransactionManager = 0x0E, PreLogin = 0x12;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        const ushort ProcIdExecuteSql = 10;

        readonly TcpClient _client;
        readonly NetworkStream _stream;
        readonly string _connectionString;
        SqlEngine _engine;
        int _packetSize = 4096;
        long _transactionId;

        public TdsSession(TcpClient client, string connectionString)
        {
            _client = client;
            _stream = client.GetStream();
            _connectionString = connectionString;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while (ReadMessage(out type, out message))
                {
                    var reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                    var writer = new TokenWriter();
                    switch (type)
                    {
                        case PreLogin: WritePreLogin(writer); break;
                        case Login7: DoLogin(reader, writer); break;
                        case SqlBatch:
                            SkipAllHeaders(reader);
                            RunSafely(writer, 0xFD, output => _engine.ExecuteBatch(Encoding.Unicode.GetString(message, (int)reader.BaseStream.Position, message.Length - (int)reader.BaseStream.Position), null, output));
                            break;
                        case Rpc: DoRpc(reader, writer); break;
                        case TransactionManager: DoTransaction(reader, writer); break;
                        // Unlike SQL Server, nothing is cancelled here: an attention is read only
                        // after the previous request has been fully answered, and it just gets a
                        // DONE with the attention flag.
                        case Attention: writer.Done(0xFD, DoneAttention, 0, 0); break;
                        default: throw new InvalidDataException("TDS message type " + type);
                    }
                    SendMessage(writer.ToArray());
                }
            }
            catch (Exception e)
            {
                // A failed connection ends alone; the server goes on with the others.
                if (!(e is IOException))
                    Console.Error.WriteLine(e.Message);
            }
            finally
            {
                _engine?.Dispose();
                _client.Close();
            }
        }

        bool ReadMessage(out byte type, out byte[] message)
        {
            var body = new MemoryStream();
            type = 0;
            message = null;
            while (true)
            {
                var header = ReadExactly(8);
                if (header == null)
                    return false;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var payload = ReadExactly(length - 8);
                if (payload == null)
                    return false;
                body.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            message = body.ToArray();
            return true;
        }

        byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        void SendMessage(byte[] data)
        {
            int chunk = _packetSize - 8;
            byte packetId = 1;
            for (int offset = 0; offset < data.Length || offset == 0; offset += chunk)
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                var packet = new byte[length + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
                if (last)
                    break;
            }
        }

        static void WritePreLogin(TokenWriter writer)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then the terminator.
            var options = new[] { (token: (byte)0, data: new byte[] { 11, 0, 0, 0, 0, 0 }), (token: (byte)1, data: new byte[] { 2 }), (token: (byte)2, data: new byte[] { 0 }), (token: (byte)3, data: new byte[4]), (token: (byte)4, data: new byte[] { 0 }) };
            int offset = options.Length * 5 + 1;
            foreach (var option in options)
            {
                writer.Byte(option.token);
                writer.BigEndianUShort(offset);
                writer.BigEndianUShort(option.data.Length);
                offset += option.data.Length;
            }
            writer.Byte(0xFF);
            foreach (var option in options)
                writer.Bytes(option.data);
        }

        void DoLogin(BinaryReader reader, TokenWriter writer)
        {
            var login = ((MemoryStream)reader.BaseStream).ToArray();
            _packetSize = BitConverter.ToInt32(login, 8);
            int databaseOffset = BitConverter.ToUInt16(login, 68), databaseLength = BitConverter.ToUInt16(login, 70);
            string database = databaseLength > 0 ? Encoding.Unicode.GetString(login, databaseOffset, databaseLength * 2) : "master";
            _engine = new SqlEngine(_connectionString);

            writer.EnvChange(1, writer.BVarChar(database), writer.BVarChar(""));
            writer.EnvChange(7, writer.BVarByte(TokenWriter.Collation), writer.BVarByte(new byte[0]));
            writer.EnvChange(4, writer.BVarChar(_packetSize.ToString(CultureInfo.InvariantCulture)), writer.BVarChar(""));
            var ack = new TokenWriter();
            ack.Byte(1);
            // The TDS version and server version are fixed, whatever the client sent, whereas SQL
            // Server reports its own version and may agree on a lower TDS version.
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.Bytes(ack.BVarChar("Microsoft SQL Server"));
            ack.Bytes(new byte[] { 11, 0, 0, 0 });
            writer.Byte(0xAD);
            writer.UShort(ack.Length);
            writer.Bytes(ack.ToArray());
            writer.Done(0xFD, 0, 0, 0);
        }

        static void SkipAllHeaders(BinaryReader reader)
        {
            int total = reader.ReadInt32();
            reader.BaseStream.Position += total - 4;
        }

        void DoRpc(BinaryReader reader, TokenWriter writer)
        {
            SkipAllHeaders(reader);
            int nameLength = reader.ReadUInt16();
            // Of the special procedure ids only sp_executesql is known here; others that SQL
            // Server accepts, such as sp_prepare, give a null name and fail below as a missing
            // procedure.
            string procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == ProcIdExecuteSql ? "sp_executesql" : null) : ReadUnicode(reader, nameLength);
            reader.ReadUInt16();
            var parameters = new List<KeyValuePair<string, object>>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = ReadUnicode(reader, reader.ReadByte());
                // Parameter status flags are skipped, so output parameters are never sent back,
                // whereas SQL Server returns them in RETURNVALUE tokens.
                reader.ReadByte();
                parameters.Add(new KeyValuePair<string, object>(name, ReadValue(reader)));
            }

            RunSafely(writer, 0xFE, output =>
            {
                if (string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                    _engine.ExecuteBatch((string)parameters[0].Value, parameters.Skip(2).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase), output);
                else if (!_engine.TryExecuteProcedure(procedure, parameters.ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase), output))
                    throw new InvalidOperationException("Could not find stored procedure '" + procedure + "'.");
            });
        }

        void DoTransaction(BinaryReader reader, TokenWriter writer)
        {
            SkipAllHeaders(reader);
            // Only begin, commit and rollback are handled, and the transaction name and isolation
            // level that follow the request type are not read; SQL Server also handles other
            // requests, such as save transaction.
            ushort request = reader.ReadUInt16();
            var descriptor = BitConverter.GetBytes(_transactionId);
            RunSafely(writer, 0xFD, output =>
            {
                if (request == 5)
                {
                    _engine.BeginTransaction();
                    writer.EnvChange(8, writer.BVarByte(BitConverter.GetBytes(++_transactionId)), writer.BVarByte(new byte[0]));
                }
                else if (request == 7)
                {
                    _engine.CommitTransaction();
                    writer.EnvChange(9, writer.BVarByte(new byte[0]), writer.BVarByte(descriptor));
                }
                else if (request == 8)
                {
                    _engine.RollbackTransaction();
                    writer.EnvChange(10, writer.BVarByte(new byte[0]), writer.BVarByte(descriptor));
                }
                else
                    throw new NotSupportedException("Transaction manager request " + request);
            });
        }

        /// <summary>
        /// Writes each statement's result with its DONE (DONEINPROC inside an RPC), then the final
        /// DONE or DONEPROC; an exception becomes an ERROR token and a DONE with the error flag.
        /// </summary>
        void RunSafely(TokenWriter writer, byte doneToken, Action<Action<StatementResult>> run)
        {
            byte statementDone = doneToken == 0xFE ? (byte)0xFF : (byte)0xFD;
            try
            {
                run(result =>
                {
                    if (result.IsQuery)
                    {
                        writer.Result(result);
                        writer.Done(statementDone, DoneMore | DoneCount, 0xC1, result.Rows.Count);
                    }
                    else if (result.RecordsAffected >= 0)
                        writer.Done(statementDone, DoneMore | DoneCount, 0xC3, result.RecordsAffected);
                });
                if (doneToken == 0xFE)
                {
                    // The return status is always 0 here, while SQL Server sends the value the
                    // procedure returned.
                    writer.Byte(0x79);
                    writer.Int(0);
                }
                writer.Done(doneToken, 0, 0, 0);
            }
            catch (Exception e)
            {
                var error = new TokenWriter();
                error.Int(50000);
                error.Byte(1);
                error.Byte(16);
                error.UsVarChar(e.Message);
                error.Bytes(error.BVarChar("standin"));
                error.Bytes(error.BVarChar(""));
                error.Int(1);
                writer.Byte(0xAA);
                writer.UShort(error.Length);
                writer.Bytes(error.ToArray());
                writer.Done(doneToken, DoneError, 0, 0);
            }
        }

        static string ReadUnicode(BinaryReader reader, int chars)
        {
            return Encoding.Unicode.GetString(reader.ReadBytes(chars * 2));
        }

        /// <summary>
        /// Reads a TYPE_INFO and the value after it, for the parameter types SqlClient sends.
        /// </summary>
        static object ReadValue(BinaryReader reader)
        {
            // Other parameter types that SQL Server accepts, such as date, time, money and xml,
            // throw here; because parameters are read before RunSafely, that closes the connection
            // instead of sending an ERROR token.
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                    {
                        reader.ReadByte();
                        int length = reader.ReadByte();
                        switch (length)
                        {
                            case 0: return null;
                            case 1: return (long)reader.ReadByte();
                            case 2: return (long)reader.ReadInt16();
                            case 4: return (long)reader.ReadInt32();
                            default: return reader.ReadInt64();
                        }
                    }
                case 0x68: // BITN
                    reader.ReadByte();
                    return reader.ReadByte() == 0 ? null : (object)(reader.ReadByte() != 0);
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    {
                        reader.ReadByte();
                        reader.ReadByte();
                        byte scale = reader.ReadByte();
                        int length = reader.ReadByte();
                        if (length == 0) return null;
                        bool positive = reader.ReadByte() == 1;
                        var bytes = reader.ReadBytes(length - 1).Concat(new byte[16]).Take(12).ToArray();
                        return new decimal(BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 8), !positive, scale);
                    }
                case 0x6D: // FLTN
                    {
                        reader.ReadByte();
                        int length = reader.ReadByte();
                        return length == 0 ? null : length == 4 ? (double)reader.ReadSingle() : (object)reader.ReadDouble();
                    }
                case 0x6F: // DATETIMN
                    {
                        reader.ReadByte();
                        int length = reader.ReadByte();
                        if (length == 0) return null;
                        if (length == 4)
                            return TokenWriter.SqlEpoch.AddDays(reader.ReadUInt16()).AddMinutes(reader.ReadUInt16());
                        return TokenWriter.SqlEpoch.AddDays(reader.ReadInt32()).AddMilliseconds(reader.ReadUInt32() * 10 / 3.0);
                    }
                case 0x2A: // DATETIME2N
                    {
                        byte scale = reader.ReadByte();
                        int length = reader.ReadByte();
                        if (length == 0) return null;
                        var time = reader.ReadBytes(length - 3).Concat(new byte[8]).Take(8).ToArray();
                        var date = reader.ReadBytes(3);
                        long ticks = BitConverter.ToInt64(time, 0) * (long)Math.Pow(10, 7 - scale);
                        return new DateTime(1, 1, 1).AddDays(date[0] | date[1] << 8 | date[2] << 16).AddTicks(ticks);
                    }
                case 0x24: // GUIDTYPE
                    {
                        reader.ReadByte();
                        int length = reader.ReadByte();
                        return length == 0 ? null : (object)new Guid(reader.ReadBytes(16));
                    }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // BIGVARCHAR
                case 0xAF: // BIGCHAR
                    {
                        int maxLength = reader.ReadUInt16();
                        reader.ReadBytes(5);
                        var encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.UTF8;
                        var bytes = maxLength == 0xFFFF ? ReadPlp(reader) : ReadShortLength(reader);
                        return bytes == null ? null : encoding.GetString(bytes);
                    }
                case 0xA5: // BIGVARBINARY
                case 0xAD: // BIGBINARY
                    return reader.ReadUInt16() == 0xFFFF ? ReadPlp(reader) : ReadShortLength(reader);
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2"));
            }
        }

        static byte[] ReadShortLength(BinaryReader reader)
        {
            int length = reader.ReadUInt16();
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
                return null;
            var data = new MemoryStream();
            for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
                data.Write(reader.ReadBytes(chunk), 0, chunk);
            return data.ToArray();
        }
    }
}
