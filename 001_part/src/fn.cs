/*
 * Static helpers used by the pages. Some read the current HTTP request: the client address, server
 * paths and image sizes. The others have no shared state: random-looking names, file extensions,
 * writing an amount as Chinese numerals with place units, and serial-number upkeep. Methods that
 * touch HttpContext.Current need a live request, while the rest are plain string or date logic.
 * For serial numbers, _检测流水号 reports from a stored date and a mode whether the counter's period
 * has ended, and _取得流水号 increments a counter and left-pads it with zeros to a fixed width.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.OleDb;
using System.Text;

namespace 进销存高级版
{
    public class fn
    {
        /// <summary>
        /// 获取当前IPAddress
        /// </summary>
        /// <returns></returns>
        public static string GetClientIP()
        {
            // The forwarded-for header is tried first, then REMOTE_ADDR, then UserHostAddress.
            // Each fallback runs only when the previous value is null or empty. The header value
            // is returned as sent, so it may hold more than one comma-separated address.
            string ip = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (ip == null || ip == string.Empty)
            {
                ip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }
            if (ip == null || ip == string.Empty)
            {
                ip = HttpContext.Current.Request.UserHostAddress;
            }
            return ip;
        }
        /// <summary>
        /// 生成随机文件名
        /// </summary>
        /// <returns></returns>
        public static string RndFilename()
        {
            Random rnd = new Random();
            // The timestamp uses hh, the 12-hour clock. Next(10, 99) has an exclusive upper bound,
            // so the suffix is always two digits from 10 to 98.
            string str = DateTime.Now.ToString("yyyyMMddhhmmss") + rnd.Next(10, 99);
            return str;
        }
        public static string shortRnd()
        {
            Random rnd = new Random();
            // Next's upper bound is exclusive, so the result is a four-digit string from 1000 to
            // 9998.
            string str = rnd.Next(1000, 9999).ToString();
            return str;
        }

        /// <summary>
        /// 获取文件扩展名方法
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string getFileExt(string filename)
        {
            string full_filename = filename;
            // Everything after the last dot is returned with a dot in front, so a.tar.gz gives
            // .gz. A name without any dot gives the whole name with a dot prefixed.
            string[] parts = full_filename.Split('.');
            return "." + parts[parts.Length - 1];
        }
        /// <summary>
        /// 获取绝对路径
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string getMapPath(string filename)
        {
            return HttpContext.Current.Server.MapPath(filename);
        }
        /// <summary>
        /// 获取图片的宽度
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static int getImageWidth(string filename)
        {
            try
            {
                // Any failure, such as a missing file or one that is not an image, is reported as
                // -1. The using block disposes the image, so the file is not left open after the
                // size is read.
                string full_filename = getMapPath(filename);
                using (System.Drawing.Image rs = System.Drawing.Image.FromFile(full_filename))
                {
                    return rs.Width;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// 获取图片的高度
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static int getImageHeight(string filename)
        {
            try
            {
                // Same steps as getImageWidth but reads Height; -1 again signals that the file
                // could not be read.
                string full_filename = getMapPath(filename);
                using (System.Drawing.Image rs = System.Drawing.Image.FromFile(full_filename))
                {
                    return rs.Height;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public static string _金额小写转大写(string money)
        {
            #region 金额吗小写转大写
            // The converted value is discarded; this call only throws for text that is not a
            // number, before any output is built. A leading minus is then stripped and the rest
            // converted recursively with 负 in front.
            Convert.ToDouble(money);
            if (money.StartsWith("-")) return "负" + _金额小写转大写(money.Substring(1));
            
                // HanDigiStr holds place units from the lowest upward, starting with the two
                // decimal places at indexes 0 and 1. HanDigit maps a digit 0–9 to its character.
                string[] HanDigiStr = new string[] { "分", "角", "元", "拾", "佰", "仟", "万", "拾", "佰", "仟", "亿", "拾", "佰", "仟", "兆", "拾", "佰", "仟" };
                string[] HanDigit = new string[] { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };
                string result = "";
                bool fg = false;
                // With a decimal point, the value is rounded to two places and the dot removed, so
                // every digit lines up with a unit from index 0. For example, 12.5 becomes 1250
                // and fg becomes true.
                if (money.IndexOf(".") != -1)
                {
                    money = Convert.ToDouble(money).ToString("0.00");
                    money = money.Remove(money.IndexOf("."), 1);
                    fg = true;
                }
                // i counts the places left, including the current digit. With fg, the digit at
                // place i takes HanDigiStr[i-1], so 1250 gives 壹拾贰元伍角零分. Without a dot there are
                // no decimal digits, so i+1 skips the two fractional units and 12 gives 壹拾贰元.
                // Zeros are written with their unit like any other digit. HanDigiStr has 18
                // entries, which limits input to 18 digits after dot removal, or 16 for an integer
                // string.
                for (int i = money.Length; i > 0; i--)
                {
                    int a = Convert.ToInt16(money[money.Length - i].ToString());
                    result += HanDigit[a];
                    if (fg)
                    {
                        result += HanDigiStr[i - 1];
                    }
                    else
                    {
                        result += HanDigiStr[i + 1];
                    }

                }
                return result;
          
            #endregion
        }

        /// <summary>
        /// 取得流水号
        /// </summary>
        /// <param name="_流水号格式">流水号长度的格式</param>
        /// <param name="_流水号">当前自增的流水号</param>
        /// <returns></returns>
        public static string _取得流水号(int _流水号格式, int _流水号)
        {
            #region 取得流水号
            // The counter is incremented before formatting, so the result is the next number:
            // width 5 and current 41 give 00042. When the number already has at least as many
            // digits as the width, cha is zero or negative, no zeros are added, and nothing is
            // cut.
            _流水号++;
            int length = _流水号.ToString().Length;
            StringBuilder sb = new StringBuilder();
            int cha = _流水号格式 - length;
            for (int i = 0; i < cha; i++)
            {
                sb.Append("0");
            }
            sb.Append(_流水号);
            return sb.ToString();
            #endregion
        }
        /// <summary>
        /// 检测是否应该对流水号清零
        /// </summary>
        /// <param name="_流水号日期"></param>
        /// <param name="_流水号清零方式"></param>
        /// <returns></returns>
        public static bool _检测流水号(DateTime _流水号日期, string _流水号清零方式)
        {
            #region 检测流水号
            bool be = false;
            DateTime now = DateTime.Now;
            // Returns true when the stored date falls in a different period from today. year
            // compares years only. month is true for any later current year, or a later month in
            // the same year. day compares the full yyyyMMdd date. Any other mode returns false.
            if (_流水号清零方式 == "year")
            {
                if (now.Year != _流水号日期.Year)
                {
                    be = true;
                }
            }
            else if (_流水号清零方式 == "month")
            {
                if (now.Year > _流水号日期.Year || (now.Year == _流水号日期.Year && _流水号日期.Month < now.Month))
                {
                    be = true;
                }
            }
            else if (_流水号清零方式 == "day")
            {
                if (_流水号日期.ToString("yyyyMMdd") != now.ToString("yyyyMMdd"))
                {
                    be = true;
                }
            }
            return be;
            #endregion

        }

    }
}
