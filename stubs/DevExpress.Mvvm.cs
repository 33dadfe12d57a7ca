// Stand-in for the DevExpress MVVM library (no registry serves it here): the attribute and the
// service interfaces that the view models use, and a plain container for their services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DevExpress.Mvvm.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class POCOViewModelAttribute : Attribute
    {
        public bool ImplementINotifyPropertyChanging { get; set; }
    }
}

namespace DevExpress.Mvvm
{
    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    public interface IServiceContainer
    {
        T GetService<T>() where T : class;
        void RegisterService(object service);
    }

    public class ServiceContainer : IServiceContainer
    {
        private readonly List<object> _services = new List<object>();

        // owner: the view model whose services these are
        public ServiceContainer(object owner)
        {
        }

        // the service registered last comes first
        public T GetService<T>() where T : class => _services.OfType<T>().FirstOrDefault();

        public void RegisterService(object service) => _services.Insert(0, service);
    }

    public interface IDialogService
    {
        void ShowDialog(IEnumerable<object> dialogCommands, string title, object viewModel);
    }

    public interface ICurrentWindowService
    {
        void Close();
    }

    public interface INotificationService
    {
        INotification CreateCustomNotification(object viewModel);
    }

    public interface INotification
    {
        Task ShowAsync();
    }
}
