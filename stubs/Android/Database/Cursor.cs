// Stand-in for Android's Android.Database (Mono.Android): the cursor over a query's rows, and MatrixCursor,
// which holds its rows in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        void Close();
    }

    internal sealed class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private readonly List<string[]> _rows = new List<string[]>();
        private int _position = -1;

        internal MatrixCursor(params string[] columns)
        {
            _columns = columns;
        }

        internal void AddRow(params string[] values) => _rows.Add(values);

        /// <summary>The rows whose column holds the value.</summary>
        internal MatrixCursor Where(string column, string value)
        {
            var result = new MatrixCursor(_columns);
            int index = GetColumnIndex(column);
            result._rows.AddRange(_rows.Where(r => r[index] == value));
            return result;
        }

        public bool MoveToFirst() => Move(0);

        public bool MoveToNext() => Move(_position + 1);

        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

        public string GetString(int columnIndex) => _rows[_position][columnIndex];

        /// <summary>
        /// Text that isn't a number gives 0 in this stub, where Android's MatrixCursor throws a
        /// NumberFormatException.
        /// </summary>
        public int GetInt(int columnIndex) => int.TryParse(GetString(columnIndex), out var value) ? value : 0;

        public void Close() { }

        private bool Move(int position)
        {
            _position = Math.Min(position, _rows.Count);
            return _position < _rows.Count;
        }
    }
}
