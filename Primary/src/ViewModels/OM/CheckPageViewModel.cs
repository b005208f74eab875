/*
 * Holds an empty view model with only a parameterless constructor.
 */
namespace Primary.ViewModels.OM
{
    class CheckPageViewModel
    {
        public CheckPageViewModel()
        {


        }

    }


}
