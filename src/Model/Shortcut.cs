/*
 * A tree node that is also the list of its own children, so each Shortcut can be a folder of
 * further Shortcuts. Add and both Insert overloads put a child in the list, point its Parent at
 * this node, push this node's Root down through the child's subtree and, when a Root exists, call
 * Root.DicAdd for the child. Clear, Remove and both RemoveAt overloads call Root.DicRemove before
 * taking children out of the list. The list and Root's dictionary therefore change together only
 * when children go through these methods rather than through the base List methods. Clone copies a
 * whole subtree with fresh IDs, and Locked together with HaveLockObject reports password state
 * down the tree.
 */
using System;
using System.Collections.Generic;

namespace VStart.Model
{
    public class Shortcut : List<Shortcut>
    {
        /// <summary>
        /// Shared by every node of one tree. The Root setter copies it down to all descendants, and
        /// the membership methods use it to keep Root's dictionary in step with the list.
        /// </summary>
        SCData root;
        Guid id;
        string name;
        string url;
        string icon;
        string parameter;
        string startup;
        string hotkey;
        bool optional;
        string tag;
        string foreColor;
        string password;
        bool isFolder;
        /// <summary>
        /// Only read by Locked; a node with a password counts as unlocked while this is true. Clone
        /// and ToFolder leave it as it is.
        /// </summary>
        bool isPWOpen;
        /// <summary>
        /// Set by Add and Insert to the node whose list holds this one. Clear and the removal
        /// methods do not reset it.
        /// </summary>
        Shortcut parent;

        /// <summary>
        /// Every constructor sets all string properties to a value, so they are never null straight
        /// after construction.
        /// </summary>
        public Shortcut()
        {
            ID = Guid.NewGuid();
            Name = "";
            Url = "";
            Icon = "";
            Parameter = "";
            Startup = "";
            Hotkey = "";
            Tag = "";
            ForeColor = "";
            Password = "";
            Optional = false;
            IsFolder = false;
        }

        public Shortcut(string Name)
        {
            ID = Guid.NewGuid();
            this.Name = Name;
            Url = "";
            Icon = "";
            Parameter = "";
            Startup = "";
            Hotkey = "";
            Tag = "";
            ForeColor = "";
            Password = "";
            Optional = false;
            IsFolder = false;
        }

        /// <summary>
        /// The only constructor that keeps the ID it is given instead of creating one.
        /// </summary>
        public Shortcut(Guid ID, string Name, string Url, string Icon)
        {
            this.ID = ID;
            this.Name = Name;
            this.Url = Url;
            this.Icon = Icon;
            Parameter = "";
            Startup = "";
            Hotkey = "";
            Tag = "";
            ForeColor = "";
            Password = "";
            Optional = false;
            IsFolder = false;
        }

        public Shortcut(string Name, string Url, string Icon)
        {
            ID = Guid.NewGuid();
            this.Name = Name;
            this.Url = Url;
            this.Icon = Icon;
            Parameter = "";
            Startup = "";
            Hotkey = "";
            Tag = "";
            ForeColor = "";
            Password = "";
            Optional = false;
            IsFolder = false;
        }

        /// <summary>
        /// Deep copy: each node in the subtree gets a new ID, so the copy and the original can sit
        /// in the same Root dictionary without their keys clashing. IsPWOpen is not copied, so the
        /// copy starts with its field at the default false.
        /// </summary>
        public Shortcut Clone()
        {
            Shortcut s = new Shortcut(this.Name, this.Url, this.Icon);
            s.ID = Guid.NewGuid();
            s.Parameter = this.Parameter;
            s.Startup = this.Startup;
            s.Hotkey = this.Hotkey;
            s.Tag = this.Tag;
            s.ForeColor = this.ForeColor;
            s.Password = this.Password;
            s.IsFolder = this.IsFolder;
            // Root is set before any children are added, so each s.Add below passes Root on and
            // registers the cloned child through DicAdd. The top-level copy itself is not
            // registered and keeps the original's Parent until something adds it to a list.
            s.Root = this.Root;
            s.Parent = this.Parent;
            s.Optional = this.Optional;
            // c.Clone() first sets the copy's Parent to c.Parent, which is this node; s.Add then
            // points it at s.
            foreach (Shortcut c in this)
            {
                s.Add(c.Clone());
            }
            return s;
        }

        /// <summary>
        /// Turns the node into an empty folder and keeps its ID, ForeColor and IsPWOpen.
        /// </summary>
        public void ToFolder(string name)
        {
            // Runs first, while Root is still set, so the old children leave Root's dictionary
            // before the node's fields are overwritten.
            this.Clear();
            Name = name;
            Url = "";
            Icon = "";
            Parameter = "";
            Startup = "";
            Hotkey = "";
            Tag = "";
            Optional = false;
            IsFolder = true;
            Password = "";
        }

        public Guid ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }

