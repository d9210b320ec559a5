/*
 * Drives KitModeProperties and PicKitModeProperties against SimulatedTool, checking what they read
 * and how SwitchMode behaves. Each switch is checked in the tool's state and in the returned
 * status. The tests fix the rules for a switch to the current mode, a tool missing from the USB
 * list, an unplugged tool, and a reply that is not a JSON object.
 */
using Teltarex.Studio.Services;
using Teltarex.VsIde.AvrStudio.Services.TargetService;
using Teltarex.VsIde.AvrStudio.Services.TargetService.TCF.Services;
using Xunit;
using KitMode = Teltarex.VsIde.AvrStudio.Services.TargetService.KitModeProperties.KitMode;
using PicKitMode = Teltarex.VsIde.AvrStudio.Services.TargetService.PicKitModeProperties.PicKitMode;

namespace Tests
{
    public class ModePropertiesTests
    {
        /// <summary>
        /// The kit starts in mode 1 without persistence; tests expect mode 1 to read as
        /// MassStorage.
        /// </summary>
        private static SimulatedTool Kit() => new SimulatedTool("EDBG CMSIS-DAP", false) { MakerId = 0x0123, ToolId = 0x41424344, Mode = 1, Persistent = 0 };

        private static SimulatedTool PicKit() => new SimulatedTool("PICkit 4", true) { WebPage = "https://example.com/pickit4", Mode = 0 };

        /// <summary>
        /// Answers every command with a JSON array, so the mode classes get a reply that is not an
        /// object.
        /// </summary>
        private class ArrayReplyTool : IKnownTool, IToolContext
        {
            public bool IsOnUsbList => true;
            public IToolContext ToolContext => this;
            public string GetName() => "edbg";

            public string GenericStringCommand(string command, out IStatus status)
            {
                status = new Status();
                return "[1]";
            }
        }

        [Fact]
        public void KitPropertiesAreReadFromTheKit()
        {
            var kit = Kit();
            var props = new KitModeProperties(kit.Sdk, () => kit);
            Assert.True(props.Valid);
            Assert.Equal(0x0123, props.TeltarexId);
            Assert.Equal("ABCD", props.MbedId);
            // The expected MbedId, URI and flash architecture all follow from the fixture's
            // ToolId.
            Assert.Equal("http://mbed.org/device/?code=ABCD0101FFFFFFFFFFFFFFFF", props.MBedKitUri.ToString());
            Assert.Equal(KitModeProperties.KitFlashArchitecture.CortexM0P, props.FlashArchitecture);
            Assert.Equal(KitMode.MassStorage, props.Mode);
            Assert.False(props.Persistent);
            // The constructor must leave the kit disconnected after reading it.
            Assert.False(kit.Connected);
        }

        [Fact]
        public void KitSwitchesMode()
        {
            var kit = Kit();
            var props = new KitModeProperties(kit.Sdk, () => kit);
            Assert.True(props.SwitchMode(KitMode.DGI, true, out var status));
            Assert.True(status.IsOk());
            // DGI is stored as mode 2 and persist=true as 1. Asking again for the mode now current
            // is refused.
            Assert.Equal(2, kit.Mode);
            Assert.Equal(1, kit.Persistent);
            Assert.False(props.SwitchMode(KitMode.DGI, true, out status));

            kit.Plugged = false;
            // Unplugged, SwitchMode still returns true, so the outcome has to be read from the
            // failed status.
            Assert.True(new KitModeProperties(kit.Sdk, () => kit).SwitchMode(KitMode.Auto, true, out status));
            Assert.False(status.IsOk());
        }

        [Fact]
        public void ProbablySupportsMbedByEdbgInTheName()
        {
            var kit = Kit();
            // Detection rests on "EDBG" in the name, whether taken from a string, the SDK or the
            // tool context.
            Assert.True(KitModeProperties.ProbablySupportsMbed("My EDBG"));
            Assert.False(KitModeProperties.ProbablySupportsMbed("PICkit 4"));
            Assert.True(KitModeProperties.ProbablySupportsMbed(kit.Sdk));
            Assert.True(KitModeProperties.ProbablySupportsMbed(kit.ToolContext));
            Assert.False(KitModeProperties.ProbablySupportsMbed(PicKit().Sdk));
        }

        [Theory]
        [InlineData(0L)]
        [InlineData(0xFFFFFFFFL)]
        public void AbsentMbedIdGivesNoUri(long mbedId)
        {
            var kit = Kit();
            kit.ToolId = mbedId;
            var props = new KitModeProperties(kit.Sdk, () => kit);
            Assert.Equal(string.Empty, props.MbedId);
            Assert.Null(props.MBedKitUri);
            Assert.Null(props.GetMbedUri("0000"));
            Assert.Null(props.GetMbedUri("FFFF"));
        }

        [Fact]
        public void NonObjectReplyOrUnpluggedKitLeavesPropertiesInvalid()
        {
            var kit = Kit();
            var other = new ArrayReplyTool();
            // The kit's SDK is paired with a tool context that answers with an array; a non-object
            // reply leaves the properties invalid.
            Assert.False(new KitModeProperties(kit.Sdk, () => other).Valid);
            kit.Plugged = false;
            Assert.False(new KitModeProperties(kit.Sdk, () => kit).Valid);
        }

        [Fact]
        public void KitSwitchIsRefusedOrFailsWithoutTouchingTheKit()
        {
            var kit = Kit();
            var props = new KitModeProperties(kit.Sdk, () => kit);
            Assert.False(props.SwitchMode(KitMode.MassStorage, true, out var status));

            kit.IsOnUsbList = false;
            // A tool missing from the USB list is refused before any command is sent, so status
            // stays null.
            Assert.False(props.SwitchMode(KitMode.DGI, true, out status));
            Assert.Null(status);

            kit.Plugged = false;
            // The unplugged failure comes from ToolSDK.ConnectWithStatus, hence its message
            // ending.
            props.SwitchModeAction(KitMode.DGI, true, out status);
            Assert.False(status.IsOk());
            Assert.EndsWith("not plugged in", status.ToString());
            Assert.False(props.SwitchModeAction(KitMode.DGI, true));
            // Neither refused nor failed switches changed the kit's stored mode.
            Assert.Equal(1, kit.Mode);
        }

        [Fact]
        public void PicKitReadsAndSwitchesMode()
        {
            var picKit = PicKit();
            var props = new PicKitModeProperties(picKit.Sdk, () => picKit);
            // Mode 0 reads as Script, and the URI comes from the tool info's web page.
            Assert.Equal(PicKitMode.Script, props.ModePicKit);
            Assert.Equal("https://example.com/pickit4", props.PicKit4Uri.ToString());
            Assert.False(props.SwitchMode(PicKitMode.Script));
            Assert.True(props.SwitchMode(PicKitMode.Edbg, out var status));
            Assert.True(status.IsOk());
            // Edbg is stored as mode 1 on the tool.
            Assert.Equal(1, picKit.Mode);

            picKit.Plugged = false;
            Assert.True(new PicKitModeProperties(picKit.Sdk, () => picKit).SwitchMode(PicKitMode.Script, out status));
            Assert.False(status.IsOk());

            picKit.WebPage = null;
            // Without a web page there is no URI, and building it throws.
            Assert.ThrowsAny<System.Exception>(() => props.GetPicKit4Uri());
        }
    }
}
