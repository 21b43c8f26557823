/*
 * Builds small XTreeNode trees by hand and checks that sorting puts folders first at every level.
 * It also checks that clones and nodes promoted by RemoveSimpleParent report check changes to
 * their new parent.
 */
using System.Linq;
using VStart.UControl;
using Xunit;

namespace VStart.Tests
{
    public class XTreeNodeTests
    {
        /// <summary>
        /// The key serves as both name and sort key. The node is linked both ways, and a null
        /// parent makes a root.
        /// </summary>
        static XTreeNode Node(XTreeNode parent, string key)
        {
            var node = new XTreeNode { Name = key, SortedKey = key, Parent = parent };
            parent?.Children.Add(node);
            return node;
        }

        [Fact]
        public void SortedChildPutsFoldersFirstThenNamesAllTheWayDown()
        {
            var root = Node(null, "");
            Node(root, "file_b");
            var dir = Node(root, "dir_z");
            Node(root, "file_a");
            Node(dir, "file_y");
            Node(dir, "file_x");

            // Nodes with children come before leaves, then nodes go by SortedKey, and the sort is
            // repeated inside every folder.
            root.SortedChild();

            Assert.Equal(new[] { "dir_z", "file_a", "file_b" }, root.Children.Select(n => n.SortedKey));
            Assert.Equal(new[] { "file_x", "file_y" }, dir.Children.Select(n => n.SortedKey));
        }

        [Fact]
        public void CopiedAndPromotedNodesPassCheckChangesToTheirNewParent()
        {
            var root = Node(null, "");
            var a = Node(root, "a");
            Node(a, "a1");
            Node(a, "a2");

            // The clone's children point back to the clone. Checking one of its two children makes
            // the clone partial (null) while the original stays false.
            var copy = a.Clone();
            copy.Children[0].IsChecked = true;

            Assert.Same(copy, copy.Children[0].Parent);
            Assert.Null(copy.IsChecked);
            Assert.Equal(false, a.IsChecked);

            var dir = Node(root, "dir");
            var only = Node(dir, "only");
            // "dir" has a single child, so "only" takes its place directly under root.
            root.RemoveSimpleParent();
            // Root checked, then "only" unchecked, leaves root partial, which shows "only" now
            // reports to root.
            root.IsChecked = true;
            only.IsChecked = false;

            Assert.Equal(new[] { "a", "only" }, root.Children.Select(n => n.SortedKey));
            Assert.Same(root, only.Parent);
            Assert.Null(root.IsChecked);
        }
    }
}
