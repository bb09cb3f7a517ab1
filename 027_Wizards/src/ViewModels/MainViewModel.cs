/*
 * An empty view model with only a parameterless constructor.
 */
namespace Wizards.ViewModels
{
    public class MainViewModel
    {
        public MainViewModel()
        {

        }
    }
}
