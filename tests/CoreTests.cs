/*
 * Checks that Core turns its boolean flags into the three four-digit hex masks for operation mode,
 * rights and request.
 */
using HRR.Model.Chiller;
using Xunit;

namespace HRR.Tests
{
    public class CoreTests
    {
        private static string[] Masks(Core core) => new[] { core.OperationMode, core.OperationRights, core.OperationRequest };

        [Fact]
        public void MasksCarryEachFlagAtItsBit()
        {
            // Maintenance is bit 0 of the mode, BatchWrite adds bit 4 (0011) and Initialization
            // adds bit 3 (0009); RunningEnabled is bit 0 of the rights, and Running is bit 0 of
            // the request.
            Assert.Equal(new[] { "0000", "0000", "0000" }, Masks(new Core()));
            Assert.Equal(new[] { "0001", "0001", "0001" }, Masks(new Core { Maintenance = true, RunningEnabled = true, Running = true }));
            Assert.Equal(new[] { "0011", "0001", "0000" }, Masks(new Core { Maintenance = true, RunningEnabled = true, BatchWrite = true }));
            Assert.Equal("0009", new Core { Maintenance = true, Initialization = true }.OperationMode);
        }
    }
}
