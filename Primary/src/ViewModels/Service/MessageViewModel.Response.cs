/*
 * Stores a response string and raises a change notification whenever it is assigned.
 */
namespace Primary.ViewModels.service
{
    public class MessageViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        private string _response;
        public string Response
        {
            get { return _response; }
            // Notifies on every assignment, even if the value is unchanged.
            set { _response = value; this.RaisePropertyChanged(nameof(Response)); }
        }
    }
}
