// Stand-in for the WPF services of the DevExpress MVVM library (no registry serves it here):
// plain windows that show a view model through its DataTemplate.
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace DevExpress.Mvvm.UI
{
    public class DialogService : IDialogService
    {
        public DataTemplate ViewTemplate { get; set; }

        public void ShowDialog(IEnumerable<object> dialogCommands, string title, object viewModel)
        {
            var window = new Window
            {
                Title = title ?? string.Empty,
                Content = viewModel,
                ContentTemplate = ViewTemplate,
                Owner = Application.Current.MainWindow,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            ((ISupportServices)viewModel).ServiceContainer.RegisterService(new CurrentWindowService(window));
            window.ShowDialog();
        }
    }

    public class CurrentWindowService : ICurrentWindowService
    {
        private readonly Window _window;

        public CurrentWindowService(Window window)
        {
            _window = window;
        }

        public void Close() => _window.Close();
    }

    public class NotificationService : INotificationService
    {
        public INotification CreateCustomNotification(object viewModel) => new Notification(viewModel);

        private class Notification : INotification
        {
            private readonly object _viewModel;

            public Notification(object viewModel)
            {
                _viewModel = viewModel;
            }

            public Task ShowAsync()
            {
                var closed = new TaskCompletionSource<bool>();
                var window = new Window
                {
                    Content = _viewModel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    Topmost = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                window.Closed += (sender, e) => closed.SetResult(true);
                window.Show();
                return closed.Task;
            }
        }
    }
}
