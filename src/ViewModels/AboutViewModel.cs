/*
 * An empty view model deriving from ViewModelBase; it adds no members.
 */
namespace TouchstonePro.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        public AboutViewModel()
        {
        }
    }
}
