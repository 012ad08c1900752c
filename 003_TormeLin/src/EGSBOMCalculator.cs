using GarteBex;

namespace TormeLin
{
    public class EGSBOMCalculator
    {
        public EGSBOMCalculator(EGSBOMDetails BOM)
        {
        }
    }
}
