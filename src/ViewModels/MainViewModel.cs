/*
 * Drives the updater's main window, which shows a loading view until results arrive. GetUpdates
 * starts one LoaderOfUpdates per source path, and each one opens and analyzes config.cfg in the
 * background. When every load has finished, UpdatesInfoLoaded switches ContentViewModels to one of
 * three views: an error view, the shared UpdatesViewModel filled with the updates found, or an
 * up-to-date view. UpdateNotificationSettings saves the auto-check flag as JSON, and services come
 * from a container created on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Jalmenex.Updater;
using Updater.Classes;
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Updater.ViewModels
{
    [POCOViewModel(ImplementINotifyPropertyChanging = true)]
    public class MainViewModel : ISupportServices
    {
        /// <summary>
        /// Leaves the options and the updates view model unset, so the members that read them need
        /// the other constructor.
        /// </summary>
        public MainViewModel()
        {

        }
        public MainViewModel(CommandLineOptions options)
        {
            _options = options;
            _appName = _options.ApplicationName;
            // Passing this lets UpdatesViewModel resolve its dialog and notification services
            // through this view model.
            _updatesViewModel = ViewModelSource.Create(() => new UpdatesViewModel(_appName, _options.ProcessId, this));
        }

        private readonly CommandLineOptions _options;
        private IServiceContainer _serviceContainer;
        private readonly UpdatesViewModel _updatesViewModel;
        private bool _updateNotificationSettings;
        private readonly string _appName;
        protected IDialogService DialogService { get { return this.ServiceContainer.GetService<IDialogService>(); } }
        protected INotificationService NotificationService { get { return this.ServiceContainer.GetService<INotificationService>(); } }

        /// <summary>
        /// Virtual, so that the POCO proxy raises change notifications when UpdatesInfoLoaded swaps
        /// the view.
        /// </summary>
        public virtual object ContentViewModels { get; set; } = ViewModelSource.Create<LoadingUpdatesInfoViewModel>();
        public Uri NavigateAddress
        {
            get => _updatesViewModel.NavigateAddress;
            set => _updatesViewModel.NavigateAddress = value;
        }

        public void GetUpdates(IEnumerable<string> paths)
        {
            var updaters = new List<LoaderOfUpdates>();
            
            var tasks = new List<Task<LoaderOfUpdates>>();
            foreach (var path in paths)
            {
                var updater = new LoaderOfUpdates(path, "Update");
                updaters.Add(updater);
                // The analysis runs only if the file opened. The last continuation runs in every
                // case, so each task still yields its loader even when opening or analysis failed,
                // and reading Result later does not throw.
                var configLoadTask = Task.Factory.FromAsync<string, System.IO.Stream>(
                    updater.BeginOpenFile, updater.EndOpenFile,
                    "config.cfg", null)
                    .ContinueWith(t => updater.AnalyzeConfigFile(t.Result),
                    TaskContinuationOptions.OnlyOnRanToCompletion)
                    .ContinueWith(t => updater);

                tasks.Add(configLoadTask);
            }

//ждем окончания создания всех подзадач
            Task.Factory.ContinueWhenAll(tasks.ToArray(), UpdatesInfoLoaded);

        }

        public void UpdatesInfoLoaded(Task<LoaderOfUpdates>[] tasks)
        {
            // If no loader produced any executable parameters, for example because every config
            // load failed, the error view is shown with the same loaders so that Retry can reuse
            // them.
            if (!tasks.Select(task => task.Result).
                Select(updater => updater.GetExecutableParameters()).
                Where(par => par.ToArray().Any()).
                ToArray().Any())
            {
                ContentViewModels = ViewModelSource.Create(() =>
                    new UpdateInfoDownloadErrorViewModel(tasks.Select(t => t.Result), this));
                return;
            }

//если транспорт доступен
            foreach (var updater in tasks.Select(task => task.Result))
            {
                // Only loaders that report an update against the updater's own folder get an
                // entry, versioned by their first executable parameter.
                if (updater.ExistUpdates(AppDomain.CurrentDomain.BaseDirectory))
                {

                    var setupParameter = updater.GetExecutableParameters();
                    var updateVm = ViewModelSource.Create(() =>
                    new UpdateViewModel(new Version(setupParameter.First().Version),
                                        updater));
                    _updatesViewModel.Updates.Add(updateVm);
                }
            }
            if (_updatesViewModel.Updates.Any())
            {
                ContentViewModels = _updatesViewModel;
            }
            else
            {
                ContentViewModels = new UpToDateViewModel();
            }
        }
        /// <summary>
        /// The setter overwrites the file at the check path with JSON such as
        /// {"IsAutoCheckEnabled":true}.
        /// </summary>
        public bool UpdateNotificationSettings
        {
            get => _updateNotificationSettings;
            set
            {
                _updateNotificationSettings = value;
                if (_options.AutoUpdateCheckPath == null)
                    return;

                var updateInfo = new UpdateInfo {IsAutoCheckEnabled = _updateNotificationSettings};
                var json = Serialization.SerializeJson(updateInfo,null);

                System.IO.File.WriteAllText(_options.AutoUpdateCheckPath, json);
            }
        }

        public virtual Visibility IsUpdateNotificationSettingsVisible { get; set; }

        #region ISupportServices Members

        /// <summary>
        /// Created on the first read and bound to this view model; later reads return the same
        /// container.
        /// </summary>
        public IServiceContainer ServiceContainer => _serviceContainer ?? (_serviceContainer = new ServiceContainer(this));

        #endregion
    }    
}
