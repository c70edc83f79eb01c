/*
 * Hooks a Harmony prefix onto ZNetScene.CreateObject(ZDO). While the Actif setting is on, an
 * object whose prefab number the scene cannot resolve goes through to the game the first time, and
 * later attempts are skipped with a null result. The decision and the counts live in the static
 * Suivi, which Update polls for periodic log summaries. Awake binds the settings, copies Actif
 * into the static flag the prefix reads, applies the patch and registers the canons console
 * command, which can flip the setting at runtime. Stored dates drive a one-time in-game notice
 * that the mod may be removed.
 */
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Entities;
using Jotunn.Utils;
using Jotunn.Managers;
using HarmonyLib;
using System;
using System.Linq;
using System.Reflection;
using System.Globalization;
using UnityEngine;
using CyriVan;

namespace CanonsCyriVan;

[BepInPlugin(ModGuid, ModNom, ModVersion)]
[BepInDependency(Jotunn.Main.ModGuid)]
[NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.None)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Also the Harmony id, so EtatDeLaGreffe finds this mod's own prefix among the owners Harmony
    /// reports for the method.
    /// </summary>
    public const string ModGuid = "cyrivan.canons";
    public const string ModNom = "CyriVan Canons";
    public const string ModVersion = "1.0.1";

    // La méthode du jeu sur laquelle la greffe est posée.
    private const string MethodeDuJeu = "CreateObject";

    /// <summary>
    /// Must match the format Regles.ARetirer parses; a stored date in another format never parses
    /// and the removal notice never shows.
    /// </summary>
    private const string FormatDate = "yyyy-MM-dd";

    private ConfigEntry<bool> reglageActif;
    private ConfigEntry<string> premierLancement;
    private ConfigEntry<string> dernierSilence;

    /// <summary>
    /// Static so the nested patch class, the console command and Update share one set of counts; 60
    /// is the summary period in seconds of Time.realtimeSinceStartup.
    /// </summary>
    private static readonly Suivi<ZDOID> suivi = new Suivi<ZDOID>(60);

    /// <summary>
    /// Set in Awake; the static patch and command reach the logger and settings through it, and the
    /// patch checks it for null before logging.
    /// </summary>
    private static Plugin instance;

    [HarmonyPatch(typeof(ZNetScene), MethodeDuJeu, new Type[] { typeof(ZDO) })]
    private static class CreationObjet
    {
        // Préfixe : il saute la méthode du jeu pour un objet passé sous
        // silence et laisse le jeu faire sinon.
        private static bool Prefix(ZNetScene __instance, ZDO zdo, ref GameObject __result)
        {
            try
            {
                // Returning true lets Harmony run the game's own method unchanged.
                if (!actif || zdo == null)
                {
                    return true;
                }
                int numero = zdo.GetPrefab();
                // A prefab number of zero counts as known, so it is never silenced; otherwise
                // known means the scene resolves the number to a prefab.
                bool modeleConnu = numero == 0 || __instance.GetPrefab(numero) != null;
                // m_uid lets Suivi count distinct objects apart from repeated attempts on the same
                // one; the first sighting of an unknown number returns true and marks it, later
                // ones are counted and fall through.
                if (suivi.LaisserFaire(actif, numero, modeleConnu, zdo.m_uid))
                {
                    return true;
                }

                // Returning false skips the game's method, so its caller receives null instead of
                // a created object.
                __result = null;
                return false;
            }
            catch (Exception erreur)
            {
                // Only the first exception of the session is logged, so a fault repeating on every
                // creation does not flood the log.
                if (!erreurDite)
                {
                    erreurDite = true;
                    if (instance != null)
                    {
                        instance.Logger.LogError("Erreur dans la greffe, le jeu continue sans elle pour cet objet : " + erreur);
                    }
                }
                // En cas d'accroc, on rend la main au jeu : c'est le jeu d'origine.
                return true;
            }
        }
    }

    private static bool actif;
    private static bool erreurDite;
    /// <summary>
    /// Set when PatchAll throws; EtatDeLaGreffe then reports the patch as not applied whatever
    /// Harmony still lists.
    /// </summary>
    private static bool greffeRefusee;

    /// <summary>
    /// Both latch to true, so each action below runs at most once per session.
    /// </summary>
    private bool dateNotee;
    private bool retraitDit;

    private void Awake()
    {
        instance = this;
        reglageActif = Config.Bind(
            "General",
            "Actif",
            true,
            Langue.Reglage(
                "true: an unknown object is reported once, then silenced. false: the game behaves as without this mod. Can also be changed in game: canons on, canons off.",
                "true : un objet inconnu est signalé une fois, puis passé sous silence. false : le jeu fait comme sans ce mod. Se change aussi en jeu : canons on, canons off."));
        premierLancement = Config.Bind(
            "Suivi", "PremierLancement", "",
            Langue.Reglage(
                "Filled in automatically: the day this mod first ran.",
                "Rempli tout seul : le jour où ce mod a tourné pour la première fois."));
        dernierSilence = Config.Bind(
            "Suivi", "DernierSilence", "",
            Langue.Reglage(
                "Filled in automatically: the last day this mod had something to silence. After 30 days with nothing, it says in game that it can be removed.",
                "Rempli tout seul : le dernier jour où ce mod a eu quelque chose à taire. Après 30 jours sans rien, il annonce en jeu qu'il peut être retiré."));
        // The static copy is what the prefix reads; the handler keeps it in step when the value
        // changes through the config or through canons on/off.
        actif = reglageActif.Value;
        reglageActif.SettingChanged += (objet, evenement) => actif = reglageActif.Value;
        // Written only while empty, so it keeps the first day; ARetirer counts from it when no
        // silence day was ever recorded.
        if (premierLancement.Value == "")
        {
            premierLancement.Value = Aujourdhui();
        }
        var harmony = new Harmony(ModGuid);
        try
        {
            harmony.PatchAll(typeof(Plugin).Assembly);
        }
        catch (Exception erreur)
        {
            greffeRefusee = true;
            Logger.LogError("Harmony a refusé la greffe : " + erreur.Message +
                (erreur.InnerException == null ? "" : " — " + erreur.InnerException.Message));
            // On retire ce qui aurait pu être posé avant le refus.
            try
            {
                // Removes anything applied before the failure, so a partly applied patch does not
                // stay active.
                harmony.UnpatchSelf();
            }
            catch (Exception erreurDetachement)
            {
                Logger.LogError("L'inscription de la greffe refusée n'a pas pu être retirée : " + erreurDetachement.Message);
            }
        }
        // Logged as an error when the prefix is not found, so a broken install stands out in the
        // log.
        string etat = EtatDeLaGreffe(out bool posee);
        if (posee)
        {
            Logger.LogInfo(etat);
        }
        else
        {
            Logger.LogError(etat);
        }

        CommandManager.Instance.AddConsoleCommand(new CommandeCanons());
    }

    // Dit si la greffe est posée et quels autres mods touchent la même méthode.
    private static string EtatDeLaGreffe(out bool posee, bool francais = true)
    {
        MethodInfo methode = AccessTools.Method(typeof(ZNetScene), MethodeDuJeu, new Type[] { typeof(ZDO) });
        Patches infos = methode == null ? null : Harmony.GetPatchInfo(methode);
        // Applied only if PatchAll did not throw, the method resolves, and one of its prefixes is
        // owned by ModGuid.
        posee = !greffeRefusee && infos != null && infos.Prefixes.Any(patch => patch.owner == ModGuid);
        if (!posee)
        {
            return francais
                ? "Greffe NON posée sur ZNetScene.CreateObject : ce mod ne fait rien. Le jeu a sans doute changé, il faut une nouvelle version du mod."
                : "Patch NOT applied to ZNetScene.CreateObject: this mod does nothing. The game has probably changed, a new version of the mod is needed.";
        }
        // Owners covers every kind of patch on the method, not only prefixes.
        string[] autres = infos.Owners.Where(owner => owner != ModGuid).ToArray();
        return francais
            ? "Greffe posée sur ZNetScene.CreateObject. Autres mods greffés au même endroit : "
                + (autres.Length == 0 ? "aucun" : string.Join(", ", autres))
                + ". Actif : " + (actif ? "oui" : "non") + "."
            : "Patch applied to ZNetScene.CreateObject. Other mods patched at the same place: "
                + (autres.Length == 0 ? "none" : string.Join(", ", autres))
                + ". Active: " + (actif ? "yes" : "no") + ".";
    }

    private void OnApplicationQuit()
    {
        if (suivi.TotalIgnores > 0)
        {
            Logger.LogInfo("À la fermeture du jeu, " + suivi.Etat(true) + ".");
        }
    }

    private void Update()
    {
        // Non-null at most once per elapsed period that had silenced objects (see Suivi.Resume).
        string resume = suivi.Resume(Time.realtimeSinceStartup);
        if (resume != null)
        {
            Logger.LogInfo(resume);
        }
        // Because dateNotee latches, the day is stored once per session, on the first silenced
        // object; a session running past midnight keeps that earlier day.
        if (!dateNotee && suivi.TotalIgnores > 0)
        {
            dateNotee = true;
            // On ne note la date qu'à l'arrivée de quelque chose à taire, et
            // on n'écrit que si elle change.
            string aujourdhui = Aujourdhui();
            if (dernierSilence.Value != aujourdhui)
            {
                dernierSilence.Value = aujourdhui;
            }
        }
        // Waits until a local player and the message HUD exist so the notice can be shown, then
        // checks once. With DernierSilence empty, days count from PremierLancement; with it set,
        // from that day; 30 or more days gives the notice, and an unparsable date gives none.
        if (!retraitDit && Player.m_localPlayer != null && MessageHud.instance != null)
        {
            retraitDit = true;
            if (Regles.ARetirer(Aujourdhui(), premierLancement.Value, dernierSilence.Value))
            {
                Logger.LogWarning("CyriVan Canons n'a rien eu à taire depuis 30 jours : ce mod peut être retiré.");
                MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft,
                    Langue.T(
                        "CyriVan Canons n'a rien eu à taire depuis 30 jours : ce mod peut être retiré.",
                        "CyriVan Canons has had nothing to silence for 30 days: this mod can be removed."));
            }
        }
    }

    private static string Aujourdhui()
    {
        // Invariant culture keeps the stored text parseable whatever the system locale.
        return DateTime.Now.ToString(FormatDate, CultureInfo.InvariantCulture);
    }

    // Réponse à « canons » : dans la console du jeu, puis dans le journal.
    private void Repondre(Terminal terminal, string texte)
    {
        if (terminal != null)
        {
            terminal.AddString(texte);
        }
        // Also logged when a terminal is given, so the answer appears in both places.
        Logger.LogMessage(texte);
    }

    private class CommandeCanons : ConsoleCommand
    {
        public override string Name => "canons";
        public override string Help => Langue.T(
            "canons : état du correctif. canons on / canons off : l'activer ou le couper sans relancer le jeu.",
            "canons: status of the fix. canons on / canons off: turn it on or off without restarting the game.");

        public override void Run(string[] args, Terminal context)
        {
            try
            {
                bool francais = Langue.Francais;
                // Only the first argument is read, case-insensitively; further arguments are
                // ignored.
                string argument = args.Length == 0 ? "" : args[0].ToLowerInvariant();
                if (argument == "on" || argument == "off")
                {
                    // Writing the setting fires the SettingChanged handler from Awake, so actif is
                    // already updated when the status below is printed.
                    instance.reglageActif.Value = argument == "on";
                }
                else if (argument != "")
                {
                    instance.Repondre(context, francais
                        ? "canons : « " + argument + " » n'existe pas. Écris canons, canons on ou canons off."
                        : "canons: \"" + argument + "\" does not exist. Type canons, canons on or canons off.");
                    return;
                }
                // Status text follows the game language read once at the top of Run.
                string etat = EtatDeLaGreffe(out _, francais);
                instance.Repondre(context, ModNom + " " + ModVersion
                    + (francais ? " : " + (actif ? "actif" : "coupé") : ": " + (actif ? "on" : "off"))
                    + ". " + etat);
                instance.Repondre(context, suivi.Etat(francais));
            }
            catch (Exception erreur)
            {
                // Errors are logged and not rethrown.
                instance.Logger.LogError(erreur);
            }
        }
    }
}
