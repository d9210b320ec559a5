/*
 * Callbacks through which a running target command reports log text, progress and final status,
 * plus a cancel flag.
 */
using System;
using Teltarex.Studio.Services;

namespace Teltarex.VsIde.AvrStudio.Services.TargetService.TargetCommands
{
    public interface ITargetCmdListener
    {
        bool CancelCommandExecution
        {
            get;
            set;
        }

        void WriteToLog(string message);
        void SetPercentage(int percentage);
        void ReportAsDone(IStatus status, Object o);
    }
}
