// Stand-in for BepInEx, the mod loader: plugin attributes, logger and settings file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// This stub drops the version argument, unlike BepInEx, whose BepInPlugin keeps it as a
        /// Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// This stub ignores the GUID, unlike BepInEx, which stores it as DependencyGUID and uses
        /// it to order and check plugins when loading.
        /// </summary>
        public BepInDependency(string DependencyGUID)
        {
        }
    }

    public static class Paths
    {
        // Le dossier des réglages, que l'hôte peut changer.
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string nom;

        public ManualLogSource(string nom)
        {
            this.nom = nom;
        }

        public void LogInfo(object texte) => Ecrire("Info", texte);
        public void LogWarning(object texte) => Ecrire("Warning", texte);
        public void LogError(object texte) => Ecrire("Error", texte);
        public void LogMessage(object texte) => Ecrire("Message", texte);

        /// <summary>
        /// This stub writes straight to standard output, unlike BepInEx, which passes each entry to
        /// its registered log listeners.
        /// </summary>
        private void Ecrire(string niveau, object texte)
        {
            Console.WriteLine("[" + niveau + " : " + nom + "] " + texte);
        }
    }
}

namespace BepInEx.Configuration
{
    // Un fichier texte que le joueur peut modifier : [Section], la description en lignes « ## », puis Cle = valeur.
    public class ConfigFile
    {
        private readonly string chemin;
        private readonly Dictionary<string, string> lues = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entrees = new List<ConfigEntryBase>();

        public ConfigFile(string chemin)
        {
            this.chemin = chemin;
            if (!File.Exists(chemin))
            {
                return;
            }
            string section = "";
            foreach (string ligne in File.ReadAllLines(chemin).Select(l => l.Trim()))
            {
                int egal = ligne.IndexOf('=');
                if (ligne.StartsWith('[') && ligne.EndsWith(']'))
                {
                    section = ligne[1..^1];
                }
                else if (!ligne.StartsWith('#') && egal > 0)
                {
                    lues[section + "." + ligne[..egal].Trim()] = ligne[(egal + 1)..].Trim();
                }
            }
        }

        /// <summary>
        /// Binding the same section and key twice here adds a second entry, and binding never
        /// writes the file, unlike BepInEx, which returns the existing entry and saves after a new
        /// bind.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entree = new ConfigEntry<T>(this, section, key, description, defaultValue);
            if (lues.TryGetValue(section + "." + key, out string texte))
            {
                try
                {
                    entree.Lire(texte);
                }
                catch (FormatException)
                {
                    // Une valeur illisible laisse la valeur par défaut.
                }
            }
            entrees.Add(entree);
            return entree;
        }

        internal void Enregistrer()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(chemin)));
            using var fichier = new StreamWriter(chemin);
            foreach (var section in entrees.GroupBy(e => e.Section))
            {
                fichier.WriteLine("[" + section.Key + "]");
                foreach (var entree in section)
                {
                    fichier.WriteLine();
                    foreach (string ligne in entree.Description.Split('\n'))
                    {
                        fichier.WriteLine("## " + ligne);
                    }
                    fichier.WriteLine(entree.Key + " = " + entree.Texte);
                }
                fichier.WriteLine();
            }
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;

        internal abstract string Texte { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile fichier;
        private T valeur;

        internal ConfigEntry(ConfigFile fichier, string section, string key, string description, T valeur)
        {
            this.fichier = fichier;
            Section = section;
            Key = key;
            Description = description;
            this.valeur = valeur;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => valeur;
            set
            {
                if (EqualityComparer<T>.Default.Equals(valeur, value))
                {
                    return;
                }
                valeur = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                fichier.Enregistrer();
            }
        }

        internal void Lire(string texte)
        {
            valeur = (T)Convert.ChangeType(texte, typeof(T), CultureInfo.InvariantCulture);
        }

        internal override string Texte =>
            valeur is bool oui ? (oui ? "true" : "false") : Convert.ToString(valeur, CultureInfo.InvariantCulture);
    }
}
