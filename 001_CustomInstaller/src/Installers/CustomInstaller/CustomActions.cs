/*
 * Empty Installer subclass; RunInstaller(true) lets install tools find it, adding no behavior
 * beyond the base Installer.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace CustomAction
{
    [RunInstaller(true)]
    public class ShortcutClear : Installer
    {
        public ShortcutClear()
        { }
    }
}
