using Licence;

namespace TorreMex
{
    /// <summary>
    /// Base of every command: Run executes the command only when CanExcute allows it, which by
    /// default means the licence service accepts the licence.
    /// </summary>
    public abstract class EGCmdLicCheck
    {
        public static bool IsLicValid()
        {
            return LicenceService.Validate();
        }

        protected virtual bool CanExcute()
        {
            return IsLicValid();
        }

        protected abstract void Excute();

        public void Run()
        {
            if (CanExcute())
            {
                Excute();
            }
        }
    }
}
