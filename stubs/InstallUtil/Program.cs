// A plain stand-in for InstallUtil.exe, the install host that loads an installer assembly on Windows.
// Mono has no working host: its installutil calls Install even for /uninstall, and its Installer base
// class is empty, so base.Install never raises OnBeforeInstall. This host does only what the custom
// actions need: each public Installer marked [RunInstaller(true)] gets a new InstallContext, then
// OnBeforeInstall and Install (Rollback when either throws), or Uninstall for /u.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

static class Program
{
    static int Main(string[] args)
    {
        bool uninstall = args.Length == 2 && (args[0] == "/u" || args[0] == "/uninstall");
        if (args.Length != (uninstall ? 2 : 1))
        {
            Console.Error.WriteLine("Usage: InstallUtil [/u | /uninstall] ASSEMBLY");
            return 2;
        }
        MethodInfo onBeforeInstall = typeof(Installer).GetMethod("OnBeforeInstall", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (Type type in Assembly.LoadFrom(args[args.Length - 1]).GetExportedTypes())
        {
            if (!typeof(Installer).IsAssignableFrom(type) || type.IsAbstract
                || type.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller != true)
            {
                continue;
            }
            var installer = (Installer)Activator.CreateInstance(type);
            installer.Context = new InstallContext();
            IDictionary state = new Hashtable();
            try
            {
                if (uninstall)
                {
                    installer.Uninstall(state);
                }
                else
                {
                    onBeforeInstall.Invoke(installer, new object[] { state });
                    installer.Install(state);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine((e is TargetInvocationException ? e.InnerException : e).Message);
                if (!uninstall)
                {
                    installer.Rollback(state);
                }
                return 1;
            }
        }
        return 0;
    }
}
