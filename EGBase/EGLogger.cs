/*
 * Keeps one lazily created instance that wraps two log4net loggers of this assembly's repository
 * and lets callers attach or detach appenders on each in code. The constructor marks the
 * repository as configured, because log4net treats an unconfigured repository as disabled. It also
 * opens every level on both loggers, so what gets written depends only on the appenders added
 * through the four Add and Remove methods.
 */
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace EGBase
{
    /// <summary>
    /// One place for the program's two log4net loggers: Log for the program, UserLog for messages
    /// meant for the user.
    /// </summary>
    public class EGLogger
    {
        private static EGLogger m_Instance;

        private EGLogger()
        {
            Assembly asm = typeof(EGLogger).Assembly;
            ((Hierarchy)LogManager.GetRepository(asm)).Configured = true;
            Log = LogManager.GetLogger(asm, "EGSolar");
            UserLog = LogManager.GetLogger(asm, "EGSolarUser");
            ((Logger)Log.Logger).Level = Level.All;
            ((Logger)UserLog.Logger).Level = Level.All;
        }

        public static EGLogger Instance()
        {
            // Created on the first call; later calls return the same loggers with whatever
            // appenders are already attached.
            if (m_Instance == null)
            {
                m_Instance = new EGLogger();
            }
            return m_Instance;
        }

        public ILog Log { get; private set; }
        public ILog UserLog { get; private set; }

        public void AddAppender(IAppender appender)
        {
            ((Logger)Log.Logger).AddAppender(appender);
        }

        public void RemoveAppender(IAppender appender)
        {
            ((Logger)Log.Logger).RemoveAppender(appender);
        }

        public void AddUserAppender(IAppender appender)
        {
            ((Logger)UserLog.Logger).AddAppender(appender);
        }

        public void RemoveUserAppender(IAppender appender)
        {
            ((Logger)UserLog.Logger).RemoveAppender(appender);
        }
    }
}
