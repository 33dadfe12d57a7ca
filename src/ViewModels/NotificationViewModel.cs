namespace Updater.ViewModels
{
    // isSuccess: whether it tells of success; the view shows the title and the text alone
    public class NotificationViewModel
    {
        public NotificationViewModel(string title, string text, bool isSuccess)
        {
            Title = title;
            Text = text;
        }

        public string Title { get; }
        public string Text { get; }
    }
}
