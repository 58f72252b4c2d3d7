// Stand-in for the LumenWorks CSV reader (LumenWorks.Framework.IO.Csv.CsvReader), which is not served
// to this project. It parses comma-separated text with quoted fields (a doubled quote inside quotes is
// one quote), takes the first record as the headers when asked, and serves the records as an
// IDataReader of strings, which is what DataTable.Load reads.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    public class CsvReader : IDataReader
    {
        private readonly TextReader _reader;
        private readonly string[] _headers;
        private readonly List<string[]> _records = new List<string[]>();
        private int _current = -1;
        private bool _closed;

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            _reader = reader;
            // The whole text is parsed here, in the constructor. LumenWorks instead parses record
            // by record as Read advances.
            Parse(reader.ReadToEnd());
            int fields = _records.Count > 0 ? _records[0].Length : 0;
            if (hasHeaders && _records.Count > 0)
            {
                _headers = _records[0];
                _records.RemoveAt(0);
            }
            else
            {
                _headers = new string[fields];
                for (int i = 0; i < fields; i++)
                    _headers[i] = "Column" + i;
            }
        }

        private void Parse(string text)
        {
            List<string> record = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        field.Append(text[++i]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    record.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    EndRecord(record, field);
                    record = new List<string>();
                }
                else
                    field.Append(c);
            }
            EndRecord(record, field);
        }

        private void EndRecord(List<string> record, StringBuilder field)
        {
            if (record.Count == 0 && field.Length == 0) return;
            record.Add(field.ToString());
            field.Clear();
            _records.Add(record.ToArray());
        }

        public int FieldCount
        {
            get { return _headers.Length; }
        }

        public object this[int i]
        {
            get { return GetValue(i); }
        }

        public object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public int Depth
        {
            get { return 0; }
        }

        public bool IsClosed
        {
            get { return _closed; }
        }

        public int RecordsAffected
        {
            get { return -1; }
        }

        public bool Read()
        {
            return ++_current < _records.Count;
        }

        public bool NextResult()
        {
            return false;
        }

        public void Close()
        {
            _closed = true;
        }

        public void Dispose()
        {
            Close();
            _reader.Dispose();
        }

        public string GetName(int i)
        {
            return _headers[i];
        }

        public int GetOrdinal(string name)
        {
            return Array.IndexOf(_headers, name);
        }

        public Type GetFieldType(int i)
        {
            return typeof(string);
        }

        public string GetDataTypeName(int i)
        {
            return "String";
        }

        /// <summary>
        /// A missing trailing field reads as an empty string.
        /// </summary>
        public object GetValue(int i)
        {
            string[] record = _records[_current];
            // LumenWorks throws MissingFieldCsvException by default for a short record. This stub
            // gives the empty string instead.
            return i < record.Length ? record[i] : "";
        }

        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public string GetString(int i)
        {
            return (string)GetValue(i);
        }

        public bool IsDBNull(int i)
        {
            return false;
        }

        /// <summary>
        /// No schema: DataTable.Load then takes the columns from the field names and types.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            return null;
        }

        public bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public char GetChar(int i) { return Convert.ToChar(GetValue(i)); }
        public DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i)); }
        public decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i)); }
        public double GetDouble(int i) { return Convert.ToDouble(GetValue(i)); }
        public float GetFloat(int i) { return Convert.ToSingle(GetValue(i)); }
        public Guid GetGuid(int i) { return Guid.Parse(GetString(i)); }
        public short GetInt16(int i) { return Convert.ToInt16(GetValue(i)); }
        public int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public long GetInt64(int i) { return Convert.ToInt64(GetValue(i)); }
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { throw new NotSupportedException(); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { throw new NotSupportedException(); }
        public IDataReader GetData(int i) { throw new NotSupportedException(); }
    }
}
