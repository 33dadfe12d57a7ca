using System;
using System.Globalization;
using System.IO;
using System.Windows;
using CommandLine;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using Updater.Classes;
using Updater.ViewModels;

namespace Updater
{
    public partial class App
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            Parser.Default.ParseArguments<CommandLineOptions>(e.Args)
                .WithParsed(Start)
                .WithNotParsed(errors => Shutdown());
        }

        private void Start(CommandLineOptions options)
        {
            if (options.Localization != null)
                CultureInfo.CurrentUICulture = new CultureInfo(options.Localization);

            var mainViewModel = ViewModelSource.Create(() => new MainViewModel(options));
            if (options.UpdateHistory != null)
                mainViewModel.NavigateAddress = new Uri(options.UpdateHistory);
            mainViewModel.IsUpdateNotificationSettingsVisible =
                options.AutoUpdateCheckPath != null ? Visibility.Visible : Visibility.Collapsed;
            if (File.Exists(options.AutoUpdateCheckPath))
            {
                var updateInfo = (UpdateInfo)Serialization.DeserializeJson(
                    File.ReadAllText(options.AutoUpdateCheckPath), typeof(UpdateInfo), null);
                mainViewModel.UpdateNotificationSettings = updateInfo.IsAutoCheckEnabled;
            }
            mainViewModel.ServiceContainer.RegisterService(
                new DialogService { ViewTemplate = (DataTemplate)FindResource("InstallProgressTemplate") });
            mainViewModel.ServiceContainer.RegisterService(new NotificationService());

            MainWindow = new MainWindow { DataContext = mainViewModel };
            MainWindow.Show();

            var releasePath = options.IsTest ? Config.TestReleasePath : Config.NewReleasePath;
            mainViewModel.GetUpdates(new[]
            {
                Path.Combine(options.Address, releasePath),
                Path.Combine(options.Path, releasePath)
            });
        }
    }
}
