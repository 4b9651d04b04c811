/*
 * Checks that the Declaration tab is selected at start and that the Settings and Declaration
 * buttons switch the tab control between the two tabs.
 */
using Xunit;

namespace NanoConfig.Tests
{
    // the Declaration / Logger settings buttons
    public class TabTests
    {
        [Fact]
        public void Buttons_SwitchBetweenDeclarationAndLoggerSettings()
        {
            using (NanoHarness h = new NanoHarness())
            {
                Assert.Same(h.Controller.tabDeclaration, h.Controller.tabControl.Selected);

                h.Run("click bSettings");
                Assert.Same(h.Controller.tabSettings, h.Controller.tabControl.Selected);

                h.Run("click bDeclaration");
                Assert.Same(h.Controller.tabDeclaration, h.Controller.tabControl.Selected);
            }
        }
    }
}
