// Stand-in for the licence service that the plug-in asks to activate and to check its licence.
// The real service is a remote server; this stand-in always refuses, so the plug-in runs in trial mode.
namespace Licence
{
    public static class LicenceService
    {
        public const string RefusalReason = "The licence service refused: no licence is registered for this machine.";

        public static bool Activate()
        {
            return false;
        }

        public static bool Validate()
        {
            return false;
        }
    }
}
