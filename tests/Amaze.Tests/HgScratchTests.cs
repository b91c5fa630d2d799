using System;
using System.Linq;
using com.renvavo.amaze.engine;
using Xunit;
using Xunit.Abstractions;

namespace Amaze.Tests
{
    public class HgScratchTests
    {
        private readonly ITestOutputHelper output;
        public HgScratchTests(ITestOutputHelper output) { this.output = output; App.start(); }

        [Fact]
        public void Dump()
        {
            App.onUi(() => App.Main.switchScreen(MainFSM.SCREENS.SCREEN_GENERAL_SETTINGS));
            Assert.True(App.waitForScreen(MainFSM.SCREENS.SCREEN_GENERAL_SETTINGS, 20));
            App.onUi(() =>
            {
                foreach (var c in App.controls())
                    output.WriteLine(c.GetType().Name + " '" + c.Text + "' " + c.Bounds + " vis " + c.Visible);
            });
        }
    }
}
