/*
 * Defines a type built from a BOM details object, storing nothing.
 */
using EGSolar;

namespace TormeLin
{
    public class EGSBOMCalculator
    {
        public EGSBOMCalculator(EGSBOMDetails BOM)
        {
        }
    }
}
