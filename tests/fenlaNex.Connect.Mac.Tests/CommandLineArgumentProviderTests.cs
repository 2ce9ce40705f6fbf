/*
 * Checks how command-line arguments are parsed for the -trigger and -update modes, with the return
 * value and every out value given for each case.
 */
using fenlaNex.Connect.App;
using Xunit;

namespace fenlaNex.Connect.Mac.Tests
{
    public class CommandLineArgumentProviderTests
    {
        /// <summary>
        /// The token after -trigger is the hash and the rest are its arguments. A -psn_ token
        /// before it is ignored. -trigger without a hash returns false with a null hash and no
        /// arguments.
        /// </summary>
        [Theory]
        [InlineData("app.exe -trigger abc x y", true, "abc", "x|y")]
        [InlineData("app.exe -psn_0_1 -trigger abc", true, "abc", "")]
        [InlineData("app.exe -trigger", false, null, "")]
        [InlineData("app.exe x y", false, null, "")]
        public void TriggerArguments(string commandLine, bool expected, string hash, string arguments)
        {
            Assert.Equal(expected, CommandLineArgumentProvider.GetTriggerArgumentsFromCommandLine(commandLine.Split(' '), out var h, out var a));
            Assert.Equal(hash, h);
            Assert.Equal(arguments, string.Join("|", a));
        }

        /// <summary>
        /// A quoted target split over two tokens is joined with a blank and loses its quotes. A
        /// -pid that is no number gives false and 0, though password and target are still filled.
        /// Without -update both stay null.
        /// </summary>
        [Theory]
        // as UpdateHelper.PrepareAndStart writes it, split at blanks (quotes kept) or by a shell (quotes gone)
        [InlineData(new[] { "app.exe", "-update", "-pid=42", "-pass=geheim", "-target='/Applications/fenlaNex", "iConnect.app'" }, true, 42, "geheim", "/Applications/fenlaNex iConnect.app")]
        [InlineData(new[] { "app.exe", "-update", "-pid=42", "-pass=geheim", "-target=/Apps/a b.app" }, true, 42, "geheim", "/Apps/a b.app")]
        [InlineData(new[] { "app.exe", "-update", "-pid=x", "-pass=geheim", "-target='/a'" }, false, 0, "geheim", "/a")]
        [InlineData(new[] { "app.exe", "-pid=42", "-pass=geheim", "-target='/a'" }, false, 0, null, null)]
        public void UpdateArguments(string[] args, bool expected, int pid, string password, string target)
        {
            Assert.Equal(expected, CommandLineArgumentProvider.GetUpdateArgumentsFromCommandLine(args, out var p, out var pass, out var dest));
            Assert.Equal(pid, p);
            Assert.Equal(password, pass);
            Assert.Equal(target, dest);
        }
    }
}
