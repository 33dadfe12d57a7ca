/*
 * Backs the view shown when no update source produced executable parameters. Retry reloads
 * config.cfg on the same loaders in the same way as MainViewModel.GetUpdates, then hands the
 * results back to the parent's UpdatesInfoLoaded, which again picks the error, update-list or
 * up-to-date view. Cancel shuts the application down.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm.DataAnnotations;
using Jalmenex.Updater;

namespace Updater.ViewModels
{
      [POCOViewModel]
    public class UpdateInfoDownloadErrorViewModel
    {
        public UpdateInfoDownloadErrorViewModel(IEnumerable<LoaderOfUpdates> updaters, MainViewModel parentVm)
        {
            _updaters = updaters;
            _parentVm = parentVm;
        }

        private readonly MainViewModel _parentVm;
        private readonly IEnumerable<LoaderOfUpdates> _updaters;
        public void Retry()
        {
            var tasks = new List<Task<LoaderOfUpdates>>();
            foreach (var updater in _updaters)
            {
                // The final continuation runs even when opening or analysis fails, so every task
                // yields its loader.
                var task = Task.Factory.FromAsync<string, System.IO.Stream>(
                    updater.BeginOpenFile, updater.EndOpenFile,
                    "config.cfg", null)
                    .ContinueWith(t => updater.AnalyzeConfigFile(t.Result),
                    TaskContinuationOptions.OnlyOnRanToCompletion)
                    .ContinueWith(t => updater);
                tasks.Add(task);
            }
            Task.Factory.ContinueWhenAll(tasks.ToArray(), _parentVm.UpdatesInfoLoaded);
        }

        public void Cancel()
        {
            Application.Current.Shutdown();
        }
    }
}
