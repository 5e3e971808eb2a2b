/*
 * Starts the host twice in one data folder. The first start loads scene 1, flags both asset
 * upgrades, creates Users and Version.xml, and the language is set to French. The second start
 * must report no pending upgrade and the saved language.
 */
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>The start, through the host's scene 0.</summary>
    public class StartTests
    {
        [Fact]
        public void FirstStartFlagsUpgradesAndLaterStartsKeepTheSavedLanguage()
        {
            var home = HostRun.NewHome();
            var first = HostRun.Run(home, "print GameManager\ncall GameManager GameManager.SetLanguage FRENCH\nquit\n");
            Assert.Contains("scene 1 loaded", first);
            Assert.Contains("globalAssetUpgrade=True avatarAssetUpgrade=True", first);
            Assert.True(Directory.Exists(Path.Combine(home, "PELVOTIXProjects", "Users")));
            Assert.Contains("1.0.0", File.ReadAllText(Path.Combine(home, "PELVOTIXProjects", "Version.xml")));

            var second = HostRun.Run(home, "print GameManager\nquit\n");
            Assert.Contains("globalAssetUpgrade=False avatarAssetUpgrade=False", second);
            Assert.Contains("currentLanguage=FRENCH", second);
        }
    }
}
