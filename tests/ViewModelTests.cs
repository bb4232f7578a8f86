/*
 * Checks two view model helpers: numeric input checked against a range written in a tooltip, and
 * the map list built from the NGP MyPacenotes folder on the shared VELVETRAConfigData.Obj
 * instance.
 */
using System.IO;
using System.Linq;
using AlriRex.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The launcher views' view models, called as the views' handlers call them.
    /// </summary>
    public class ViewModelTests
    {
        [Fact]
        public void NumericInputStaysWithinTheToolTipsRange()
        {
            Assert.True(ApplicationViewModel.IsValidTextInputNumericOnly("5", "1", "0-100"));
            Assert.False(ApplicationViewModel.IsValidTextInputNumericOnly("a", "1", "0-100"));
            // Joined with existing text 10, a typed 5 exceeds 100 in either order and is refused;
            // a tooltip without a range sets no limit.
            Assert.False(ApplicationViewModel.IsValidTextInputNumericOnly("5", "10", "0-100"));
            Assert.True(ApplicationViewModel.IsValidTextInputNumericOnly("0", "100", "Frames per second"));
        }

        [Fact]
        public void TheMapListHoldsTheMapFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "MyPacenotes", "Map1"));
            Directory.CreateDirectory(Path.Combine(root, "MyPacenotes", "Map2"));
            File.WriteAllText(Path.Combine(root, "MyPacenotes", "readme.txt"), "");
            var config = VELVETRAConfigData.Obj;
            config.NGPMyPacenotesPath = Path.Combine(root, "MyPacenotes");
            config.UpdateMyPacenoteMapList();
            // Only subfolders become maps; readme.txt is left out.
            Assert.Equal(new[] { "Map1", "Map2" }, config.MyPacenoteMapList.OrderBy(m => m));
            // A relative pacenote path is resolved under RBRRootPath, and a missing folder leaves
            // an empty list.
            config.RBRRootPath = root;
            config.NGPMyPacenotesPath = "MyPacenotes";
            config.UpdateMyPacenoteMapList();
            Assert.Equal(2, config.MyPacenoteMapList.Count);
            config.NGPMyPacenotesPath = "Missing";
            config.UpdateMyPacenoteMapList();
            Assert.Empty(config.MyPacenoteMapList);
        }
    }
}
