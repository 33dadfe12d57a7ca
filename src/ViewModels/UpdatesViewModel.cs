/*
 * Lists the available updates and installs the selected one. Adding an update selects it, and
 * selecting an update whose description is not loaded yet fetches the description file
 * asynchronously. InstallUpdates closes the target application, shows a progress dialog on the UI
 * thread, starts a five-minute timeout and runs the selected loader. A single token source links
 * the completion handler and the timeout: whichever acts first shows the result, and on success
 * the installer starts and the updater shuts down.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Jalmenex.Updater;
using Updater.Classes;
using System.Globalization;

namespace Updater.ViewModels
{
    [POCOViewModel]
    public class UpdatesViewModel: IHost
    {
        /// <summary>
        /// Must be created on a thread that has a synchronization context, such as the UI thread,
        /// or FromCurrentSynchronizationContext throws; the scheduler is later used to show the
        /// progress dialog.
        /// </summary>
        public UpdatesViewModel(string appName, int processId, object parentVm)
        {
            _currentCult = CultureInfo.CurrentUICulture;
            _processId = processId;
            ParentViewModel = parentVm;
            Updates = new ObservableCollection<UpdateViewModel>();
            // Every Add selects the item just added, so after adding A and then B, B is the one
            // selected.
            Updates.CollectionChanged += UpdatesOnCollectionChanged;
            UpdatesTitle = Updater.Properties.Resources.AvailableVersions +" "+ appName;
            _taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        private readonly int _processId;
        protected IDialogService DialogService { get { return ParentViewModel.GetService<IDialogService>(); } }
        protected ICurrentWindowService CurrentWindowService { get { return this.GetService<ICurrentWindowService>(); } }
        protected INotificationService NotificationService { get { return this.ParentViewModel.GetService<INotificationService>(); } }

        public Uri NavigateAddress { get; set; } = new Uri("https://www.vendor.example");

        public ObservableCollection<UpdateViewModel> Updates { get; set; }
        public string UpdatesTitle { get; set; }

        private UpdateViewModel _selectedUpdate;
        public UpdateViewModel SelectedUpdate
        {
            get => _selectedUpdate;
            set 
            {
                _selectedUpdate = value;
                this.RaisePropertyChanged(vm => vm.SelectedUpdate);

                //если не загружено описание текущей версии...
                if (_selectedUpdate != null && _selectedUpdate.Description==null)
                {
                    //то загружаем
                       var update = _selectedUpdate;
                       // Both callbacks set Description to a non-null value, so selecting the item
                       // again does not reload it. While a load is still running, Description
                       // stays null and a second load can start.
                       LoaderOfUpdates.LoadFileAsync(update.UpdatePath,
                                                      Config.DescriptionFileName,
                                                      stream => DescriptionFileLoadResult(update, stream),
                                                      exception => DescriptionFileLoadError(update, exception));
                }
            }
        }
       
        private void DescriptionFileLoadError(UpdateViewModel update, Exception exception)
        {
            update.Description = $"Error loading description: {exception?.Message}";
        }

        private readonly CultureInfo _currentCult;
        private void DescriptionFileLoadResult(UpdateViewModel update, Stream stream)
        {
            using (var sr = new StreamReader(stream))
            {
                var jsonString = sr.ReadToEnd();
                try
                {
                    // Whenever the text cannot be read as a description, the catch shows the raw
                    // file text instead, including when it has no items.
                    var updDes = (UpdateDescription)Serialization.DeserializeJson(jsonString, typeof (UpdateDescription), new[]
                    {
                        typeof(UpdateDescription),
                        typeof(LangDescription)
                    });
                    update.Description = updDes.GetLocalizationDescription(_currentCult);
                }
                catch (Exception)
                {
                    update.Description = jsonString;
                }
                
            }
        }
   

       

        void UpdatesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for a reset, and for removals it holds nothing added.
            if (e.NewItems?.Count > 0)
                SelectedUpdate = e.NewItems[0] as UpdateViewModel;
        }
        private CancellationTokenSource _tokenSource;
        private readonly TaskScheduler _taskScheduler;
        public void InstallUpdates()
        {
            try
            {
//закрываем программу
                using (var pc = Process.GetProcessById(_processId))
                {
                    pc.CloseMainWindow();
                    // The process gets five seconds to exit after its main window is asked to
                    // close. If looking it up fails, for example because it has already exited,
                    // the error is only written to the console and installation continues.
                    if (!pc.WaitForExit(5000)) //ждем пять секунд
                        pc.Kill();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            // A new source is made for each install; the completion handler cancels it to stop the
            // timeout.
            _tokenSource=new CancellationTokenSource();
            _selectedUpdate.Updater.AllTasksCompleted += UpdaterOnAllTasksCompleted;
//выводим диалог с отображением процесса обновления
            new Task(() => ParentViewModel.GetService<IDialogService>().ShowDialog(null, null, this), _tokenSource.Token, TaskCreationOptions.None).Start(_taskScheduler);
           
                new Task(TimeoutHandling, _tokenSource.Token).Start();

//обновляем
            _selectedUpdate.Updater.Run(AppDomain.CurrentDomain.BaseDirectory, this);
          

        }

        /// <summary>
        /// Polls for up to five minutes. If completion has not cancelled the token by then, it
        /// detaches the handler, closes the window and shows the first parameter's error text
        /// through the UI dispatcher.
        /// </summary>
        private void TimeoutHandling()
        {
            //таймаут на установку обновлений
            SpinWait.SpinUntil(() => _tokenSource.IsCancellationRequested, TimeSpan.FromMinutes(5));
            if (_tokenSource.Token.IsCancellationRequested)
                return;

            _selectedUpdate.Updater.AllTasksCompleted -= UpdaterOnAllTasksCompleted;

//закрываем окно и выводим ошибку
            Application.Current.Dispatcher.Invoke(() =>
            {
                CurrentWindowService.Close();
                NotificationService.CreateCustomNotification(
                    new NotificationViewModel(Updater.Properties.Resources.DownloadErrorTitle,
                    _selectedUpdate.Updater.GetExecutableParameters().First().Error, false)).ShowAsync();
            });


        }

        private void UpdaterOnAllTasksCompleted(object sender, ListEventArgs<Parameter> listEventArgs)
        {

            // Returns at once if the token is already cancelled, for example after an earlier
            // completion.
            if (_tokenSource.IsCancellationRequested)
                return;

            _selectedUpdate.Updater.AllTasksCompleted -= UpdaterOnAllTasksCompleted;
            _tokenSource.Cancel();

            CurrentWindowService.Close();

            var pName = _selectedUpdate.Updater.GetExecutableParameters().First().Name;
            // Any error text on the first executable parameter is shown, and nothing is launched.
            if (!string.IsNullOrWhiteSpace(_selectedUpdate.Updater.GetExecutableParameters().First().Error))
            {
                NotificationService.CreateCustomNotification(
                    new NotificationViewModel(Updater.Properties.Resources.DownloadErrorTitle,
                    _selectedUpdate.Updater.GetExecutableParameters().First().Error, false)).ShowAsync();
                return;
            }

            // Launches the first parameter's Name with its arguments, using an empty string when
            // there are none, then exits the updater.
            Process.Start(pName, _selectedUpdate.Updater.GetExecutableParameters().First().CommandArguments ?? "");
            Application.Current.Shutdown();
        }


        /// <summary>
        /// Follows the DevExpress POCO naming rule for commands, so InstallUpdates is enabled only
        /// while an update is selected.
        /// </summary>
        public bool CanInstallUpdates()
        {
            return SelectedUpdate != null;
        }

        public void Navigate()
        {
            Process.Start(new ProcessStartInfo(NavigateAddress.AbsoluteUri));
        }

        public void SetText(string text)
        {
        }

        public object ParentViewModel { get; set; }
    }
    
   /// <summary>
   /// One available update: its version, the loader that installs it, and the loader's base
   /// address, from which the description file is fetched. Description is null until it has been
   /// loaded; the virtual members let the POCO proxy notify the view, and ToString supplies the
   /// version as display text.
   /// </summary>
   [POCOViewModel]
    public class UpdateViewModel
    {
        public UpdateViewModel(Version version, LoaderOfUpdates updater)
        {
            Updater = updater;
            Version = version;
            UpdatePath = updater.BaseAddress;
        }
        public virtual Version Version { get; }
        
        public virtual string Description { get; set; }
        public string UpdatePath { get; }

        public override string ToString()
        {
            return Version.ToString();
        }

        public LoaderOfUpdates Updater { get; }

    }
}
