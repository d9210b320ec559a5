// Stand-in for the debugger hardware and the backend server that commands it: an EDBG kit or a
// PICkit 4 that answers the tool's commands from its own state, which its set commands change.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Teltarex.VsIde.AvrStudio.Services.TargetService.TCF.Services;

namespace Teltarex.Studio.Services
{
    public class SimulatedTool : IKnownTool, IToolContext
    {
        public SimulatedTool(string name, bool picKit4)
        {
            Name = name;
            PicKit4 = picKit4;
            Sdk = new ToolSDK(this);
        }

        public string Name { get; set; }
        public bool PicKit4 { get; }
        public string WebPage { get; set; }
        /// <summary>teltarex_id of a kit, zalsarel_id of a PICkit 4.</summary>
        public long MakerId { get; set; }
        /// <summary>mbed_id of a kit, pickit4_id of a PICkit 4.</summary>
        public long ToolId { get; set; }
        public long Mode { get; set; }
        public long Persistent { get; set; }
        public bool Plugged { get; set; } = true;
        public bool IsOnUsbList { get; set; } = true;
        public bool Connected { get; set; }
        public ToolSDK Sdk { get; }

        public IToolContext ToolContext => this;

        public string GetName() => Name;

        public string GenericStringCommand(string command, out IStatus status)
        {
            if (!Connected)
            {
                status = new Status($"{Name} is not connected");
                return null;
            }

            var words = command.Split(' ');
            string reply = null;
            if (command == (PicKit4 ? "get_pickit4_info" : "get_mbed_info"))
                reply = JsonSerializer.Serialize(PicKit4
                    ? new Dictionary<string, long> { ["zalsarel_id"] = MakerId, ["pickit4_id"] = ToolId, ["pickit4_mode"] = Mode }
                    : new Dictionary<string, long> { ["teltarex_id"] = MakerId, ["mbed_id"] = ToolId, ["mbed_mode"] = Mode, ["mbed_mode_persistent"] = Persistent });
            else if (words[0] == (PicKit4 ? "set_pickit4_state" : "set_mbed_kit_state"))
            {
                var args = words.Skip(1).Select(w => w.Split('=')).ToDictionary(a => a[0], a => long.Parse(a[1]));
                Mode = args["mode"];
                Persistent = PicKit4 ? Persistent : args["persist"];
                reply = string.Empty;
            }
            status = reply != null ? new Status() : new Status($"{Name}: unknown command '{command}'");
            return reply;
        }
    }
}
