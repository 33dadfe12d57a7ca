using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using DevExpress.Mvvm.POCO;
using Jalmenex.Updater;
using Updater.ViewModels;
using Xunit;

namespace Updater.Tests
{
    public class DescriptionTests
    {
        private const string Json = "{\"items\":[{\"language\":\"ru\",\"description\":[\"Исправлено\"]}LANG]}";

        // An update on a folder holding fileText as Description.txt (none when null) is added to
        // the updates, as MainViewModel adds it; returns its description once it is loaded.
        private static string LoadDescription(string fileText)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            if (fileText != null)
                File.WriteAllText(Path.Combine(folder, "Description.txt"), fileText);
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            CultureInfo.CurrentUICulture = new CultureInfo("en");
            var updates = ViewModelSource.Create(() => new UpdatesViewModel("App", 0, null));
            var update = ViewModelSource.Create(() => new UpdateViewModel(new Version(2, 1), new LoaderOfUpdates(folder, "Update")));
            using (var loaded = new ManualResetEventSlim())
            {
                ((INotifyPropertyChanged)update).PropertyChanged += (s, e) => loaded.Set();
                updates.Updates.Add(update);
                Assert.Same(update, updates.SelectedUpdate);
                Assert.True(loaded.Wait(TimeSpan.FromSeconds(10)));
            }
            return update.Description;
        }

        [Theory]
        [InlineData(",{\"language\":\"en\",\"description\":[\"Fixed\",\"Faster\"]}", "Fixed\nFaster")]
        [InlineData("", "")]
        public void DescriptionHasTheLinesOfTheUiLanguage(string english, string expected) =>
            Assert.Equal(expected.Replace("\n", Environment.NewLine), LoadDescription(Json.Replace("LANG", english)));

        [Fact]
        public void PlainTextDescriptionStaysAsItIs() =>
            Assert.Equal("Fixed the start.", LoadDescription("Fixed the start."));

        [Fact]
        public void MissingDescriptionGivesErrorText() =>
            Assert.StartsWith("Error loading description: ", LoadDescription(null));
    }
}
