/*
 * Localizable message texts; the footer text takes three positional placeholders.
 */
using PX.Common;

namespace DordaLin
{
    [PXLocalizable]
    public static class CWAKMessages
    {
        public const string SOLineFooterText = "{0}, Available for assembly {1} {2}";
        public const string ReasonCodeRequired = "Reason Code Required for Negative Inventory Items";
    }
}
