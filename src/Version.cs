/*
 * Holds the package name and version as compile-time string constants.
 */
namespace DordaLin
{
    public static class Version
    {
        public const string PkgName = "ADVKIT";
        public const string PkgVersion = "24R1.1.002.0001";
    }
}
