/*
 * Models one node of a checkable, expandable tree for WPF binding. The check box is tri-state, and
 * null means some but not all children are checked. Setting IsChecked pushes a definite value down
 * to every child and then recomputes the parent from its siblings, so state flows both ways
 * through the Parent and Children links, which callers must keep consistent. Other methods rework
 * the whole subtree recursively: copying, expanding, sorting by SortedKey and collapsing one-child
 * folders. PropertyChanged is raised only for IsExpanded and IsChecked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace VStart.UControl
{
    /// <summary>
    /// Ordering compares SortedKey only; List.Sort in SortedChild relies on it.
    /// </summary>
    public class XTreeNode : INotifyPropertyChanged, IComparable<XTreeNode>
    {
        private bool _IsExpanded = false;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                // The equality check skips the event and the push up and down when nothing
                // changes, which also ends the back-and-forth between a node and its parent.
                if (value != _IsExpanded)
                {
                    _IsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        private bool? _IsChecked = false;
        public bool? IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (value != _IsChecked)
                {
                    _IsChecked = value;
                    OnPropertyChanged("IsChecked");
                    // Null is never pushed down, since a partial state says nothing about which
                    // children are checked. The parameterized constructor assigns IsChecked while
                    // Children and Parent are still null, so there the value is stored without
                    // propagating.
                    if (Children != null && value.HasValue)
                    {
                        // Each child's own setter re-evaluates this node from its siblings, so
                        // this node can pass through null midway before the last child brings it
                        // back to the pushed value.
                        foreach (var node in Children)
                        {
                            node.IsChecked = value;
                        }
                    }
                    if (Parent != null)
                    {
                        // Example: siblings true, true give the parent true; false, false give
                        // false; true, false or any null give null.
                        bool isAllSelect = true, isAllNoSelect = true;
                        foreach (var node in Parent.Children)
                        {
                            if (node.IsChecked == null || node.IsChecked == true)
                            {
                                isAllNoSelect = false;
                            }
                            if (node.IsChecked == null || node.IsChecked == false)
                            {
                                isAllSelect = false;
                            }
                        }
                        if (isAllSelect)
                        {
                            Parent.SetChecked(true);
                        }
                        else if (isAllNoSelect)
                        {
                            Parent.SetChecked(false);
                        }
                        else
                        {
                            Parent.SetChecked(null);
                        }
                    }
                }
            }
        }
        private BitmapImage _Icon;
        public BitmapImage Icon { set { _Icon = value; } get { return _Icon; } }

        private String _Name;
        public String Name { set { _Name = value; } get { return _Name; } }

        private String _Name2;
        public String Name2 { set { _Name2 = value; } get { return _Name2; } }

        private String _SortedKey;
        public String SortedKey { set { _SortedKey = value; } get { return _SortedKey; } }

        private String _ToolTip;
        public String ToolTip { set { _ToolTip = value; } get { return _ToolTip; } }

        private object _Tag;
        public object Tag { set { _Tag = value; } get {return _Tag;} }

        private List<XTreeNode> _Children;
        public List<XTreeNode> Children { set { _Children = value; } get { return _Children; } }

        private XTreeNode _Parent;
        public XTreeNode Parent { set { _Parent = value; } get { return _Parent; } }
        /// <summary>
        /// SortedKey stays null here; String.Compare orders null before any string, so such nodes
        /// sort first.
        /// </summary>
        public XTreeNode()
        {
            this.Children = new List<XTreeNode>();
        }

        public XTreeNode(bool? IsChecked, BitmapImage Icon, String Name, String ToolTip, XTreeNode Parent)
        {
            this.IsChecked = IsChecked;
            this.Icon = Icon;
            this.Name = Name;
            this.SortedKey = "";
            this.ToolTip = ToolTip;
            this.Parent = Parent;
            this.Children = new List<XTreeNode>();
        }

        /// <summary>
        /// Deep copy of the subtree. The copy keeps the original's Parent reference, while each
        /// copied child points to its copied parent. Tag, Name2 and IsExpanded are not copied.
        /// </summary>
        public XTreeNode Clone()
        {
            XTreeNode node = new XTreeNode(this.IsChecked, this.Icon, this.Name, this.ToolTip, this.Parent);
            node.SortedKey = this.SortedKey;
            foreach (var item in this.Children)
            {
                XTreeNode child = item.Clone();
                child.Parent = node;
                node.Children.Add(child);
            }
            return node;
        }

        public void ExpandedAll()
        {
            this.IsExpanded = true;

            foreach (var item in this.Children)
            {
                item.IsExpanded = true;
                item.ExpandedAll();
            }
        }

        /// <summary>
        /// Sorts the children by SortedKey, all the way down.
        /// </summary>
        public void SortedChild()
        {
            if (_Children.Count == 0)
            {
                return;
            }
            // An exception from a comparison or a deeper level is swallowed, leaving the tree
            // sorted only as far as it got.
            try
            {
                // Sort calls CompareTo, so order follows the culture-sensitive String.Compare on
                // SortedKey.
                _Children.Sort();
                foreach (var item in _Children)
                {
                    item.SortedChild();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Any child with exactly one child is replaced by that grandchild, which is appended at
        /// the end, and its Parent becomes this node.
        /// </summary>
        public void RemoveSimpleParent()
        {
            if (_Children.Count == 0)
            {
                return;
            }
            // Children are collapsed first, so a chain of one-child folders shrinks bottom-up
            // before this level is examined.
            foreach (var item in _Children)
            {
                item.RemoveSimpleParent();
            }

            // Walking backwards keeps RemoveAt from shifting unvisited entries, and grandchildren
            // appended at the end sit past i, so they are not re-examined. Example: [A holding
            // only a, B holding two] becomes [B, a].
            for (int i = this.Children.Count - 1; i >= 0; i--)
            {
                var child = this.Children[i];
                if (child.Children.Count == 1)
                {
                    this.Children.RemoveAt(i);
                    child.Children[0].Parent = this;
                    this.Children.Add(child.Children[0]);
                }
            }
        }

        public int CompareTo(XTreeNode other)
        {
            return String.Compare(this.SortedKey, other.SortedKey);
        }

        /// <summary>
        /// Returns the first direct child whose Name equals the argument, or null; deeper levels
        /// are not searched.
        /// </summary>
        public XTreeNode FindChild(String Name)
        {
            foreach (var child in this.Children)
            {
                if (child.Name.Equals(Name))
                {
                    return child;
                }
            }
            return null;
        }
        public void SetChecked(bool? c)
        {
            IsChecked = c;
            // Raises IsChecked again even when the setter found no change, so bound views refresh
            // either way.
            this.OnPropertyChanged("IsChecked");
        }

        public void SetChildrenChecked(bool? isChecked)
        {
            // The setter pushes only true or false down, and only when the value changes; this
            // explicit recursion also carries null through the subtree.
            foreach (var node in _Children)
            {
                node.IsChecked = isChecked;
                node.SetChildrenChecked(isChecked);
            }
        }
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
