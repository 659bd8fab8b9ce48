/*
 * Runs as a helper process that chooses a licence operation by the number of command-line
 * arguments, DES-decrypts each argument, calls the matching PasCheckLibary function and writes the
 * outcome to commandline.txt beside the executable. Three arguments run online activation, four
 * run offline activation, two fetch encrypted licence information, one runs an online check, and
 * any other count dumps the stored activation details. Each argument-driven branch writes one
 * encrypted line starting with activeHeader. DesEncrypt and DesDecrypt share the static key, so
 * whatever builds the arguments and reads the file must use the same key and scheme.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace MovieMaker.PasCheck
{
    /// <summary>错误码。</summary>
    public enum ERROR_CODE_ENUM
    {
        /// <summary>没有错误发生。</summary>
        ERROR_NO = 0,
        /// <summary>许可证格式无效。</summary>
        ERROR_INVALID_LICENSE_CODE = 1,
        /// <summary>网络不可用。</summary>
        ERROR_NETWORK_NOT_AVAILABLE = 2,
        /// <summary>服务器不响应。</summary>
        ERROR_SERVER_NOT_RESPONDING = 3,
        /// <summary>收到的数据格式无效。</summary>
        ERROR_HTTP_DATA = 4,
        /// <summary>激活码无效。</summary>
        ERROR_ACTIVATION_CODE_INVALID = 5,
        /// <summary>加载配置文件失败。</summary>
        ERROR_LOAD_CONFIG = 6,
        /// <summary>配置文件内容无效。</summary>
        ERROR_CONFIG_INVALID = 7,
        /// <summary>查询机器码失败。</summary>
        ERROR_QUERY_MACHINECODE = 8,
        /// <summary>产品过期。</summary>
        ERROR_PRODUCT_OUT_OF_DATE = 9,

        /// <summary>使用签名校验许可证时校验失败。</summary>
        ERROR_LICENSE_VERIFY_FAILURE = 100,
        /// <summary>许可证被禁用。</summary>
        ERROR_LICENSE_DISABLED = 101,
        /// <summary>许可证过期。</summary>
        ERROR_LICENSE_OUT_OF_DATE = 102,
        /// <summary>与许可证绑定的机器无效。</summary>
        ERROR_LICENSE_OUT_OF_BIND = 103,
        /// <summary>版本码无效。</summary>
        ERROR_INVALID_VERSION_CODE = 104,
        /// <summary>不匹配的升级类型。</summary>
        ERROR_INVALID_UPGRADING_TYPE = 105,
        /// <summary>许可证需要升级后才能更新。</summary>
        ERROR_LICENSE_NEED_UPGRADING = 106,
        /// <summary>产品版本过低。</summary>
        ERROR_PRODUCT_VERSION_TOO_OLD = 107,
        /// <summary>未绑定任何激活码。</summary>
        ERROR_ACTIVATION_STATE_UNBIND = 170,

        /// <summary>参数无效。</summary>
        ERROR_INVALID_PARAM = 200,
        /// <summary>加密数据失败。</summary>
        ERROR_FAILED_TO_ENCRYPT_DATA = 600,
        /// <summary>解密数据失败。</summary>
        ERROR_FAILED_TO_DENCRYPT_DATA = 601,
        /// <summary>服务器异常。</summary>
        ERROR_SERVER_ERROR = 700,
        /// <summary>加载密钥失败。</summary>
        ERROR_FAILED_TO_LOAD_KEY_FILE_INFO = 900,
        /// <summary>获取密钥信息失败。</summary>
        ERROR_FAILED_TO_GET_LICENSE_KEY_INFO = 901,
        /// <summary>解析加密JSON失败。</summary>
        ERROR_FAILED_TO_DECODE_ENCRYPTED_JSON = 902,

        /// <summary>无效的返回值。</summary>
        ERROR_UNKNOWN = -1
    }

    /// <summary>
    /// Filled by PasCheckLibary.getActivateInfo through a ref parameter; sequential layout with
    /// ANSI strings marshalled as char pointers means field order and count must match what the
    /// native side writes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ActivateInfo
    {
        /// <summary>与许可证绑定的激活码。</summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string activationCode;
        /// <summary>当前日期。</summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string curretnDate;
        /// <summary>许可证码。</summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string licenseCode;
        /// <summary>机器码。</summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string machineCode;
        /// <summary>产品名。</summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string product;
        /// <summary>许可证的可用时长。</summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string usableDate;
        /// <summary>产品大版本号。</summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string versionIndex;
        /// <summary>产品小版本号。</summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string versionNumber;
    }

    class Program
    {
        /// <summary>
        /// Only the first 8 characters are used, giving the 8 bytes DES needs as both key and IV;
        /// changing it breaks decoding by the program that exchanges data with this one.
        /// </summary>
        static string key = "SolreVio";
        const string activeHeader = "activeResult:";
        static void Main(string[] args)
        {
            // Points the working directory at the executable's folder so relative paths used later
            // resolve there rather than in the caller's directory.
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Every branch overwrites this file with WriteAllLines, so it holds only the latest
            // result.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "commandline.txt");

            int errorCode;
            if (args != null && args.Length == 3)
            {
                string machineCode = DesDecrypt(args[0]);
                string licenseCode = DesDecrypt(args[1]);
                string versionIndexString = DesDecrypt(args[2]);
                // TryParse sets its out value to 0 on failure, so this -1 never survives: "3"
                // yields 3, while "abc" yields 0.
                int versionIndex = -1;
                int.TryParse(versionIndexString, out versionIndex);
                errorCode = PasCheckLibary.activeV2(machineCode, licenseCode, versionIndex);
                // An errorCode of 5 gives "activeResult:5", which is encrypted before it is
                // written.
                string activeResult = string.Format("{0}{1}", activeHeader, errorCode);
                File.WriteAllLines(path, new[] { DesEncrypt(activeResult) });
                return;
            }

            if (args != null && args.Length == 2)
            {
                string machineCode = DesDecrypt(args[0]);
                string heads = DesDecrypt(args[1]);
                // The returned information is appended to the header as-is, not as a numeric code.
                string licenseInfo = PasCheckLibary.getEncryptedLicenseInformation(machineCode, heads);
                string activeResult = activeHeader + licenseInfo;
                File.WriteAllLines(path, new[] { DesEncrypt(activeResult) });
                return;
            }


            if (args != null && args.Length == 4)
            {
                string machineCode = DesDecrypt(args[0]);
                string licenseCode = DesDecrypt(args[1]);
                string versionIndexString = DesDecrypt(args[2]);
                int versionIndex = -1;
                int.TryParse(versionIndexString, out versionIndex);
                // Same decoding as the three-argument branch, but calls the offline activation.
                errorCode = PasCheckLibary.activeOfflineV2(machineCode, licenseCode, versionIndex);
                string activeResult = string.Format("{0}{1}", activeHeader, errorCode);
                File.WriteAllLines(path, new[] { DesEncrypt(activeResult) });
                return;
            }

            if (args != null && args.Length == 1)
            {
                // The single argument is decrypted inline and passed as the only input.
                errorCode = PasCheckLibary.checkingOnline(DesDecrypt(args[0]));
                string activeResult = string.Format("{0}{1}", activeHeader, errorCode);
                File.WriteAllLines(path, new[] { DesEncrypt(activeResult) });
                return;
            }

            // Reached for zero arguments or any unmatched count; writes nine separately encrypted
            // lines without activeHeader.
            string[] res = GetActivateInfo();
            File.WriteAllLines(path, res);
        }

        private static string[] GetActivateInfo()
        {
            var activateInfo = new ActivateInfo();
            // The result code is written even when the call fails; string fields left null
            // concatenate as empty text after their labels.
            int nResult = PasCheckLibary.getActivateInfo(ref activateInfo);
            var strResult = string.Format("result:{0}", nResult);

            return new List<string>
                {
                    DesEncrypt(strResult), 
                    DesEncrypt("activationCode:" + activateInfo.activationCode),
                    DesEncrypt("curretnDate:" + activateInfo.curretnDate),
                    DesEncrypt("licenseCode:" + activateInfo.licenseCode),
                    DesEncrypt("machineCode:" + activateInfo.machineCode),
                    DesEncrypt("product:" + activateInfo.product),
                    DesEncrypt("usableDate:" + activateInfo.usableDate),
                    DesEncrypt("versionIndex:" + activateInfo.versionIndex),
                    DesEncrypt("versionNumber:" + activateInfo.versionNumber)
                }.ToArray();
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes with DES in the provider's default CBC mode and PKCS7 padding,
        /// then Base64-encodes them; "activeResult:5" is 14 bytes, padded to 16, giving 24 Base64
        /// characters.
        /// </summary>
        public static string DesEncrypt(string encryptString)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            byte[] ivBytes = keyBytes;
            byte[] inputBytes = Encoding.UTF8.GetBytes(encryptString);
            var provider = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, provider.CreateEncryptor(keyBytes, ivBytes), CryptoStreamMode.Write);
            cStream.Write(inputBytes, 0, inputBytes.Length);
            // Without this the padded final block would never reach mStream and the output would
            // be truncated.
            cStream.FlushFinalBlock();

            return Convert.ToBase64String(mStream.ToArray());
        }

        /// <summary>
        /// Reverses DesEncrypt; input that is not valid Base64 or was not encrypted with the same
        /// key throws, and the exception escapes Main so no result file is written.
        /// </summary>
        public static string DesDecrypt(string decryptString)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            byte[] ivBytes = keyBytes;
            // The argument must be the Base64 form produced by DesEncrypt.
            byte[] inputBytes = Convert.FromBase64String(decryptString);
            var provider = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, provider.CreateDecryptor(keyBytes, ivBytes), CryptoStreamMode.Write);
            cStream.Write(inputBytes, 0, inputBytes.Length);
            cStream.FlushFinalBlock();

            return Encoding.UTF8.GetString(mStream.ToArray());
        }
    }
}
