// Part of the SQL Server stand-in: writes TDS tokens (little-endian) into one reply message.
// Result columns take their TDS type from the column's declared SQL type, or else from its values.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Builds one reply message token by token in a memory buffer; Result picks a column type for
    /// each result column and uses it both for COLMETADATA and for every row value. Unlike SQL
    /// Server, which sends each column's real type, only a few types are used: strings of any kind
    /// go as nvarchar(max), MONEY as DECIMAL, REAL as 8-byte FLOAT, and DATE and DATETIME2 as
    /// DATETIME with its 1/300-second steps. Every column also carries user type 0, the nullable
    /// flag and one fixed collation.
    /// </summary>
    class TokenWriter
    {
        internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        internal static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
        readonly MemoryStream _data = new MemoryStream();

        public int Length => (int)_data.Length;

        public byte[] ToArray() => _data.ToArray();

        public void Byte(byte value) => _data.WriteByte(value);

        public void Bytes(byte[] value) => _data.Write(value, 0, value.Length);

        public void UShort(int value) => Bytes(BitConverter.GetBytes((ushort)value));

        public void BigEndianUShort(int value) { Byte((byte)(value >> 8)); Byte((byte)value); }

        public void Int(int value) => Bytes(BitConverter.GetBytes(value));

        public void UsVarChar(string value) { UShort(value.Length); Bytes(Encoding.Unicode.GetBytes(value)); }

        public byte[] BVarChar(string value) => new[] { (byte)value.Length }.Concat(Encoding.Unicode.GetBytes(value)).ToArray();

        public byte[] BVarByte(byte[] value) => new[] { (byte)value.Length }.Concat(value).ToArray();

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(1 + newValue.Length + oldValue.Length);
            Byte(type);
            Bytes(newValue);
            Bytes(oldValue);
        }

        public void Done(byte token, int status, int command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Bytes(BitConverter.GetBytes(count));
        }

        /// <summary>
        /// COLMETADATA and one ROW per row.
        /// </summary>
        public void Result(StatementResult result)
        {
            var types = result.DeclaredTypes.Select((declared, i) => ColumnType.From(declared, result.Rows.Select(r => r[i]))).ToList();
            Byte(0x81);
            UShort(types.Count);
            for (int i = 0; i < types.Count; i++)
            {
                Int(0);
                UShort(0x0001);
                types[i].WriteTypeInfo(this);
                Bytes(BVarChar(result.Names[i]));
            }
            foreach (var row in result.Rows)
            {
                Byte(0xD1);
                for (int i = 0; i < types.Count; i++)
                    types[i].WriteValue(this, row[i]);
            }
        }

        /// <summary>
        /// One result column's TDS type: INTN, BITN, DECIMALN, FLTN, DATETIMN, or nvarchar(max) and
        /// varbinary(max) sent as partially length-prefixed data.
        /// </summary>
        class ColumnType
        {
            byte _type;
            byte _length;
            byte _precision;
            byte _scale;

            public static ColumnType From(string declared, System.Collections.Generic.IEnumerable<object> values)
            {
                declared = (declared ?? "").ToUpperInvariant();
                var first = values.FirstOrDefault(v => v != null);
                if (declared.StartsWith("BIGINT")) return new ColumnType { _type = 0x26, _length = 8 };
                if (declared.StartsWith("SMALLINT")) return new ColumnType { _type = 0x26, _length = 2 };
                if (declared.StartsWith("TINYINT")) return new ColumnType { _type = 0x26, _length = 1 };
                if (declared.StartsWith("INT")) return new ColumnType { _type = 0x26, _length = 4 };
                if (declared.StartsWith("BIT")) return new ColumnType { _type = 0x68, _length = 1 };
                var number = Regex.Match(declared, @"^(DECIMAL|NUMERIC|MONEY)(?:\s*\(\s*(\d+)\s*(?:,\s*(\d+))?\s*\))?");
                if (number.Success)
                {
                    byte precision = (byte)(number.Groups[2].Success ? int.Parse(number.Groups[2].Value) : 18);
                    byte scale = (byte)(number.Groups[3].Success ? int.Parse(number.Groups[3].Value) : declared.StartsWith("MONEY") ? 4 : 0);
                    return new ColumnType { _type = 0x6A, _length = 17, _precision = precision, _scale = scale };
                }
                if (Regex.IsMatch(declared, "^(FLOAT|REAL|DOUBLE)")) return new ColumnType { _type = 0x6D, _length = 8 };
                if (declared.StartsWith("DATE") || declared.StartsWith("SMALLDATETIME")) return new ColumnType { _type = 0x6F, _length = 8 };
                if (Regex.IsMatch(declared, "^(VARBINARY|BINARY|BLOB|IMAGE)")) return new ColumnType { _type = 0xA5 };
                if (declared.Length == 0 && (first is long || first is int))
                    return new ColumnType { _type = 0x26, _length = (byte)(values.All(v => v == null || Convert.ToInt64(v) == (int)Convert.ToInt64(v)) ? 4 : 8) };
                if (declared.Length == 0 && first is double) return new ColumnType { _type = 0x6D, _length = 8 };
                if (declared.Length == 0 && first is byte[]) return new ColumnType { _type = 0xA5 };
                return new ColumnType { _type = 0xE7 };
            }

            public void WriteTypeInfo(TokenWriter writer)
            {
                writer.Byte(_type);
                if (_type == 0xE7 || _type == 0xA5)
                {
                    writer.UShort(0xFFFF);
                    if (_type == 0xE7)
                        writer.Bytes(Collation);
                    return;
                }
                writer.Byte(_length);
                if (_type == 0x6A)
                {
                    writer.Byte(_precision);
                    writer.Byte(_scale);
                }
            }

            public void WriteValue(TokenWriter writer, object value)
            {
                if (_type == 0xE7 || _type == 0xA5)
                {
                    if (value == null)
                    {
                        writer.Bytes(BitConverter.GetBytes(ulong.MaxValue));
                        return;
                    }
                    var bytes = _type == 0xA5 ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    writer.Bytes(BitConverter.GetBytes((ulong)bytes.Length));
                    if (bytes.Length > 0)
                    {
                        writer.Int(bytes.Length);
                        writer.Bytes(bytes);
                    }
                    writer.Int(0);
                    return;
                }
                if (value == null)
                {
                    writer.Byte(0);
                    return;
                }
                writer.Byte(_length);
                switch (_type)
                {
                    case 0x26:
                        long integer = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                        writer.Bytes(BitConverter.GetBytes(integer).Take(_length).ToArray());
                        break;
                    case 0x68:
                        writer.Byte((byte)(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0));
                        break;
                    case 0x6D:
                        writer.Bytes(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                        break;
                    case 0x6F:
                        var time = value is DateTime t ? t : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        writer.Int((time.Date - SqlEpoch).Days);
                        writer.Bytes(BitConverter.GetBytes((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3)));
                        break;
                    case 0x6A:
                        decimal number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                        decimal scaled = Math.Round(Math.Abs(number) * (decimal)Math.Pow(10, _scale));
                        int[] bits = decimal.GetBits(scaled);
                        writer.Byte((byte)(number < 0 ? 0 : 1));
                        writer.Int(bits[0]);
                        writer.Int(bits[1]);
                        writer.Int(bits[2]);
                        writer.Int(0);
                        break;
                }
            }
        }
    }
}
