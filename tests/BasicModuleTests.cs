/*
 * Checks how BasicModule writes itself to a property dictionary and reads one back, and how
 * JSON.ParseSequence maps zero-terminated JSON onto objects.
 */
using System;
using System.Collections.Generic;
using Teltarex.VsIde.AvrStudio.Services.TargetService;
using Teltarex.VsIde.AvrStudio.Services.TargetService.TCF.Protocol;
using Xunit;

namespace Tests
{
    public class BasicModuleTests
    {
        [Fact]
        public void PropertiesGoIntoTheDictionaryAndComeBackFromStrings()
        {
            var module = new BasicModule("app.hex", "flash") { OnlyDebugSymbols = true, WriteOffset = 0x1000 };
            // EraseRule is expected as the int 2 and the offset as a ulong, so the dictionaries
            // match only if the value types match too.
            Assert.Equal(new Dictionary<string, object> { ["File"] = "app.hex", ["MemoryType"] = "flash", ["EraseRule"] = 2, ["AddressSpaceOffset"] = 0x1000UL }, module.ToPropertyDict());

            module.OnlyDebugSymbols = false;
            module.WriteOffset = 0;
            // With the flag off and the offset at zero, those two entries are left out. Only File
            // and MemoryType remain, in that order.
            Assert.Equal(new[] { "File", "MemoryType" }, module.ToPropertyDict().Keys);

            // Values are strings here. The unknown key is dropped, and EraseRule "2" on its own
            // turns the debug-only flag back on.
            var restored = new BasicModule(new Dictionary<string, object> { ["File"] = "boot.hex", ["EraseRule"] = "2", ["AddressSpaceOffset"] = "4096", ["Other"] = "x" });
            Assert.Equal("boot.hex", restored.Path);
            Assert.True(restored.OnlyDebugSymbols);
            Assert.Equal(4096UL, restored.WriteOffset);
            Assert.False(restored.ToPropertyDict().ContainsKey("Other"));
        }

        [Fact]
        public void MalformedNumberStringThrows()
        {
            // Offsets must be decimal strings; a hex prefix makes parsing fail.
            Assert.Throws<FormatException>(() => new BasicModule(new Dictionary<string, object> { ["AddressSpaceOffset"] = "0x10" }));
        }

        [Fact]
        public void JsonSequenceParsesEachZeroEndedValue()
        {
            var values = JSON.ParseSequence(System.Text.Encoding.UTF8.GetBytes("{\"a\":[1,2.5,\"s\",true,null],\"b\":{\"c\":7}}\0" + "42\0"));
            var first = (Dictionary<string, object>)values[0];
            // The integer comes back as a long and the fraction as a double.
            Assert.Equal(new List<object> { 1L, 2.5, "s", true, null }, first["a"]);
            Assert.Equal(7L, ((Dictionary<string, object>)first["b"])["c"]);
            Assert.Equal(42L, values[1]);

            // A value cut off before its terminator fails inside the JSON parser. ThrowsAny
            // accepts the parser's own exception type.
            Assert.ThrowsAny<Exception>(() => JSON.ParseSequence(System.Text.Encoding.UTF8.GetBytes("{\"a\":\0")));
        }
    }
}
