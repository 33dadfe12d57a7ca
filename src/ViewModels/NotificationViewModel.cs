namespace Updater.ViewModels
{
    public class NotificationViewModel
    {
        public NotificationViewModel(string title, string text, bool isSuccess)
        {
            Title = title;
            Text = text;
            IsSuccess = isSuccess;
        }

        public string Title { get; }
        public string Text { get; }
        public bool IsSuccess { get; }
    }
}
