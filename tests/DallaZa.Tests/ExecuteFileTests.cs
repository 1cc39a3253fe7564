/*
 * Checks GetCommand by start file. A .bat file, in any case, runs through cmd.exe /c with its path
 * quoted twice. A .py file runs under the given interpreter with its path quoted. An .exe file
 * runs itself with no arguments.
 */
using Wpf.Ui.Demo.Mvvm.Helpers;
using Xunit;

namespace DallaZa.Tests
{
    public class ExecuteFileTests
    {
        [Fact]
        public void GetCommand_PicksProgramByStartFile()
        {
            Assert.Equal(("cmd.exe", "/c \"\"D:/ai/p (1)/Run.BAT\"\""), ExecuteFile.GetCommand("D:/ai/p (1)/Run.BAT", "python"));
            Assert.Equal(("D:/ai/p/env/python.exe", "\"D:/ai/p/app.py\""), ExecuteFile.GetCommand("D:/ai/p/app.py", "D:/ai/p/env/python.exe"));
            Assert.Equal(("D:/ai/p/app.exe", ""), ExecuteFile.GetCommand("D:/ai/p/app.exe", "python"));
        }
    }
}
