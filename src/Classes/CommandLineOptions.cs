/*
 * Receives the values parsed from the updater's command line through the CommandLine library's
 * Option attributes; name, address, path and process id must be supplied, and the rest are
 * optional. Version turns the optional version text into a System.Version and falls back to 1.0
 * when the text is missing or cannot be parsed.
 */
namespace Updater.Classes
{
    using System;
    using System.Xml.Serialization;
    using CommandLine;

// Define a class to receive parsed values
    public class CommandLineOptions
    {
        #region Properties

        [Option('n', "name", Required =true)]
        public string ApplicationName { get; set; }

        [Option('a', "address", Required = true)]
        public string Address { get; set; }

        [Option('p', "path", Required = true)]
        public string Path { get; set; }
        /// <summary>
        /// Id of the running application that InstallUpdates closes, and kills if it has to, before
        /// installing.
        /// </summary>
        [Option('i', "id", Required = true)]
        public Int32 ProcessId { get; set; }

        [Option('v', "version")]
        public string VersionPlain { get; set; }

        [Option('t', "test")]
        public bool IsTest { get; set; }

        [Option('h', "history")]
        public string UpdateHistory { get; set; }

        /// <summary>
        /// When this is left out, the UpdateNotificationSettings setter in MainViewModel keeps the
        /// value in memory only and writes no file.
        /// </summary>
        [Option('c', "checkpath")]
        public string AutoUpdateCheckPath { get; set; }

        [Option('l', "localization")]
        public string Localization { get; set; }

        /// <summary>
        /// Parsed again on every read. For example, "2.3.1" gives 2.3.1, while null, "abc" or a
        /// bare "2" makes the constructor throw, so the result is 1.0.
        /// </summary>
        public System.Version Version
        {
            get
            {
                try
                {
                    return new System.Version(VersionPlain);
                }
                catch (Exception)
                {
                    return new System.Version(1, 0);
                }
            }
        }

        #endregion
    }
}
