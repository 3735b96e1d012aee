/*
 * Check what a new MainViewModel loads from the installed edition at start, and that the lines
 * logged at start reach the log file once the logger is disposed.
 */
using System.IO;
using System.Linq;
using TTCleanStates.Model;
using TTCleanStates.Utility;
using TTCleanStates.ViewModel;
using Xunit;

namespace TTCleanStates.Tests
{
    public class StartAndExitTests
    {
        [Fact]
        public void StartLoadsTheInstalledProductFromTheHost()
        {
            using (var host = new TestHost())
            {
                // With the product not installed, the start shows nothing.
                Assert.Equal(string.Empty, new MainViewModel().CurrentProductTitle);

                string installDir = host.Install(false, "Premier");
                // The file holds two states, New York's holding an MCT, and one upgrade item,
                // which must appear only among the upgrades.
                host.WriteEntitlement(false,
                    "<Item Type=\"tt_state\" Name=\"California\" Value=\"S2021ZCA\" PaymentMethod=\"Purchased\" />" +
                    "<Item Type=\"tt_state\" Name=\"New York\" Value=\"nyi\" PaymentMethod=\"Purchased\" />" +
                    "<Item Type=\"tt_upgrade\" Name=\"Premier\" Value=\"PREMIER_SKU\" PaymentMethod=\"Purchased\" />");

                var viewModel = new MainViewModel();

                // The title carries the SKU given to Install.
                Assert.Equal("TurboTax Premier 2021", viewModel.CurrentProductTitle);
                Assert.Equal(installDir, viewModel.InstallDir);
                Assert.Equal(installDir + "Forms", viewModel.FormsPath);
                Assert.Equal("No", viewModel.IsFreeStates);
                Assert.Equal("Select...", viewModel.FormsetInfoList[0].DisplayName);
                Assert.Same(viewModel.FormsetInfoList[0], viewModel.SelectedFormsetInfo);
                // There are 43 entries: the placeholder plus the formsets of FormsetInfoMap.xml.
                Assert.Equal(43, viewModel.FormsetInfoList.Count);
                FormsetInfo california = viewModel.FormsetInfoList.Single(f => f.DisplayName == "California");
                Assert.Equal("CA", california.Abbreviation);
                Assert.Equal("cai", california.MCT);
                Assert.Equal("S2021ZCA", california.FormsetId);
                var states = viewModel.InstalledStates.Cast<InstalledState>().ToList();
                Assert.Equal(new[] { "California", "New York" }, states.Select(s => s.Name));
                // States keep the file's order, and only the one holding an MCT is in error.
                Assert.Equal(new[] { false, true }, states.Select(s => s.IsError));
                var upgrade = Assert.IsType<InstalledUpgrade>(Assert.Single(viewModel.InstalledUpgrades));
                // The upgrade item's Value is exposed as its SKU.
                Assert.Equal("PREMIER_SKU", upgrade.SKU);
            }
        }

        [Fact]
        public void ExitWritesTheStartLinesToTheLogFile()
        {
            // What App's Application_Startup and Application_Exit do.
            Helpers.DumpEnvDetails();
            // Dispose writes out the buffered lines, and it also ends logging for the rest of this
            // test process.
            Logger.Instance.Dispose();

            // This is the same path Logger builds from the application directory and the run's
            // start time.
            string log = File.ReadAllText(Path.Combine(Helpers.ApplicationDirectory, Helpers.StartUpTimeStampAsFileName + "_TTCleanStates.log"));
            Assert.Contains("Application directory: " + Helpers.ApplicationDirectory, log);
        }
    }
}
