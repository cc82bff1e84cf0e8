// Stand-in for the licence check (AlvinixLicensing): not the real library. It always refuses: no key,
// setting, date or switch makes it pass.
using PX.Data;

namespace AlvinixLicensing
{
    public class CWLicensingMaint
    {
        public static bool CheckLicense(PXGraph graph, string package, string version) => false;
    }
}
