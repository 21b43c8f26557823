using System.Linq;
using VStart.UControl;
using Xunit;

namespace VStart.Tests
{
    public class XTreeNodeTests
    {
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

            root.SortedChild();

            Assert.Equal(new[] { "dir_z", "file_a", "file_b" }, root.Children.Select(n => n.SortedKey));
            Assert.Equal(new[] { "file_x", "file_y" }, dir.Children.Select(n => n.SortedKey));
        }
    }
}
