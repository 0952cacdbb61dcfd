/*
 * Makes captcha codes and their pictures: CreateVerifyCode draws random characters from an
 * alphabet chosen by type, and CreateImage paints a given code on a white bitmap with grey lines,
 * grey noise pixels and randomly coloured, slightly shifted letters, sized from FontSize and
 * Padding.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace 进销存高级版
{
    /// <summary>
    /// 验证码生成类
    /// </summary>
    public class VryImgGen
    {
        /// <summary>
        /// One Random is shared by all instances and threads, so every use of it is inside lock
        /// (rnd), because Random is not thread-safe.
        /// </summary>
        private static readonly Random rnd = new Random();
        private static readonly Color[] colors = { Color.Black, Color.Red, Color.DarkBlue, Color.Green, Color.Brown, Color.DarkCyan, Color.Purple };
        //字符的大小(像素)
        public int FontSize = 12;
        //图片四周的边距
        public int Padding = 1;

        /// <summary>
        /// 生成验证码字符串
        /// </summary>
        /// <param name="length">长度</param>
        /// <param name="type">0数字和字母,1纯数字,2纯字母</param>
        public string CreateVerifyCode(int length, int type)
        {
            //去掉容易看错的0、O、1、I、L
            string chars = type == 1 ? "0123456789" : type == 2 ? "ABCDEFGHJKMNPQRSTUVWXYZ" : "23456789ABCDEFGHJKMNPQRSTUVWXYZ";
            // Any type other than 1 or 2 uses the mixed alphabet; a length of 0 gives an empty
            // string.
            char[] code = new char[length];
            lock (rnd)
            {
                for (int i = 0; i < length; i++) code[i] = chars[rnd.Next(chars.Length)];
            }
            return new string(code);
        }

        /// <summary>
        /// 生成验证码图片
        /// </summary>
        public Bitmap CreateImage(string code)
        {
            // For a 4-character code with FontSize 12 and Padding 1: w = 48 + 2 + 4 = 54 and h =
            // 18 + 2 = 20.
            int w = code.Length * FontSize + Padding * 2 + 4, h = FontSize * 3 / 2 + Padding * 2;
            Bitmap image = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                lock (rnd)
                {
                    //干扰线和噪点
                    for (int i = 0; i < 6; i++)
                        using (Pen p = new Pen(Color.LightGray)) g.DrawLine(p, rnd.Next(w), rnd.Next(h), rnd.Next(w), rnd.Next(h));
                    // One noise pixel per 20 pixels of area, so 54 for the 54×20 example.
                    for (int i = 0; i < w * h / 20; i++) image.SetPixel(rnd.Next(w), rnd.Next(h), Color.LightGray);
                    for (int i = 0; i < code.Length; i++)
                    {
                        // Each character gets its own FontSize-wide slot and a vertical jitter of
                        // 0 to FontSize/4 pixels, which is 0 to 3 at size 12.
                        using (Brush b = new SolidBrush(colors[rnd.Next(colors.Length)]))
                            g.DrawString(code[i].ToString(), font, b, Padding + 2 + i * FontSize, Padding + rnd.Next(FontSize / 4 + 1));
                    }
                }
                g.DrawRectangle(Pens.Gray, 0, 0, w - 1, h - 1);
            }
            // The caller owns the returned Bitmap and must dispose it.
            return image;
        }
    }
}
