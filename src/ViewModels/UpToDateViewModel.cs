/*
 * Empty view model shown when no source offers an update.
 */
namespace Updater.ViewModels
{
    public class UpToDateViewModel
    {
    }
}
