#!/bin/sh
# Stand-in for SourceWatch's Windows setup program. It records what setup writes before the
# configuration can be read, in Mono's registry (MONO_REGISTRY_PATH where set, else Mono's machine
# store): HKLM\SOFTWARE\Fenrivia Software\SourceWatch InstallDir (bin/, with its trailing separator)
# and Notify = 0 (the install notification not yet sent), and the service's ImagePath under
# HKLM\SYSTEM\CurrentControlSet\Services\SourceWatch. Then it runs Mono's installutil on
# bin/SourceWatch.exe, whose ProjectInstaller starts the configurator. It never writes License.
set -e
SOURCEWATCH_BIN=$(cd "$(dirname "$0")/../bin" && pwd)/
export SOURCEWATCH_BIN
csharp -e '
string dir = System.Environment.GetEnvironmentVariable("SOURCEWATCH_BIN");
Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Fenrivia Software\SourceWatch");
key.SetValue("InstallDir", dir);
key.SetValue("Notify", 0);
key.Close();
key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\SourceWatch");
key.SetValue("ImagePath", dir + "SourceWatch.exe");
key.Close();'
cd "$SOURCEWATCH_BIN"
mono /usr/lib/mono/4.5/installutil.exe SourceWatch.exe
