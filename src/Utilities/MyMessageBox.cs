using System.Threading.Tasks;

namespace TouchstonePro.Utilities
{
    public class MyMessageBox
    {
        /// <summary>
        /// Support.MyMessageBox, for callers that wait until the box is closed.
        /// </summary>
        public static Task ShowSimple(string strTitle, string strMessage, int maxWidth = 500, int maxHeight = 800)
        {
            return Support.MyMessageBox(strTitle, strMessage, maxWidth, maxHeight);
        }

        public static Task ShowCouldNotConnect()
        {
            return Support.ErrorMessage_RFExplorer_CouldNotConnect();
        }
    }
}
