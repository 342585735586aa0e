/*
 * Writes AO_domain under HKEY_LOCAL_MACHINE, checks that ReadAORegistry copies it into the static
 * TrayPipeServer.AO_domain, then deletes it and checks that a second read resets the field to
 * null.
 */
using Microsoft.Win32;
using tray.Commands;
using Xunit;

namespace tray.Tests
{
    public class TrayPipeServerTests
    {
        [Fact]
        public void ReadAORegistryTakesTheValueOrLeavesNull()
        {
            TrayPipeServer pipeServer = new TrayPipeServer();
            // CreateSubKey opens the key if it already exists, and writing under LocalMachine
            // needs write access to that hive.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TrayPipeServer.registryKey))
            {
                key.SetValue("AO_domain", "localhost:5001");
            }
            pipeServer.ReadAORegistry();
            Assert.Equal("localhost:5001", TrayPipeServer.AO_domain);

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TrayPipeServer.registryKey))
            {
                key.DeleteValue("AO_domain");
            }
            pipeServer.ReadAORegistry();
            Assert.Null(TrayPipeServer.AO_domain);
        }
    }
}
