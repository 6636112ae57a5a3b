/*
 * Stand-in for the Acr.UserDialogs package, which is not served here: PromptAsync hands on to the
 * current page's DisplayPromptAsync, so the prompt shows on the device's screen.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public bool IsCancellable { get; set; }
        public int MaxLength { get; set; }
    }

    public class PromptResult
    {
        public bool Ok { get; set; }
        public string Text { get; set; }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public async Task<PromptResult> PromptAsync(PromptConfig config)
        {
            Page page = Application.Current.MainPage;
            if (page is NavigationPage navigation) page = navigation.CurrentPage;
            string text = await page.DisplayPromptAsync(config.Title, config.Message, config.OkText,
                config.IsCancellable ? config.CancelText : null, maxLength: config.MaxLength > 0 ? config.MaxLength : -1);
            return new PromptResult { Ok = text != null, Text = text ?? "" };
        }
    }
}
