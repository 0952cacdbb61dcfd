/*
 * Splits a byte array into lines, one line per call. A read position is kept between calls and
 * moves past each line end.
 */
using System.Security.Principal;
using System.Runtime.Remoting;

namespace Cassini {
    internal class ByteParser {
        private byte [] _bytes;
        private int _pos;

        public ByteParser(byte [] bytes){
            _bytes = bytes;
            _pos = 0;
        }

        // Move past the \n or \r\n. Return null if end of data.
        public ByteString ReadLine() {
            ByteString bs = null;
            for (int i = _pos; i < _bytes.Length; i++) {
                if (_bytes[i] == (byte) '\n') {
                    int n = i - _pos;
                    // A \r is dropped only when it sits right before the \n and inside the current
                    // line. For the bytes "ab\r\n", n goes from 3 to 2.
                    if (n > 0 && _bytes[i-1] == (byte) '\r')
                        n--;
                    bs = new ByteString(_bytes, _pos, n);
                    _pos = i + 1;
                    return bs;
                }
            }

            // Trailing bytes with no newline become a final line. After that, _pos is at the end
            // and later calls return null.
            if (_pos < _bytes.Length)
                bs = new ByteString(_bytes, _pos, _bytes.Length - _pos);

            _pos = _bytes.Length;
            return bs;
        }

        public int CurrentOffset {
            // The count of bytes consumed so far, line ends included.
            get {return _pos;}
        }
    }
}
