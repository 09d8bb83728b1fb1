using System.Threading.Tasks;
using Avalonia.Controls;
using MessageBox.Avalonia;
using MessageBox.Avalonia.DTO;
using MessageBox.Avalonia.Enums;
using TouchstonePro.Models;

namespace TouchstonePro.Utilities
{
    public class MyMessageBox
    {
        /// <summary>
        /// As Support.MyMessageBox, but returns once the box is closed.
        /// </summary>
        public static async Task ShowSimple(string strTitle, string strMessage, int maxWidth = 500, int maxHeight = 800)
        {
            DebugLogger.Append(strMessage);
            await MessageBoxManager.GetMessageBoxStandardWindow(new MessageBoxStandardParams
            {
                ButtonDefinitions = ButtonEnum.Ok,
                ContentTitle = strTitle,
                ContentMessage = strMessage,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                CanResize = false,
                MaxWidth = maxWidth,
                MaxHeight = maxHeight / 2,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInCenter = true,
                Topmost = true
            }).ShowDialog(AppData.m_MainWindow);
        }

        public static Task ShowCouldNotConnect()
        {
            return Support.ErrorMessage_RFExplorer_CouldNotConnect();
        }
    }
}
