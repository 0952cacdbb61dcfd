using System.Text;

namespace Cassini {
    /// <summary>
    /// A slice of a byte buffer (one line of a request), turned into text only when asked.
    /// </summary>
    internal class ByteString {
        private readonly byte [] _bytes;
        private readonly int _offset;
        private readonly int _length;

        public ByteString(byte [] bytes, int offset, int length) {
            _bytes = bytes;
            _offset = offset;
            _length = length;
        }

        public int Length {
            get {return _length;}
        }

        public bool IsEmpty {
            get {return _length == 0;}
        }

        // Request lines and headers are read as UTF-8, which covers plain ASCII and unescaped Chinese.
        public string GetString() {
            return Encoding.UTF8.GetString(_bytes, _offset, _length);
        }
    }
}
