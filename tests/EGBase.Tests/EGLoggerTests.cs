using EGBase;
using log4net.Appender;
using Xunit;

namespace EGBase.Tests
{
    public class EGLoggerTests
    {
        [Fact]
        public void UserLogReachesOnlyUserAppenders()
        {
            var user = new MemoryAppender();
            var prog = new MemoryAppender();
            EGLogger.Instance().AddUserAppender(user);
            EGLogger.Instance().AddAppender(prog);
            EGLogger.Instance().UserLog.Error("for the user");
            EGLogger.Instance().RemoveUserAppender(user);
            EGLogger.Instance().UserLog.Error("after removal");
            EGLogger.Instance().RemoveAppender(prog);
            Assert.Single(user.GetEvents());
            Assert.Empty(prog.GetEvents());
        }
    }
}
