using System.Linq;
using Xunit;

namespace VelvoLia.Tests
{
    public class PluginStartTests
    {
        [Fact]
        public void StartSyncsTheLotteryFolderAndAddsButtons()
        {
            using (var terminal = new Terminal())
            {
                var output = terminal.Run("quit\n");
                System.IO.File.WriteAllText("/tmp/out1.txt", output);
                Assert.Contains("[button added] plug-ins menu: Регистрация выплаты по билету", output);
            }
        }
    }
}
