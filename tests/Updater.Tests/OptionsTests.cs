using System.Linq;
using CommandLine;
using Updater.Classes;
using Xunit;

namespace Updater.Tests
{
    public class OptionsTests
    {
        private static ParserResult<CommandLineOptions> Parse(params string[] args) =>
            new Parser().ParseArguments<CommandLineOptions>(args);

        [Fact]
        public void AllOptionsAreParsed()
        {
            var options = ((Parsed<CommandLineOptions>)Parse("-n", "App", "-a", "http://host/upd", "-p", @"\\server\upd", "-i", "42",
                "-v", "2.1.0", "-t", "-h", "http://host/history", "-c", "check.json", "-l", "ru")).Value;
            Assert.Equal("App", options.ApplicationName);
            Assert.Equal("http://host/upd", options.Address);
            Assert.Equal(@"\\server\upd", options.Path);
            Assert.Equal(42, options.ProcessId);
            Assert.True(options.IsTest);
            Assert.Equal("http://host/history", options.UpdateHistory);
            Assert.Equal("check.json", options.AutoUpdateCheckPath);
            Assert.Equal("ru", options.Localization);
            Assert.Equal(new System.Version(2, 1, 0), options.Version);
        }

        [Fact]
        public void MissingRequiredOptionFails() =>
            Assert.IsType<NotParsed<CommandLineOptions>>(Parse("-n", "App", "-a", "upd", "-p", "upd"));

        [Theory]
        [InlineData()]
        [InlineData("-v", "new")]
        public void VersionIsOneWithoutValidVersion(params string[] version)
        {
            var args = new[] { "-n", "App", "-a", "upd", "-p", "upd", "-i", "1" };
            var options = ((Parsed<CommandLineOptions>)Parse(args.Concat(version).ToArray())).Value;
            Assert.Equal(new System.Version(1, 0), options.Version);
        }
    }
}
