namespace Updater.ViewModels
{
    public class LoadingUpdatesInfoViewModel
    {
    }
}
