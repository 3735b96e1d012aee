/*
 * Check three things: the repair of a state entitlement that holds its MCT instead of its formset
 * id, the switch to the business edition, and the rule that decides when an installed state is in
 * error.
 */
using System;
using System.IO;
using System.Linq;
using TTCleanStates.Model;
using TTCleanStates.ViewModel;
using Xunit;

namespace TTCleanStates.Tests
{
    public class RepairAndEditionTests
    {
        [Fact]
        public void RepairStateWritesTheFormsetIdInPlaceOfTheMct()
        {
            using (var host = new TestHost())
            {
                host.Install(false, "Deluxe");
                // California holds its MCT and is in error; New York already holds a formset id.
                host.WriteEntitlement(false,
                    "<Item Type=\"tt_state\" Name=\"California\" Value=\"cai\" PaymentMethod=\"Purchased\" />" +
                    "<Item Type=\"tt_state\" Name=\"New York\" Value=\"S2021ZNY\" PaymentMethod=\"Purchased\" />");
                var viewModel = new MainViewModel();
                var events = TestHost.WireWindow(viewModel, true);

                Assert.False(viewModel.RepairStateCommand.CanExecute(null));
                viewModel.SelectedInstalledState = (InstalledState)viewModel.InstalledStates[1];
                // Repair stays off with nothing selected and for a state that is not in error.
                Assert.False(viewModel.RepairStateCommand.CanExecute(null));
                viewModel.SelectedInstalledState = (InstalledState)viewModel.InstalledStates[0];
                Assert.True(viewModel.RepairStateCommand.CanExecute(null));
                viewModel.RepairStateCommand.Execute(null);

                // A repair confirms but raises no start or end event.
                Assert.Equal(new[] { "confirm" }, events);
                Assert.Contains("Name=\"California\" Value=\"S2021ZCA\"", host.ReadEntitlement(false));
                // After the repair the list is read again in the same order, and California is no
                // longer in error.
                Assert.Equal(new[] { "California", "New York" }, viewModel.InstalledStates.Select(s => s.Name));
                Assert.DoesNotContain(viewModel.InstalledStates.Cast<InstalledState>(), s => s.IsError);
            }
        }

        [Fact]
        public void BusinessEditionReloadsAndRemovesItsStateUnderTheBpmName()
        {
            using (var host = new TestHost())
            {
                // The personal edition is installed with a state too, so the assertions show that
                // the switch leaves it out.
                host.Install(false, "Deluxe");
                host.AddState(false, "cai", Guid.NewGuid().ToString("B"));
                string installDir = host.Install(true, "Business");
                string productCode = Guid.NewGuid().ToString("B");
                string formsDir = host.AddState(true, "cab", productCode);
                var viewModel = new MainViewModel();
                var events = TestHost.WireWindow(viewModel, true);

                viewModel.IsBizSKU = true;

                Assert.Equal("TurboTax Business 2021", viewModel.CurrentProductTitle);
                Assert.Equal(installDir + "Forms", viewModel.FormsPath);
                // There is no business entitlement file, so the reload yields no states.
                Assert.Empty(viewModel.InstalledStates);
                FormsetInfo california = viewModel.FormsetInfoList.Single(f => f.DisplayName == "California");
                // Business formsets carry their own MCT, which goes into the "bpm" value name.
                Assert.Equal("cab", california.MCT);
                viewModel.RemoveSingleState.Execute(california);

                Assert.Equal(new[] { "confirm", "start", "end" }, events);
                Assert.False(Directory.Exists(formsDir));
                Assert.Contains(productCode, File.ReadAllText(TestHost.UninstallLog("California")));
            }
        }

        [Fact]
        public void InstalledStateIsInErrorUnlessItHoldsAFormsetId()
        {
            // Blank values and MCTs are in error; a formset id is not.
            Assert.True(new InstalledState("California", " ", "Purchased").IsError);
            Assert.False(new InstalledState("California", "S2021ZCA", "Purchased").IsError);
            Assert.True(new InstalledState("California", "cai", "Purchased").IsError);
        }
    }
}
