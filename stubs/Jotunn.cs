// Stand-in for Jotunn, the Valheim modding library: the members that the plugin calls.
using System;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced }

    public enum VersionStrictness { None }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// This stub drops both arguments, unlike Jotunn, which keeps them to compare mod versions
        /// between client and server.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel niveau, VersionStrictness rigueur)
        {
        }
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract void Run(string[] args, Terminal context);
    }
}

namespace Jotunn.Managers
{
    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        // Inscrit la commande dans la console du jeu.
        public void AddConsoleCommand(Jotunn.Entities.ConsoleCommand commande)
        {
            Terminal.Inscrire(commande.Name, commande.Help, commande.Run);
        }
    }
}
