/*
 * Reads and changes the USB mode of a kit debugger. It sends text commands through the known
 * tool's context, and each call connects to the tool and disconnects again afterwards. The
 * constructor sends "get_mbed_info", parses the JSON reply into the ids, the mode and the
 * persistence flag, and sets Valid only when the parse succeeds. SwitchMode re-reads when Valid is
 * false, skips the command when the kit is already in the requested mode, and otherwise sends
 * "set_mbed_kit_state". The send clears Valid, so the next switch reads the mode again.
 */
using Teltarex.Studio.Services;
using Teltarex.VsIde.AvrStudio.Services.TargetService.TCF.Protocol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace Teltarex.VsIde.AvrStudio.Services.TargetService
{
    public class KitModeProperties
    {
        /// <summary>
        /// The ordinal of each value is the number sent to and read from the tool: Auto 0,
        /// MassStorage 1, DGI 2.
        /// </summary>
        public enum KitMode
        {
            [Description("Automatic kit mode selection during boot (use persisted setting)")]
            Auto,
            [Description("This enables drag and drop programming through the file system, in addition to normal debug.")]
            MassStorage,
            [Description("This enables the Teltarex Data Gateway Interface, which is used by the Data Visualizer and other data streaming programs.")]
            DGI
        }

        public enum KitFlashArchitecture
        {
            Unknown,
            CortexM0P
        }


        /// <summary>
        /// Because the constructor reads the properties right away, creating an instance connects
        /// to the tool.
        /// </summary>
        public KitModeProperties(ToolSDK tool, Func<IKnownTool> knownTool)
        {
            Tool = tool;
            KnownTool = knownTool;
            Valid = false;
            ReadAndParseProperties();
        }

        public ToolSDK Tool { get; set; }
        public Func<IKnownTool> KnownTool { get; private set; }

        public long TeltarexId { get; private set; }
        public string MbedId { get; private set; }
        public KitMode Mode { get; private set; }
        public bool Persistent { get; private set; }

        public bool Valid { get; private set; }

        public Uri MBedKitUri => GetMbedUri(MbedId);

        public Uri GetMbedUri(string mbedId)
        {
            // Empty or whitespace ids, and the ids "0000" and "ffff" in any letter case, produce
            // no URI.
            if (string.IsNullOrWhiteSpace(mbedId))
                return null;
            else if (mbedId.Equals("0000", StringComparison.InvariantCultureIgnoreCase) ||
                     mbedId.Equals("ffff", StringComparison.InvariantCultureIgnoreCase))
                return null;   // well known id's
            else
            {
                var uriPart1 = @"http://mbed.org/device/?code=";
                var uriPart2Constant = @"0101";
                var uriSerialNumber = @"FFFFFFFF";
                var uriUnknownPart = @"FFFFFFFF";
                // For example, mbedId "ABCD" gives "ABCD0101FFFFFFFFFFFFFFFF", which is appended
                // to uriPart1.
                var uriCombinedPart = $"{mbedId}{uriPart2Constant}{uriSerialNumber}{uriUnknownPart}";
                return new Uri(uriPart1 + uriCombinedPart);
            }
        }

        public KitFlashArchitecture FlashArchitecture => GetFlashArchitecture(TeltarexId);

        private KitFlashArchitecture GetFlashArchitecture(long teltarexId)
        {
            // Takes bits 8 to 15 of the id. For example, 0x0123 gives 1 (CortexM0P) and 0x0200
            // gives 2 (Unknown).
            var typeID = (teltarexId & (0xFF << 8)) >> 8;
            switch (typeID)
            {
                case 1: return KitFlashArchitecture.CortexM0P;
            }

            return KitFlashArchitecture.Unknown;
        }

        public bool SwitchMode(KitMode newMode, bool persist, out IStatus status)
        {
            status = null;
            // Refreshes the cached mode first so the comparison below does not rely on stale data
            // from before an earlier switch; when the read fails the mode is unknown and the switch is sent.
            if (!Valid)
                ReadAndParseProperties();
            // False means no command was sent. True means the command was sent, and status tells
            // whether it succeeded.
            if (Valid && Mode == newMode)
                return false;
            else if (!this.CanSwitchMode)
                return false;
            else
            {
                SwitchModeAction(newMode, persist, out status);
                return true;
            }
        }

        public bool SwithcMode(KitMode newMode, bool persist)
        {
            return SwitchMode(newMode, persist, out _);
        }

        /// <summary>
        /// Calls the KnownTool delegate each time it is read, so the answer follows the tool's
        /// current USB list state.
        /// </summary>
        public bool CanSwitchMode => KnownTool().IsOnUsbList;

        public void SwitchModeAction(KitMode newMode, bool persist, out IStatus status)
        {
            // Cleared before connecting, so even a failed or partial switch makes the next
            // SwitchMode read the mode again.
            this.Valid = false;
            Tool.ConnectWithStatus(out status);
            if (!status.IsOk())
            {
                // Disconnects even after a failed connect. status keeps the connect failure for
                // the caller.
                Tool.Disconnect();
                return;
            }

            // For example, DGI with persist true sends "set_mbed_kit_state mode=2 persist=1".
            KnownTool().ToolContext.GenericStringCommand($"set_mbed_kit_state mode={(int)newMode} persist={(persist ? 1 : 0)}", out status);
            Tool.Disconnect();
        }

        public bool SwitchModeAction(KitMode newMode, bool persist)
        {
            IStatus status;
            SwitchModeAction(newMode, persist, out status);
            return status.IsOk();
        }


        private void ReadAndParseProperties()
        {
            try
            {
                // Any exception from here on, including a failed cast of a value, is caught and
                // leaves Valid false.
                this.Tool.Connect();
                string reply = KnownTool().ToolContext.GenericStringCommand("get_mbed_info", out _);
                // A null reply returns with Valid still false, and the finally block still
                // disconnects.
                if (null == reply)
                    return;

                // ensure string terminayed "\0"
                reply = reply + '\0';

                // Parse
                var dict = (JSON.ParseSequence(Encoding.Default.GetBytes(reply)))[0] as Dictionary<string, object>;
                // Only the first parsed element is used, and it must be an object. Each of its
                // values is cast to long, so a non-long value throws after earlier keys may
                // already have been set.
                if (null == dict)
                    return;

                // Use parsed data
                foreach (var keyValue in dict)
                    Set(keyValue.Key, (long)keyValue.Value);

                // Reached only after every key has been passed to Set.
                Valid = true;
            }
            catch (Exception)
            {
                Valid = false;
            }
            finally
            {
                Tool.Disconnect();
            }
        }

        /// <summary>
        /// Unknown keys are ignored, and the boolean result is not used by ReadAndParseProperties.
        /// </summary>
        private bool Set(string field, long value)
        {
            switch (field)
            {
                case "teltarex_id":
                    TeltarexId = value;
                    return true;
                case "mbed_id":
                    // The cast keeps only the low 32 bits of the value.
                    MbedId = ParseMbedId((UInt32)value);
                    return true;
                case "mbed_mode":
                    Mode = ParseMbedMode(value);
                    return true;
                case "mbed_mode_persistent":
                    Persistent = ParseMbedPersistentMode(value);
                    return true;
                default:
                    return false;
            }
        }

        private static KitMode ParseMbedMode(long value)
        {
            switch (value)
            {
                case 0: return KitMode.Auto;
                case 1: return KitMode.MassStorage;
                case 2: return KitMode.DGI;
                // Any value outside 0 to 2 reads as Auto.
                default: return KitMode.Auto;
            }
        }

        private static string ParseMbedId(UInt32 value)
        {
            // All-ones and zero give the empty string, which GetMbedUri turns into a null URI.
            if (value == UInt32.MaxValue || value == 0u)
                return String.Empty;

            // Reverses the bytes on little-endian machines so the most significant byte comes
            // first. For example, 0x41424344 becomes bytes 41 42 43 44, which is "ABCD" in an
            // ASCII-compatible default encoding.
            byte[] mbedByte = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(mbedByte);    // move to correct order
            return Encoding.Default.GetString(mbedByte);
        }

        private static bool ParseMbedPersistentMode(long value)
        {
            return value != 0;
        }


        public static bool ProbablySupportsMbed(TCF.Services.IToolContext ctx)
        {
            // A name-only check that ignores case through ToLower. The tool itself is not queried.
            return ctx.GetName().ToLower().Contains("edbg");
        }

        public static bool ProbablySupportsMbed(ToolSDK sdk)
        {
            return sdk.GetName().ToLower().Contains("edbg");
        }
        public static bool ProbablySupportsMbed(string name)
        {
            return name.ToLower().Contains("edbg");
        }
    }

}
