/*
 * Declares platform-invoke entry points into the native PasCheck library. Each method passes .NET
 * strings or a struct to the native call and returns its integer status or string result.
 */
using System.Runtime.InteropServices;

namespace MovieMaker.PasCheck
{
    /// <summary>The vendor's native licence library (PasCheck.dll, libPasCheck.so).</summary>
    static class PasCheckLibary
    {
        /// <summary>
        /// The name has no extension, so the runtime adds the platform's prefix and suffix when
        /// loading.
        /// </summary>
        const string LibraryName = "PasCheck";

        [DllImport(LibraryName)]
        public static extern int activeV2(string machineCode, string licenseCode, int versionIndex);

        [DllImport(LibraryName)]
        public static extern string getEncryptedLicenseInformation(string machineCode, string heads);

        [DllImport(LibraryName)]
        public static extern int activeOfflineV2(string machineCode, string licenseCode, int versionIndex);

        [DllImport(LibraryName)]
        public static extern int checkingOnline(string licenseCode);

        /// <summary>
        /// The struct is passed by reference, so the native call fills in the caller's copy.
        /// </summary>
        [DllImport(LibraryName)]
        public static extern int getActivateInfo(ref ActivateInfo activateInfo);
    }
}