        public string Icon
        {
            get
            {
                return icon;
            }
            set
            {
                icon = value;
            }
        }

        public string Parameter
        {
            get
            {
                return parameter;
            }
            set
            {
                parameter = value;
            }
        }

        public string Startup
        {
            get
            {
                return startup;
            }
            set
            {
                startup = value;
            }
        }

        public string Hotkey
        {
            get
            {
                return hotkey;
            }
            set
            {
                hotkey = value;
            }
        }

        public bool Optional
        {
            get
            {
                return optional;
            }
            set
            {
                optional = value;
            }
        }

        public string Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        public string ForeColor
        {
            get
            {
                return foreColor;
            }
            set
            {
                foreColor = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        public bool IsFolder
        {
            get
            {
                return isFolder;
            }
            set
            {
                isFolder = value;
            }
        }

        public bool IsPWOpen
        {
            get
            {
                return isPWOpen;
            }
            set
            {
                isPWOpen = value;
            }
        }

        public SCData Root
        {
            get
            {
                return root;
            }
            set
            {
                // The setter calls itself on each child, so setting Root on one node sets it for
                // the whole subtree. Add and Insert rely on this to carry the tree's Root into an
                // inserted branch.
                root = value;
                if (this.Count > 0)
                {
                    foreach (Shortcut s in this)
                    {
                        s.Root = value;
                    }
                }
            }
        }

        public Shortcut Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        /// <summary>
        /// Hides List.Add. The order matters: Parent and Root are set on the item before DicAdd
        /// receives it.
        /// </summary>
        public new void Add(Shortcut item)
        {
            base.Add(item);
            item.Parent = this;
            item.Root = this.Root;
            if (Root != null)
            {
                Root.DicAdd(item);
            }
        }

        /// <summary>
        /// True when a password is set and not currently opened. An empty or null Password is never
        /// locked.
        /// </summary>
        public bool Locked
        {
            get
            {
                return (!String.IsNullOrEmpty(Password) && !IsPWOpen);
            }
        }

        /// <summary>
        /// Checks descendants depth-first and stops at the first locked one; the node's own Locked
        /// state is not included, and a node with no children returns false.
        /// </summary>
        public bool HaveLockObject()
        {
            foreach (Shortcut sc in this)
            {
                if (sc.Locked || sc.HaveLockObject())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same bookkeeping as Add at a given position; an out-of-range index throws from
        /// base.Insert before anything else changes.
        /// </summary>
        public new void Insert(int index, Shortcut item)
        {
            base.Insert(index, item);
            item.Parent = this;
            item.Root = this.Root;
            if (Root != null)
            {
                Root.DicAdd(item);
            }
        }

        /// <summary>
        /// Puts item next to the first child whose ID matches. If no child matches, nothing is
        /// inserted and item's Parent and Root are left unchanged.
        /// </summary>
        public void Insert(Guid ID, Shortcut item, bool IsRight)
        {
            for (int i = 0; i < this.Count; i++)
            {
                Shortcut s = this[i];
                if (s.ID == ID)
                {
                    // Example: children [A, B, C] with ID of B inserts at 2 (between B and C) when
                    // IsRight, or at 1 (before B) otherwise.
                    base.Insert((IsRight ? i + 1 : i), item);
                    item.Parent = this;
                    item.Root = this.Root;
                    if (Root != null)
                    {
                        Root.DicAdd(item);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// base.Clear only empties the list; the removed children keep their Parent and Root
        /// values.
        /// </summary>
        public new void Clear()
        {
            // Only this node's children, with their descendants, leave the dictionary.
            if (Root != null)
            {
                foreach (Shortcut s in this)
                {
                    Root.DicRemove(s.ID);
                }
            }
            base.Clear();
        }

        public new void RemoveAt(int index)
        {
            // Read before removal; a bad index throws from the indexer here, before the dictionary
            // is touched.
            Guid ID = this[index].ID;
            if (Root != null)
            {
                Root.DicRemove(ID);
            }
            base.RemoveAt(index);
        }

        public void RemoveAt(List<int> indexs)
        {
            // Sorts the caller's list in place.
            indexs.Sort();
            // Removing from the highest index down keeps the lower indexes valid. With [3, 1], the
            // item at 3 goes first, so the item at 1 has not moved yet. Duplicates are not merged,
            // so [2, 2] removes the item at 2 and then the item that moved into 2.
            for (int i = indexs.Count - 1; i >= 0; i--)
            {
                Guid ID = this[indexs[i]].ID;
                if (this.Root != null)
                {
                    this.Root.DicRemove(ID);
                }
                base.RemoveAt(indexs[i]);
            }
        }

        /// <summary>
        /// The dictionary entry for Item.ID is dropped before the list is searched, whether or not
        /// Item is one of this node's children.
        /// </summary>
        public new void Remove(Shortcut Item)
        {
            if (Root != null)
            {
                Root.DicRemove(Item.ID);
            }
            base.Remove(Item);
        }
    }
}
