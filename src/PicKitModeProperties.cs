/*
 * Reads and changes the mode of a PICkit 4 tool with the same connect, command and disconnect
 * pattern. The constructor sends "get_pickit4_info", parses the JSON reply into the ids and the
 * current mode, and sets Valid on success. SwitchMode re-reads when Valid is false and sends
 * "set_pickit4_state" unless the tool is already in the requested mode. Sending clears Valid, so
 * the next switch reads the tool again.
 */
using Teltarex.Studio.Services;
using Teltarex.VsIde.AvrStudio.Services.TargetService.TCF.Protocol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace Teltarex.VsIde.AvrStudio.Services.TargetService
{
    public class PicKitModeProperties
    {
        /// <summary>
        /// The ordinal is sent as the mode number: Script 0, Edbg 1.
        /// </summary>
        public enum PicKitMode
        {
            [Description("Script mode is used for most PIC devices.")]
            Script,
            [Description("Edbg mode is used for most AVR devices.")]
            Edbg
        }

        public PicKitModeProperties(ToolSDK tool, Func<IKnownTool> knownTool)
        {
            Tool = tool;
            KnownTool = knownTool;
            Valid = false;
            ReadAndParseProperties();
        }

        public PicKitMode ModePicKit { get; private set; }
        public long ZalsarelId { get; private set; }
        public long PicKit4Id { get; private set; }

        public ToolSDK Tool { get; private set; }

        public Func<IKnownTool> KnownTool { get; private set; }

        public bool Valid { get; private set; }

        public Uri PicKit4Uri => GetPicKit4Uri();

        public Uri GetPicKit4Uri()
        {
            // Builds the URI from the web page entry in the tool's info.
            return new Uri(Tool?.GetToolInfo()?.WebPage);
        }

        public bool SwitchMode(PicKitMode newMode, out IStatus status)
        {
            status = null;
            if (!Valid)
                ReadAndParseProperties();
            // There is no USB list check here, so whenever the mode differs or is unknown the
            // command is sent. True means it was sent, not that it succeeded.
            if (Valid && ModePicKit == newMode)
                return false;
            else
            {
                SwitchModeAction(newMode, out status);
                return true;
            }
        }

        public bool SwitchMode(PicKitMode newMode)
        {
            return SwitchMode(newMode, out _);
        }

        public void SwitchModeAction(PicKitMode newMode, out IStatus status)
        {
            // Cleared first, so after any switch attempt the cached mode is read again before the
            // next comparison.
            this.Valid = false;
            Tool.ConnectWithStatus(out status);
            if (!status.IsOk())
            {
                Tool.Disconnect();
                return;
            }

            // For example, Edbg sends "set_pickit4_state mode=1".
            KnownTool().ToolContext.GenericStringCommand($"set_pickit4_state mode={(int)newMode}", out status);
            Tool.Disconnect();
        }

        public bool SwitchModeAction(PicKitMode newMode, bool persist)
        {
            IStatus status;
            SwitchModeAction(newMode, out status);
            // True only when both the connect and the command report OK.
            return status.IsOk();
        }


        private void ReadAndParseProperties()
        {
            try
            {
                this.Tool.Connect();
                // Any exception is caught and leaves Valid false. A null reply or a first element
                // that is not an object also returns with Valid false, and the tool is
                // disconnected in every case.
                string reply = KnownTool().ToolContext.GenericStringCommand("get_pickit4_info", out _);
                if (null == reply)
                    return;

                // ensure string terminayed "\0"
                reply = reply + '\0';

                // Parse
                var dict = (JSON.ParseSequence(Encoding.Default.GetBytes(reply)))[0] as Dictionary<string, object>;
                if (null == dict)
                    return;

                // Use parsed data
                foreach (var keyValue in dict)
                    Set(keyValue.Key, (long)keyValue.Value);

                // Every value in the reply must be a long for the loop to reach this point.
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
        /// Unknown keys are skipped and leave the current values as they are.
        /// </summary>
        private bool Set(string field, long value)
        {
            switch (field)
            {
                case "zalsarel_id":
                    ZalsarelId = value;
                    return true;
                case "pickit4_id":
                    PicKit4Id = value;
                    return true;
                case "pickit4_mode":
                    ModePicKit = ParsePickit4Mode(value);
                    return true;
                default:
                    return false;
            }
        }

        private static PicKitMode ParsePickit4Mode(long value)
        {
            switch (value)
            {
                case 0: return PicKitMode.Script;
                case 1: return PicKitMode.Edbg;
                // Any value other than 0 reads as Edbg.
                default: return PicKitMode.Edbg;
            }
        }
    }
}
