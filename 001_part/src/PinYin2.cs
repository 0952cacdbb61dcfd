/*
 * Turns a string into the capital pinyin initials of its Chinese characters: each character is
 * encoded as GB2312, a two-byte code is looked up among the letter ranges of areacode, and any
 * other character, ASCII included, is copied through unchanged.
 */
using System.Text;

namespace 进销存高级版
{
    public class PinYin2
    {
        //GB2312一级汉字按拼音排序,每个字母的起始区位码(I、U、V无汉字),最后一项为一级汉字的结束
        private static readonly int[] areacode = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52698, 52698, 52980, 53689, 54481, 55290 };

        /// <summary>
        /// 取汉字拼音首字母(大写),其他字符原样保留
        /// </summary>
        public static string getpystring(string str)
        {
            if (str == null) return "";
            Encoding gb = Encoding.GetEncoding("gb2312");
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                char py = c;
                byte[] b = gb.GetBytes(c.ToString());
                if (b.Length == 2)
                {
                    // The two bytes form one code; a code in [areacode[i], areacode[i+1]) gives
                    // 'A'+i, and equal neighbouring entries make empty ranges that no code falls
                    // in.
                    int code = b[0] * 256 + b[1];
                    for (int i = 0; i < 26; i++)
                    {
                        if (code >= areacode[i] && code < areacode[i + 1]) { py = (char)('A' + i); break; }
                    }
                }
                sb.Append(py);
            }
            return sb.ToString();
        }
    }
}
