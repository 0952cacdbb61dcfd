/*
 * Packs the joined arguments, or a fixed sample when there are none, with Secure_zip.Compress,
 * then prints the result, its DeCompress round trip and the input's GetMD5.
 */
using System;

namespace example
{
    class Program
    {
        static void Main(string[] args)
        {
            string text = args.Length > 0 ? string.Join(" ", args) : "进销存";
            string packed = Secure_zip.Secure_zip.Compress(text);
            Console.WriteLine("Compress:   " + packed);
            Console.WriteLine("DeCompress: " + Secure_zip.Secure_zip.DeCompress(packed));
            Console.WriteLine("GetMD5:     " + Secure_zip.Secure_zip.GetMD5(text));
        }
    }
}
