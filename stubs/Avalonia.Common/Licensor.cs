// Stand-in for the licence/S3 library: a licence server that is reachable and always refuses
// (no key is ever found), and local AES encryption through .NET's own classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Avalonia.Common
{
    public static class Licensor
    {
        public enum WhichAWSAccount { touchstone, TOUCHSTONE, aws1266836, USTH_RFE_JALLATIA_TOUCHSTONE, AWS_ACCOUNT_SELVALOR_LICENSE }

        public class BucketList
        {
            public List<string> contents = new();
        }

        public static string AssociatedSerialNumber { get; set; } = "";
        public static string AssociatedLicenseKey { get; set; } = "";

        public static bool CanConnectToInternet() => true;
        public static Task<bool> CanAccessAmazonS3(WhichAWSAccount AWS_S3) => Task.FromResult(true);
        public static Task<bool> GetObject(WhichAWSAccount account, string folder, string key) => Task.FromResult(false);
        public static Task<bool> CreateObject(WhichAWSAccount account, string folder, string key) => Task.FromResult(false);
        public static Task<bool> IsDeactivated(WhichAWSAccount account, string key) => Task.FromResult(false);
        public static Task<BucketList> ListBucketContentsAsync(WhichAWSAccount account, string folder, string prefix) => Task.FromResult(new BucketList());
    }

    public static class RemoteS3
    {
        public static Task DownloadSettings(Licensor.WhichAWSAccount account, string folder, string filename) => Task.CompletedTask;
    }

    public static class AmazonStats
    {
        public static string Filename_STATS = "";
    }

    public static class S3Utils
    {
        public static int __LINE__([CallerLineNumber] int lineNumber = 0) => lineNumber;
        public static string __FILE__([CallerFilePath] string fileName = "") => fileName;
    }

    public static class Encryptor
    {
        public static string ProductCode { get; set; } = "";
        public static string PassPhrase => ProductCode + ".pass";
        public static string SaltValue => ProductCode + ".salt";
    }

    // Deterministic (key and IV derived from pass phrase and salt), so equal text encrypts equally.
    public class CRijndael
    {
        private readonly byte[] _key, _iv;

        public CRijndael(string passPhrase, string saltValue)
        {
            byte[] bytes = Rfc2898DeriveBytes.Pbkdf2(passPhrase, Encoding.UTF8.GetBytes(saltValue), 10000, HashAlgorithmName.SHA256, 48);
            _key = bytes[..32];
            _iv = bytes[32..];
        }

        private Aes NewAes()
        {
            var aes = Aes.Create();
            aes.Key = _key;
            return aes;
        }

        public string EncryptString(string text)
        {
            using var aes = NewAes();
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), _iv));
        }

        public string DecryptString(string base64)
        {
            using var aes = NewAes();
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(base64), _iv));
        }

        public string RemoveExtraneousCharacters(string text) => new string(text.Where(char.IsLetterOrDigit).ToArray());
    }
}
