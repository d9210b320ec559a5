using System;
using System.Collections.Generic;

namespace Teltarex.VsIde.AvrStudio.Services.TargetService
{
    /// <summary>
    /// A memory module to program: its file, memory type, debug-only flag and write offset.
    /// </summary>
    public interface IModule
    {
        string Path { get; set; }
        String MemoryType { get; set; }
        bool OnlyDebugSymbols { get; set; }
        UInt64 WriteOffset { get; set; }

        Dictionary<string, object> ToPropertyDict();
    }
}
