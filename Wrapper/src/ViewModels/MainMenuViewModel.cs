/*
 * Drives one collapsible menu group whose child list sits inside a Border animated between zero
 * and its measured height. LoadedCommand must run first: it adds the group to a static set shared
 * by all groups, records the border's natural height and collapses the border. OpenCommand marks
 * every other open group in that set as closed, flags the children busy and grows the border over
 * 0.3 seconds, clearing the busy flag when the animation ends. CloseCommand shrinks the border
 * back to zero.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Wrapper.ViewModels
{
    public class MainMenuViewModel : NotificationObject
    {
        private string _title;
        private string _icon;
        private string _iconfont;
        private bool _isOpen;
        /// <summary>
        /// Static, so all groups see each other. A group joins when its LoadedCommand runs, and
        /// nothing here removes it, so the set keeps a reference to every loaded group.
        /// </summary>
        private static HashSet<MainMenuViewModel> set = new HashSet<MainMenuViewModel>();
        private ObservableCollection<MainMenuItemViewModel> _children;
        /// <summary>
        /// The natural height captured in LoadedCommand. Until then it is 0, and the open animation
        /// would grow the border to 0.
        /// </summary>
        private double _childrenHeight = 0;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                this.RaisePropertyChanged("Title");
            }
        }

        public string Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                this.RaisePropertyChanged("Icon");
            }
        }

        public string IconFont
        {
            get { return _iconfont; }
            set
            {
                _iconfont = value;
                this.RaisePropertyChanged("IconFont");
            }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                this.RaisePropertyChanged("IsOpen");
            }
        }

        public ObservableCollection<MainMenuItemViewModel> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                this.RaisePropertyChanged("Children");
            }
        }

        private double ChildrenHeight
        {
            get
            {
                return this._childrenHeight;
            }
            set
            {
                this._childrenHeight = value;
            }
        }

        /// <summary>
        /// Write-only: pushes the value to every child item, and does nothing while Children is
        /// null.
        /// </summary>
        public bool IsBusy
        {
            set
            {
                if (Children != null)
                {
                    foreach (var item in Children)
                    {
                        item.IsBusy = value;
                    }
                }
            }
        }

        /// <summary>
        /// Each read of this or the other command properties builds a new command object.
        /// </summary>
        public DelegateCommand<object> ChangeCommand
        {
            get
            {
                return new DelegateCommand<object>((obj) =>
                {
                    IsOpen = !IsOpen;
                });
            }
        }
        public DelegateCommand<Border> OpenCommand
        {
            get
            {
                return new DelegateCommand<Border>((border) =>
                {
                    // Only groups that have run LoadedCommand are in the set, so no other group is
                    // closed here.
                    foreach (var item in set)
                    {
                        if (item.IsOpen && !ReferenceEquals(item, this))
                        {
                            item.IsOpen = false;
                        }
                    }
                    IsBusy = true;
                    // With a measured height of 120, the border grows from 0 to 120 in 0.3
                    // seconds. From = 0 restarts from fully collapsed, even if the border was
                    // partly open.
                    var animation = new DoubleAnimation { From = 0, To = ChildrenHeight, Duration = System.TimeSpan.FromSeconds(0.3) };
                    Storyboard.SetTarget(animation, border);
                    Storyboard.SetTargetProperty(animation, new System.Windows.PropertyPath(Border.HeightProperty));
                    var sb = new Storyboard();
                    sb.Children.Add(animation);
                    // This handler clears the busy flag on the children once the border reaches
                    // full height.
                    animation.Completed += Animation_Completed;
                    sb.Begin();
                });
            }
        }

        private void Animation_Completed(object sender, System.EventArgs e)
        {
            IsBusy = false;
        }

        public DelegateCommand<Border> CloseCommand
        {
            get
            {
                return new DelegateCommand<Border>((border) =>
                {
                    // Unlike opening, closing leaves the busy flag and the other groups untouched.
                    var animation = new DoubleAnimation { From = ChildrenHeight, To = 0, Duration = System.TimeSpan.FromSeconds(0.3) };
                    border.BeginAnimation(Border.HeightProperty, animation);
                });
            }
        }

        public DelegateCommand<Border> LoadedCommand
        {
            get
            {
                return new DelegateCommand<Border>((border) =>
                {
                    // The set is a HashSet, so repeated Loaded events do not add the group twice.
                    set.Add(this);
                    // The height is read before the border collapses, so later animations know how
                    // tall to grow.
                    ChildrenHeight = border.ActualHeight;
                    border.Height = 0;
                });
            }
        }

    }
}
