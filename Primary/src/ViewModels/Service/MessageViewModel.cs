/*
 * Holds a response string that raises a change notification whenever it is set, plus a plain class
 * of string properties for one tracking entry's city, date, status, note, error and ids.
 */
using Microsoft.Practices.Prism.ViewModel;

namespace Primary.ViewModels.Service
{
    public class MessageViewModel:NotificationObject
    {
        private string _response;
        /// <summary>
        /// 结果
        /// </summary>
        public string Response
        {
            get
            {
                return _response;
            }
            set
            {
                _response = value;
                // Raises the event even when the value is unchanged, so bindings re-read on every
                // set.
                RaisePropertyChanged("Response");
            }
        }
    }

    public class trackItem
    {
        public string city { get; set; }
        public string date { get; set; }
        public string status { get; set; }
        public string state_id { get; set; }
        public string note { get; set; }
        public string error { get; set; }
        public string error_id { get; set; }
        public string tk { get; set; }
        public string tk_iid { get; set; }
    }
}
