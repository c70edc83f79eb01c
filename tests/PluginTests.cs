/*
 * Two test classes share one loaded plugin: the Jeu fixture points the settings folder at a fresh
 * temporary directory, seeds the settings file, then loads the plugin and runs one Update while
 * recording all console output. Through IClassFixture, every fact in PluginTests works on that
 * same instance, so the patch, the counters and the settings carry over from fact to fact. Capter
 * records console output. Taper runs one console line. Objet gives each new object a fresh ID. A
 * fact that turns the plugin off turns it back on in finally, so the facts that run after it still
 * see it active.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using BepInEx;
using CanonsCyriVan;
using HarmonyLib;
using UnityEngine;
using Xunit;

// Le plugin chargé une seule fois, comme par BepInEx : ses statiques et sa greffe durent tout le test.
public sealed class Jeu
{
    public readonly string Dossier = Directory.CreateTempSubdirectory().FullName;
    public readonly GameObject Chargeur = new GameObject();
    public readonly ZNetScene Scene = new ZNetScene(new[] { Regles.Numero("Wood") });
    public readonly string Demarrage;
    private uint dernier;

    public Jeu()
    {
        // This must come before AddComponent, because the BaseUnityPlugin constructor builds the
        // settings file path from Paths.ConfigPath.
        Paths.ConfigPath = Dossier;
        // The seeded DernierSilence is long past and there is no PremierLancement, so the facts
        // expect the load to write today's date as PremierLancement and to warn about 30 days with
        // nothing silenced.
        File.WriteAllText(Path.Combine(Dossier, "cyrivan.canons.cfg"), "[Suivi]\nDernierSilence = 2020-01-01\n");
        Localization.instance = new Localization("French");
        Demarrage = Capter(() =>
        {
            Chargeur.AddComponent<Plugin>();
            Player.m_localPlayer = new Player();
            MessageHud.instance = new MessageHud();
            Chargeur.SendMessage("Update");
        });
    }

    public string Fichier => File.ReadAllText(Path.Combine(Dossier, "cyrivan.canons.cfg"));

    public static string Aujourdhui => DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    public static string Capter(Action action)
    {
        // The earlier writer is restored in finally, so an assertion that fails inside the action
        // still gives the console back.
        var avant = Console.Out;
        var sortie = new StringWriter();
        Console.SetOut(sortie);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(avant);
        }
        return sortie.ToString();
    }

    public ZDO Objet(string modele) => new ZDO(new ZDOID(1, ++dernier), Regles.Numero(modele));

    /// <summary>
    /// A new Terminal for each line works because the command table in Terminal is static.
    /// </summary>
    public string Taper(string ligne) => Capter(() => new Terminal().TryRunCommand(ligne));
}

public class PluginTests : IClassFixture<Jeu>
{
    private readonly Jeu jeu;

    public PluginTests(Jeu jeu)
    {
        this.jeu = jeu;
    }

    [Fact]
    public void ChargementPoseLaGreffeEtNoteLePremierLancement()
    {
        var infos = Harmony.GetPatchInfo(typeof(ZNetScene).GetMethod("CreateObject"));
        Assert.Contains(infos.Prefixes, patch => patch.owner == Plugin.ModGuid);
        Assert.Contains("Greffe posée sur ZNetScene.CreateObject. Autres mods greffés au même endroit : aucun. Actif : oui.", jeu.Demarrage);
        Assert.Contains("PremierLancement = " + Jeu.Aujourdhui, jeu.Fichier);
    }

    [Fact]
    public void UnModeleInconnuEstLaisseAuJeuUneFoisPuisTu()
    {
        // Two objects share one unknown model, so across both calls the game's Missing prefab line
        // is expected only once, and Wood, which the scene knows, still gets an object.
        ZDO premier = jeu.Objet("Silence_Inconnu"), second = jeu.Objet("Silence_Inconnu");
        GameObject connu = null;
        string sortie = Jeu.Capter(() =>
        {
            Assert.Null(jeu.Scene.CreateObject(premier));
            Assert.Null(jeu.Scene.CreateObject(second));
            connu = jeu.Scene.CreateObject(jeu.Objet("Wood"));
        });
        Assert.Single(Regex.Matches(sortie, "Missing prefab"));
        Assert.NotNull(connu);
        // With the plugin off, even the object that was silenced before reaches the game's own
        // Missing prefab line.
        jeu.Taper("canons off");
        try
        {
            Assert.Contains("Missing prefab", Jeu.Capter(() => jeu.Scene.CreateObject(second)));
        }
        finally
        {
            jeu.Taper("canons on");
        }
    }

    [Fact]
    public void CanonsDonneLEtatEtChangeLeReglage()
    {
        // The order a, b, b, a gives the first sight of the model to the game and silences the
        // three calls after it, which gives the expected 2 objects and 3 attempts.
        ZDO a = jeu.Objet(Regles.BouletPlein), b = jeu.Objet(Regles.BouletPlein);
        Jeu.Capter(() => Array.ForEach(new[] { a, b, b, a }, zdo => jeu.Scene.CreateObject(zdo)));
        string etat = jeu.Taper("canons");
        Assert.Contains("CyriVan Canons 1.0.1 : actif. Greffe posée", etat);
        Assert.Contains(Regles.Numero(Regles.BouletPlein) + " (boulet plein de ValheimRAFT) : 2 objet(s), 3 tentative(s)", etat);
        string refus = jeu.Taper("canons oops");
        Assert.Contains("canons : « oops » n'existe pas.", refus);
        Assert.DoesNotContain("Greffe", refus);
        Assert.Contains("Actif = true", jeu.Fichier);
        jeu.Taper("canons off");
        Assert.Contains("Actif = false", jeu.Fichier);
        jeu.Taper("canons on");
        Assert.Contains("Actif = true", jeu.Fichier);
    }

    [Fact]
    public void UnSilenceNoteLaDateDuJour()
    {
        ZDO zdo = jeu.Objet("Date_Inconnu");
        Jeu.Capter(() =>
        {
            jeu.Scene.CreateObject(zdo);
            jeu.Scene.CreateObject(zdo);
            jeu.Chargeur.SendMessage("Update");
        });
        Assert.Contains("DernierSilence = " + Jeu.Aujourdhui, jeu.Fichier);
    }

    [Fact]
    public void TrenteJoursSansRienAnnoncentLeRetrait()
    {
        // Both checks read Demarrage: because of the seeded date, the load warns once through the
        // logger and once as a TopLeft HUD line.
        Assert.Contains("[Warning : CyriVan Canons] CyriVan Canons n'a rien eu à taire depuis 30 jours", jeu.Demarrage);
        Assert.Contains("[TopLeft] CyriVan Canons n'a rien eu à taire depuis 30 jours", jeu.Demarrage);
    }

    [Fact]
    public void LaFermetureDonneLesTotaux()
    {
        ZDO zdo = jeu.Objet("Fermeture_Inconnu");
        string fin = Jeu.Capter(() =>
        {
            jeu.Scene.CreateObject(zdo);
            jeu.Scene.CreateObject(zdo);
            jeu.Chargeur.SendMessage("OnApplicationQuit");
        });
        Assert.Contains("À la fermeture du jeu, passés sous silence depuis le lancement : ", fin);
        Assert.Contains(Regles.Numero("Fermeture_Inconnu") + " : 1 objet(s), 1 tentative(s)", fin);
    }

    [Fact]
    public void LesReponsesSuiventLaLangueDuJeu()
    {
        // The reply follows Localization.instance at the time of answering, with no reload;
        // finally sets French back for the facts that come after.
        Localization.instance = new Localization("English");
        try
        {
            Assert.Contains("CyriVan Canons 1.0.1: on. Patch applied to ZNetScene.CreateObject.", jeu.Taper("canons"));
        }
        finally
        {
            Localization.instance = new Localization("French");
        }
        Assert.Contains("CyriVan Canons 1.0.1 : actif. Greffe posée", jeu.Taper("canons"));
    }
}
