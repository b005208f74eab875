/*
 * Holds an image URL and image id as bindable properties that notify listeners whenever either one
 * is set.
 */
using Microsoft.Practices.Prism.ViewModel;

namespace Primary.ViewModels
{
    public class ImageParamter : NotificationObject
    {
        private string _imageUrl;
        private string _imageId;

        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                _imageUrl = value;
                // The name string must match the property name exactly, and the event is raised
                // even when the new value equals the old one.
                RaisePropertyChanged("ImageUrl");
            }
        }

        public string ImageId
        {
            get { return _imageId; }
            set
            {
                _imageId = value;
                RaisePropertyChanged("ImageId");
            }
        }
    }
}
