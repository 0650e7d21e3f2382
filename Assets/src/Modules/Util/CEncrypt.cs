/*
 * Hash helpers that turn strings or bytes into lowercase hexadecimal digests. They cover MD5 and
 * SHA-1 through the .NET providers, a Java-style string hash code, and CRC-32 through the nested
 * Crc32 HashAlgorithm. Crc32 builds a 256-entry lookup table for its polynomial and caches the
 * default polynomial's table in a static field. It folds bytes into a running register, which
 * HashFinal complements and writes out big-endian. CheckMD5 and CheckSH1 compare a freshly
 * computed digest with a given string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

public class CEncrypt
{
    /// <summary>
    /// Encodes the input as ASCII, so non-ASCII characters are replaced before hashing. Such input
    /// therefore gives a different digest from Md5Sum(string), which uses UTF-8. The result is 32
    /// lowercase hex characters.
    /// </summary>
    public static string CalculateMD5Hash(string input)
    {
        MD5 md5 = MD5.Create();
        byte[] inputBytes = Encoding.ASCII.GetBytes(input);
        byte[] hash = md5.ComputeHash(inputBytes);

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        return sb.ToString();
    }
    //============================================================
    //                          MD5CryptoServiceProvider
    //============================================================
    public static string Md5Sum(string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Convert.ToString with base 16 gives lowercase digits without a leading zero, so
            // PadLeft keeps each byte at two characters; for example, 0x0a becomes 0a.
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
        // The 16 digest bytes already make 32 characters, so this padding does not change the
        // result.
        return hashString.PadLeft(32, '0');
    }

    public static string Md5Sum(byte[] bytes)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
        return hashString.PadLeft(32, '0');
    }

    /// <summary>
    /// Despite its name, this computes SHA-1 and returns 40 hex characters, so the padding to 32
    /// never applies.
    /// </summary>
    public static string Md5SumSHA1(string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        System.Security.Cryptography.SHA1CryptoServiceProvider md5 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
        return hashString.PadLeft(32, '0');
    }

    /// <summary>
    /// 校验md5值是否有效
    /// </summary>
    /// <param name="value"></param>
    /// <param name="md5Str"></param>
    /// <returns></returns>
    public static bool CheckMD5(string value, string md5Str)
    {
        // The string comparison is ordinal and case-sensitive, so md5Str must be lowercase hex to
        // match.
        if (Md5Sum(value) == md5Str)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public static bool CheckSH1(string value, string sh1Str)
    {
        if (Md5SumSHA1(value) == sh1Str)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// java.lang.String.hashCode 实现方法
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static int TOSum(string value)
    {
        // Computes s[0]*31^(n-1) + ... + s[n-1], as Java's String.hashCode does. For ab that is
        // 31*97+98 = 3105, and an empty string gives 0. In an unchecked context, long strings wrap
        // around int just as in Java.
        int sum = 0;

        int length = value.Length;

        for (int i = 0; i < length; i++)
        {
            sum = 31 * sum + value[i];
        }
        return sum;
    }

    /// <summary>
    /// Crc32Sum
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static string Crc32Sum(byte[] bytes)
    {
        // Yields 8 lowercase hex characters with the most significant byte first, because
        // HashFinal writes the CRC big-endian.
        Crc32 hasher = new Crc32();
        string sum = string.Empty;
        foreach (var b in hasher.ComputeHash(bytes))
        {
            sum += b.ToString("x2").ToLower();
        }
        return sum;
    }

    //============================================================
    //                          Crc32
    //============================================================
    #region class Crc32

    /// <summary>
    /// Crc32 计算类
    /// </summary>
    public sealed class Crc32 : HashAlgorithm
    {
        /// <summary>
        /// 默认的计算参数
        /// </summary>
        public const uint DefaultPolynomial = 0xedb88320;

        /// <summary>
        /// 默认的Seed值
        /// </summary>
        public const uint DefaultSeed = 0xffffffff;

        /// <summary>
        /// seed is kept so that Initialize can restore the running register hash. table belongs to
        /// each instance, while defaultTable is shared by every instance that uses
        /// DefaultPolynomial.
        /// </summary>
        private readonly uint seed;
        private readonly uint[] table;
        private static uint[] defaultTable;
        private uint hash;

        // Constructors
        // ------------
        /// <summary>
        /// 构造函数
        /// </summary>
        public Crc32()
            : this(DefaultPolynomial, DefaultSeed)  // 调用下面的构造函数
        { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="polynomial">计算参数</param>
        /// <param name="seed">Seed</param>
        public Crc32(uint polynomial, uint seed)
        {
            // The table must exist before any HashCore call. hash starts at the seed, so an
            // instance can hash without calling Initialize first.
            table = InitializeTable(polynomial);
            this.seed = hash = seed;
        }
        // 初始化
        public override void Initialize()
        {
            hash = seed;
        }
        // 核心计算代码
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // May run several times for one digest. Each call continues from the current register,
            // so feeding chunks gives the same CRC as one whole buffer.
            hash = CalculateHash(table, hash, array, ibStart, cbSize);
        }
        // 终止计算，返回计算的结果
        protected override byte[] HashFinal()
        {
            // The register is complemented before output, the same way the static Compute methods
            // do it.
            var hashBuffer = UInt32ToBigEndianBytes(~hash);
            this.HashValue = hashBuffer;
            return hashBuffer;
        }

        public override int HashSize
        {
            get
            {
                return 32;
            }
        }

        // Static Methods
        // --------------

        /// <summary>
        /// 静态方法，用默认的计算参数计算数据流的crc32
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static uint Compute(byte[] buffer)
        {
            return Compute(DefaultSeed, buffer);
        }

        /// <summary>
        /// 静态方法，用默认的计算参数计算数据流的crc32
        /// </summary>
        /// <param name="seed"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static uint Compute(uint seed, byte[] buffer)
        {
            return Compute(DefaultPolynomial, seed, buffer);
        }

        /// <summary>
        /// 静态方法，用默认的计算参数计算数据流的crc32
        /// </summary>
        /// <param name="polynomial"></param>
        /// <param name="seed"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static uint Compute(uint polynomial, uint seed, byte[] buffer)
        {
            // Builds or fetches the table on every call and complements the final register as
            // HashFinal does; the seed enters uncomplemented.
            return ~CalculateHash(InitializeTable(polynomial), seed, buffer, 0, buffer.Length);
        }

        // 计算table
        private static uint[] InitializeTable(uint polynomial)
        {
            // Only the default polynomial's table is cached; any other polynomial rebuilds its
            // table on every call.
            if (polynomial == DefaultPolynomial && defaultTable != null)
            {
                return defaultTable;
            }

            var createTable = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                // Each entry is its index shifted right eight times, with the polynomial XORed in
                // whenever the bit shifted out is 1. This gives the reflected,
                // least-significant-bit-first table.
                var entry = (uint)i;
                for (int j = 0; j < 8; j++)
                {
                    if ((entry & 1) == 1)
                    {
                        entry = (entry >> 1) ^ polynomial;
                    }
                    else
                    {
                        entry = entry >> 1;
                    }
                }
                createTable[i] = entry;
            }

            if (polynomial == DefaultPolynomial)
            {
                defaultTable = createTable;
            }

            return createTable;
        }
        // 真正的计算方法
        private static uint CalculateHash(uint[] table, uint seed, IList<byte> buffer, int start, int size)
        {
            var crc = seed;
            for (int i = start; i < start + size; i++)
            {
                // & binds tighter than ^, so the index is buffer[i] ^ (crc & 0xff), which always
                // lies between 0 and 255. The register then shifts out the byte it just used.
                crc = (crc >> 8) ^ table[buffer[i] ^ crc & 0xff];
            }
            return crc;
        }

        private static byte[] UInt32ToBigEndianBytes(uint uint32)
        {
            // BitConverter follows the machine's byte order, so on little-endian machines the
            // bytes are reversed to put the high byte first.
            var result = BitConverter.GetBytes(uint32);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(result);
            }
            return result;
        }
    }
    #endregion
}
