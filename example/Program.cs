/*
 * Runs the kit and PicKit mode-property classes against simulated tools, then round-trips a
 * BasicModule through its property dictionary, printing each result to the console. A
 * SimulatedTool plays both roles the classes need: its Sdk handles connecting and its ToolContext
 * answers commands. Each SwitchMode changes the simulated tool's own state, so the readback
 * afterwards reflects the switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltarex.Studio.Services;
using Teltarex.VsIde.AvrStudio.Services.TargetService;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // The host's part: the tools it knows, here simulated, and the mode classes built on them.
            var kit = new SimulatedTool("EDBG CMSIS-DAP", false) { MakerId = 0x0123, ToolId = 0x41424344, Mode = 1, Persistent = 0 };
            // The callback gives the class the known tool it queries; the constructor reads the
            // kit's properties at once.
            var kitMode = new KitModeProperties(kit.Sdk, () => kit);
            Console.WriteLine($"Kit: valid {kitMode.Valid}, mode {kitMode.Mode}, persistent {kitMode.Persistent}, mbed id {kitMode.MbedId}, uri {kitMode.MBedKitUri}, flash {kitMode.FlashArchitecture}");
            var switched = kitMode.SwitchMode(KitModeProperties.KitMode.DGI, true, out var status);
            // A fresh instance reads the mode back from the simulated tool instead of reporting
            // this object's view of it.
            Console.WriteLine($"Kit switch to DGI: {switched}, status {status}, mode read back {new KitModeProperties(kit.Sdk, () => kit).Mode}");

            var picKit = new SimulatedTool("PICkit 4", true) { WebPage = "https://example.com/pickit4", MakerId = 0x04D8, ToolId = 0x9012, Mode = 0 };
            var picKitMode = new PicKitModeProperties(picKit.Sdk, () => picKit);
            Console.WriteLine($"PICkit 4: valid {picKitMode.Valid}, mode {picKitMode.ModePicKit}, uri {picKitMode.PicKit4Uri}");
            switched = picKitMode.SwitchMode(PicKitModeProperties.PicKitMode.Edbg, out status);
            Console.WriteLine($"PICkit 4 switch to Edbg: {switched}, status {status}, mode read back {new PicKitModeProperties(picKit.Sdk, () => picKit).ModePicKit}");

            // Setting the debug-only flag and a non-zero offset makes ToPropertyDict add EraseRule
            // and AddressSpaceOffset entries.
            var module = new BasicModule("app.hex", "flash") { OnlyDebugSymbols = true, WriteOffset = 0x1000 };
            Print("Module", module);
            // Values arrive as strings and are parsed back: EraseRule "2" restores
            // OnlyDebugSymbols as true, and "256" restores an offset of 256.
            Print("Restored module", new BasicModule(new Dictionary<string, object> { ["File"] = "boot.hex", ["MemoryType"] = "eeprom", ["EraseRule"] = "2", ["AddressSpaceOffset"] = "256" }));
        }

        private static void Print(string title, BasicModule module) =>
            Console.WriteLine($"{title}: {string.Join(", ", module.ToPropertyDict().Select(p => $"{p.Key}={p.Value}"))}; debug only {module.OnlyDebugSymbols}, offset {module.WriteOffset}");
    }
}
