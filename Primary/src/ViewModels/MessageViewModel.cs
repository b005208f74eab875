/*
 * Holds a bindable Response string; QueryCommand assigns Response to itself, which only raises
 * PropertyChanged for Response so bindings read the current value again.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace Primary.ViewModels
{
    public class MessageViewModel : NotificationObject
    {
        private string _response;

        public DelegateCommand QueryCommand { get; set; }

        public string Response
        {
            get { return _response; }
            set
            {
                _response = value;
                RaisePropertyChanged("Response");
            }
        }

        public MessageViewModel()
        {
            QueryCommand = new DelegateCommand(query);
        }

        public void query()
        {
            Response = Response;
        }
    }
}
