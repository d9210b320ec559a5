// Stand-in for the host around this library: the environment's tool layer (status, ToolSDK, known
// tools and their TCF tool context) and the programming target. Only the members the library calls.
using Teltarex.VsIde.AvrStudio.Services.TargetService.TCF.Services;

namespace Teltarex.Studio.Services
{
    public interface IStatus
    {
        bool IsOk();
    }

    /// <summary>
    /// Ok when it has no message, failed with its message otherwise.
    /// </summary>
    public class Status : IStatus
    {
        public Status(string message = null)
        {
            Message = message;
        }

        public string Message { get; }

        public bool IsOk() => Message == null;

        public override string ToString() => Message ?? "ok";
    }

    public class ToolInfo
    {
        public string WebPage { get; set; }
    }

    public class ProgrammingTarget
    {
    }

    public interface IKnownTool
    {
        bool IsOnUsbList { get; }
        IToolContext ToolContext { get; }
    }

    /// <summary>
    /// The tool layer's handle on one debugger: connects to it while it is plugged in.
    /// </summary>
    public class ToolSDK
    {
        private readonly SimulatedTool tool;

        public ToolSDK(SimulatedTool tool)
        {
            this.tool = tool;
        }

        public void Connect() => tool.Connected = tool.Plugged;

        public void ConnectWithStatus(out IStatus status)
        {
            Connect();
            status = tool.Connected ? new Status() : new Status($"{tool.Name} is not plugged in");
        }

        public void Disconnect() => tool.Connected = false;

        public string GetName() => tool.Name;

        public ToolInfo GetToolInfo() => new ToolInfo { WebPage = tool.WebPage };
    }
}

namespace Teltarex.VsIde.AvrStudio.Services.TargetService.TCF.Services
{
    using Teltarex.Studio.Services;

    public interface IToolContext
    {
        string GetName();
        string GenericStringCommand(string command, out IStatus status);
    }
}
