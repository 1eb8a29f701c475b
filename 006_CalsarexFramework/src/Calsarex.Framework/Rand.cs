/*
 * Singleton that builds random strings of digits, or of letters and digits, from one shared Random
 * instance. Number and Str both delegate to Build, which picks each character uniformly from the
 * given alphabet while holding a lock on that Random.
 */
using System;
using System.Text;
using System.Threading;

namespace Calsarex.Framework
{
    /// <summary>
    /// 随机字符串
    /// </summary>
    public sealed class Rand
    {
        private static Rand _object;
        /// <summary>
        /// Created once together with the singleton, so all callers draw from the same sequence
        /// instead of seeding new generators.
        /// </summary>
        private readonly Random _random = new Random();

        private Rand()
        {
        }

        public static Rand Instance
        {
            get
            {
                lock (typeof(Rand))
                {
                    return _object ?? (_object = new Rand());
                }
            }
        }

        /// <summary>
        /// 随机数字串
        /// </summary>
        /// <param name="length">长度</param>
        /// <param name="sleep">是否先停 1 毫秒再取（连续调用时错开）</param>
        public string Number(int length, bool sleep = false)
        {
            if (sleep) Thread.Sleep(1);
            return Build(length, "0123456789");
        }

        /// <summary>
        /// 随机字母数字串
        /// </summary>
        public string Str(int length)
        {
            return Build(length, "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ");
        }

        private string Build(int length, string chars)
        {
            var sb = new StringBuilder(length);
            // Random instances are not thread-safe, so concurrent callers are serialized for the
            // whole draw.
            lock (_random)
            {
                // Example: length 4 with the digit alphabet draws four indexes in the range 0 to
                // 9. Length 0 returns "", and a negative length throws earlier, in the
                // StringBuilder constructor.
                for (int i = 0; i < length; i++) sb.Append(chars[_random.Next(chars.Length)]);
            }
            return sb.ToString();
        }
    }
}
