/*
 * Drive MainViewModel's removal commands against a TestHost that fakes the registry, install
 * folders and caches. Each test checks both what is left on disk and the order of the confirm,
 * start, error and end events that WireWindow records. They cover removing one state, removing all
 * states when one uninstall fails, a failed clean-up, and the cases where nothing may be removed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TTCleanStates.Model;
using TTCleanStates.Utility;
using TTCleanStates.ViewModel;
using Xunit;

namespace TTCleanStates.Tests
{
    public class RemoveStatesTests
    {
        [Fact]
        public void RemoveStateUninstallsTheChosenStateAndClearsItsCaches()
        {
            using (var host = new TestHost())
            {
                // The Home and Business edition keeps its forms cache in the "Home" folder.
                host.Install(false, "HomeAndBusiness");
                // The "B" format gives a braced GUID; it is stored as the state's registry value,
                // so the uninstall log can be checked for it.
                string productCode = Guid.NewGuid().ToString("B");
                string formsDir = host.AddState(false, "cai", productCode);
                string[] caches = host.AddCaches("Home", "CA");
                var viewModel = new MainViewModel();
                var events = TestHost.WireWindow(viewModel, true);

                viewModel.SelectedFormsetInfo = viewModel.FormsetInfoList.Single(f => f.MCT == "cai");
                // Choosing a real formset instead of the placeholder is what makes the command
                // runnable.
                Assert.True(viewModel.RemoveSingleState.CanExecute(viewModel.SelectedFormsetInfo));
                viewModel.RemoveSingleState.Execute(viewModel.SelectedFormsetInfo);

                Assert.Equal(new[] { "confirm", "start", "end" }, events);
                Assert.DoesNotContain(caches, TestHost.Exists);
                Assert.False(Directory.Exists(formsDir));
                // The California uninstall log must begin with "/uninstall", then the product code
                // and a space.
                Assert.StartsWith("/uninstall " + productCode + " ", File.ReadAllText(TestHost.UninstallLog("California")));
            }
        }

        [Fact]
        public void RemoveAllStatesCleansUpEveryStateAndBacksUpFormsWhoseUninstallFailed()
        {
            using (var host = new TestHost())
            {
                host.Install(false, "Deluxe");
                string productCode = Guid.NewGuid().ToString("B");
                string californiaForms = host.AddState(false, "cai", productCode);
                // This value is not a GUID, so New York's uninstall is expected to fail. The test
                // expects no log for it, its forms folder gone, and its forms.dat in a desktop
                // backup folder named after the MCT and the run's start time.
                string newYorkForms = host.AddState(false, "nyi", "not a product code");
                string[] caches = host.AddCaches("deluxe", "CA").Concat(host.AddCaches("deluxe", "NY")).ToArray();
                var viewModel = new MainViewModel();
                var events = TestHost.WireWindow(viewModel, true);

                viewModel.PerStatesRemoveCommand.Execute(null);

                Assert.Equal(new[] { "confirm", "start", "end" }, events);
                Assert.DoesNotContain(caches, TestHost.Exists);
                Assert.False(Directory.Exists(californiaForms));
                Assert.Contains(productCode, File.ReadAllText(TestHost.UninstallLog("California")));
                Assert.False(File.Exists(TestHost.UninstallLog("New York")));
                Assert.False(Directory.Exists(newYorkForms));
                Assert.True(File.Exists(Path.Combine(host.Desktop, "nyi_2021_BackUp_" + Helpers.StartUpTimeStampAsFileName, "forms.dat")));
                // The remove-all command is enabled once the run is over.
                Assert.True(viewModel.IsPerStatesRemoveEnabled);
            }
        }

        [Fact]
        public void AFailedCleanUpIsReportedAndEndsTheRemoval()
        {
            using (var host = new TestHost())
            {
                host.Install(false, "Deluxe");
                string productCode = Guid.NewGuid().ToString("B");
                string formsDir = host.AddState(false, "cai", productCode);
                FormsetInfo california = FormsetInfoMapUtility.GetFormsetInfoList(false).Single(f => f.MCT == "cai");

                // The same state fails with a malformed product code and succeeds with a real one;
                // the value name is "w" + MCT + "per".
                Assert.False(StateCleanUp.PerformCleanUp(california, "wcaiper", "not a product code", "Deluxe"));
                Assert.True(StateCleanUp.PerformCleanUp(california, "wcaiper", productCode, "Deluxe"));

                // Without the Forms folder, the clean-up throws after the uninstall.
                Directory.Delete(Path.GetDirectoryName(formsDir), true);
                var viewModel = new MainViewModel();
                var events = TestHost.WireWindow(viewModel, true);
                viewModel.RemoveSingleState.Execute(viewModel.FormsetInfoList.Single(f => f.MCT == "cai"));
                viewModel.PerStatesRemoveCommand.Execute(null);

                // Each command gives confirm, start, error, end; the error text is cut to its
                // prefix before comparing.
                Assert.Equal(new[] { "confirm", "start", "error", "end", "confirm", "start", "error", "end" },
                    events.Select(e => e.StartsWith("error: Unable to remove") ? "error" : e));
                Assert.True(viewModel.IsPerStatesRemoveEnabled);
            }
        }

        [Fact]
        public void NothingIsRemovedWithoutConsentWhileTheHostRunsOrWithoutAProductCode()
        {
            using (var host = new TestHost())
            {
                host.Install(false, "Deluxe");
                string californiaForms = host.AddState(false, "cai", Guid.NewGuid().ToString("B"));
                // A null product code writes no registry value, so New York has nothing to
                // uninstall and the consented call below raises no event.
                string newYorkForms = host.AddState(false, "nyi", null);
                var viewModel = new MainViewModel();
                var california = viewModel.FormsetInfoList.Single(f => f.MCT == "cai");

                // The "Select..." placeholder is selected at the start.
                Assert.False(viewModel.RemoveSingleState.CanExecute(viewModel.SelectedFormsetInfo));

                var declined = TestHost.WireWindow(viewModel, false);
                viewModel.RemoveSingleState.Execute(california);
                viewModel.PerStatesRemoveCommand.Execute(null);
                // Declining stops both commands right after the confirmation.
                Assert.Equal(new[] { "confirm", "confirm" }, declined);

                viewModel = new MainViewModel();
                var consented = TestHost.WireWindow(viewModel, true);
                viewModel.RemoveSingleState.Execute(viewModel.FormsetInfoList.Single(f => f.MCT == "nyi"));
                Assert.Empty(consented);

                string hostProgram = Path.Combine(host.Root, "TurboTax");
                // A copy of sleep started under the host program's name keeps such a process alive
                // for 30 seconds; Kill in finally ends it even if a command throws.
                File.Copy("/bin/sleep", hostProgram);
                using (Process running = Process.Start(hostProgram, "30"))
                {
                    try
                    {
                        viewModel.RemoveSingleState.Execute(california);
                        viewModel.PerStatesRemoveCommand.Execute(null);
                    }
                    finally
                    {
                        running.Kill();
                    }
                }
                Assert.Equal(new[] { "error: Please Close All TurboTax and try again!", "error: Please Close All TurboTax and try again!" }, consented);

                // After all the refused runs, both forms folders remain and no uninstall ran.
                Assert.True(Directory.Exists(californiaForms));
                Assert.True(Directory.Exists(newYorkForms));
                Assert.False(File.Exists(TestHost.UninstallLog("California")));
            }
        }
    }
}
