/*
 * Commands expose interface and device names, hold a settable listener for callbacks, and run
 * against a ProgrammingTarget, returning an IStatus.
 */
using Teltarex.Studio.Services;

namespace Teltarex.VsIde.AvrStudio.Services.TargetService.TargetCommands
{
    public interface ITargetCommand
    {
        string Interface
        {
            get;
        }

        string Device
        {
            get;
        }
        ITargetCmdListener Listener
        {
            get;
            set;
        }

        IStatus Execute(ProgrammingTarget target);
    }

    /// <summary>
    /// Signatures match the listener's WriteToLog and SetPercentage methods.
    /// </summary>
    public delegate void LogMethodDelegate(string message);

    public delegate void ProgressMethodDelegate(int persentage);  
}
