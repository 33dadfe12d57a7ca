namespace Updater.Properties
{
    using System.Resources;

    // The strings of Resources.resx, read for the current UI culture.
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Updater.Properties.Resources", typeof(Resources).Assembly));

        internal static string AvailableVersions => ResourceManager.GetString(nameof(AvailableVersions));

        internal static string DownloadErrorTitle => ResourceManager.GetString(nameof(DownloadErrorTitle));
    }
}
