/*
 * Holds one report tree entry for binding. Every setter stores the value and then raises
 * PropertyChanged under the property's name, even when the value is unchanged, so code that sets
 * IsSelected or IsExpanded on a node updates a bound tree view. Parent and Children link each node
 * both ways.
 */
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.ViewModel;

namespace RPT.Models
{
    /// <summary>
    /// A report in the report tree: Tag1 holds the report's SQL, Children its sub-reports.
    /// </summary>
    public class Node : NotificationObject
    {
        /// <summary>
        /// A null Id marks a node not yet saved, and a ParentId of 0 marks a root.
        /// </summary>
        private int? _id;
        private int? _parentId;
        private string _name;
        /// <summary>
        /// Null for roots, so any walk up through Parent ends there and the links must not form a
        /// loop.
        /// </summary>
        private Node _parent;
        /// <summary>
        /// Replacing the whole collection raises Children, while adding or removing nodes inside it
        /// is announced by the ObservableCollection itself.
        /// </summary>
        private ObservableCollection<Node> _children;
        private object _tag1;
        private bool _isExpanded;
        private bool _isSelected;

        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public int? ParentId
        {
            get { return _parentId; }
            set
            {
                _parentId = value;
                RaisePropertyChanged("ParentId");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public Node Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                RaisePropertyChanged("Parent");
            }
        }

        public ObservableCollection<Node> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                RaisePropertyChanged("Children");
            }
        }

        public object Tag1
        {
            get { return _tag1; }
            set
            {
                _tag1 = value;
                RaisePropertyChanged("Tag1");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            // The string passed must match the property name, or bindings miss the change.
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
    }
}
