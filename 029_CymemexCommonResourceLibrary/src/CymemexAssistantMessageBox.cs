using System.Windows;

namespace Cymemex.Common.ResourceLibrary
{
    public enum CymemexAssistantMessageBoxResult
    {
        Yes,
        No
    }

    /// <summary>
    /// Questions to the user with a Yes and a No button.
    /// </summary>
    public static class CymemexAssistantMessageBox
    {
        public static CymemexAssistantMessageBoxResult ShowYesNo(string message, string caption = "", Window parentWindow = null)
        {
            MessageBoxResult answer = parentWindow == null
                ? MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question)
                : MessageBox.Show(parentWindow, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return answer == MessageBoxResult.Yes ? CymemexAssistantMessageBoxResult.Yes : CymemexAssistantMessageBoxResult.No;
        }
    }
}
