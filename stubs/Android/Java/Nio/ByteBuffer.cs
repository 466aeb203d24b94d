// Stand-in for Android's Java.Nio.ByteBuffer and ByteOrder (Mono.Android): reads over a byte array.
using System;

namespace Java.Nio
{
    public sealed class ByteOrder : Java.Lang.Object
    {
        private ByteOrder()
        {
        }

        internal static readonly ByteOrder Big = new ByteOrder();

        public static ByteOrder LittleEndian { get; } = new ByteOrder();
    }

    public class ByteBuffer : Java.Lang.Object
    {
        private readonly byte[] _array;
        private int _position;
        private ByteOrder _order = ByteOrder.Big;

        private ByteBuffer(byte[] array, int position)
        {
            _array = array;
            _position = position;
        }

        public static ByteBuffer Wrap(byte[] array, int offset, int length)
        {
            if (offset < 0 || length < 0 || offset + length > array.Length)
            {
                throw new Java.Lang.IndexOutOfBoundsException($"offset {offset}, length {length}, array {array.Length}");
            }
            return new ByteBuffer(array, offset);
        }

        public ByteBuffer Order(ByteOrder order)
        {
            _order = order;
            return this;
        }

        /// <summary>The next 8 bytes as a long, in the buffer's byte order.</summary>
        public long Long
        {
            get
            {
                var bytes = new byte[8];
                // No check against the wrapped length here; Java throws BufferUnderflowException
                // when fewer than eight bytes remain.
                Array.Copy(_array, _position, bytes, 0, 8);
                _position += 8;
                if (_order == ByteOrder.Big)
                {
                    Array.Reverse(bytes);
                }
                return BitConverter.ToInt64(bytes, 0);
            }
        }
    }
}
