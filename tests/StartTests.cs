/*
 * Opens the main window and checks that its language and file-type lists start full and fully
 * selected. The assembly-wide attribute runs tests one at a time, which the shared console,
 * working directory, PATH and registry changes of the other tests need.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AudioChannels.Tests
{
  public class StartTests
  {
    [Fact]
    public void MainWindowStartsWithEveryLanguageAndFileTypeSelected()
    {
      using (var form = new MainForm())
      {
        form.Show();
        var languages = (ListBox)form.Controls.Find("lbLanguages", true).Single();
        var types = (ListBox)form.Controls.Find("lbExtensions", true).Single();
        Assert.Equal(12, languages.Items.Count);
        Assert.Equal("English", languages.Items[1]);
        Assert.Equal(12, languages.SelectedIndices.Count);
        Assert.Equal(6, types.Items.Count);
        Assert.Equal("Multiplexed", types.Items[2]);
        Assert.Equal(6, types.SelectedIndices.Count);
      }
    }
  }
}
