/*
 * Each test runs the program's entry point in-process with DES-encrypted arguments, then decrypts
 * the lines it wrote to commandline.txt and checks them.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MovieMaker.PasCheck.Tests
{
    // One class: every call writes the same commandline.txt.
    public class ProgramTests
    {
        static string[] Run(params string[] arguments)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "commandline.txt");
            // Deleting first makes a run that writes nothing fail on the missing file instead of
            // passing on the previous test's output.
            File.Delete(path);
            // The encrypted argument array is wrapped as the single parameter passed to the entry
            // point.
            typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { arguments.Select(Program.DesEncrypt).ToArray() });
            return File.ReadAllLines(path).Select(Program.DesDecrypt).ToArray();
        }

        [Fact]
        public void OnlineActivationIsRefused()
        {
            Assert.Equal(new[] { "activeResult:5" }, Run("MACHINE-1", "LICENSE-1", "2"));
        }

        [Fact]
        public void EncryptedLicenseInformationIsTheLibrarysText()
        {
            Assert.Equal(new[] { "activeResult:170" }, Run("MACHINE-1", "heads"));
        }

        [Fact]
        public void OfflineActivationFailsVerification()
        {
            Assert.Equal(new[] { "activeResult:100" }, Run("MACHINE-1", "LICENSE-1", "2", "offline"));
        }

        [Fact]
        public void OnlineCheckFindsNoActivation()
        {
            Assert.Equal(new[] { "activeResult:170" }, Run("LICENSE-1"));
        }

        [Fact]
        public void ActivationInfoHasNineLines()
        {
            // The expected machine code is the first line of /etc/machine-id, so this test needs a
            // host with that file.
            string machineCode = File.ReadLines("/etc/machine-id").First();
            Assert.Equal(new[]
            {
                "result:170", "activationCode:", "curretnDate:", "licenseCode:", "machineCode:" + machineCode,
                "product:", "usableDate:", "versionIndex:", "versionNumber:"
            }, Run());
        }
    }
}
