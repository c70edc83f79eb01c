// Stand-in for the game, Valheim: the members that the plugin and its host call, no world and no renderer.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public readonly record struct ZDOID(long UserID, uint ID);

public class ZDO
{
    public ZDOID m_uid;
    private readonly int prefab;

    public ZDO(ZDOID uid, int prefab)
    {
        m_uid = uid;
        this.prefab = prefab;
    }

    public int GetPrefab()
    {
        return prefab;
    }
}

public class ZNetScene
{
    // Les modèles que le jeu connaît, par numéro.
    private readonly Dictionary<int, GameObject> modeles = new Dictionary<int, GameObject>();

    public ZNetScene(IEnumerable<int> numeros)
    {
        foreach (int numero in numeros)
        {
            modeles[numero] = new GameObject();
        }
    }

    public GameObject GetPrefab(int numero)
    {
        return modeles.GetValueOrDefault(numero);
    }

    // Greffée par le plugin : NoInlining, pour que le JIT ne la recopie pas en contournant la greffe.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject CreateObject(ZDO zdo)
    {
        if (GetPrefab(zdo.GetPrefab()) == null)
        {
            Console.WriteLine("Missing prefab " + zdo.GetPrefab() + " for object " + zdo.m_uid.ID);
            return null;
        }
        return new GameObject();
    }
}

public class Player
{
    public static Player m_localPlayer;
}

public class MessageHud
{
    public enum MessageType { TopLeft }

    public static MessageHud instance;

    public void ShowMessage(MessageType type, string texte)
    {
        Console.WriteLine("[" + type + "] " + texte);
    }
}

public class Terminal
{
    private static readonly SortedDictionary<string, (string Aide, Action<string[], Terminal> Lancer)> commandes =
        new SortedDictionary<string, (string, Action<string[], Terminal>)>();

    public static void Inscrire(string nom, string aide, Action<string[], Terminal> lancer)
    {
        commandes[nom] = (aide, lancer);
    }

    public void AddString(string texte)
    {
        Console.WriteLine(texte);
    }

    // Une ligne tapée dans la console : le premier mot est la commande, les autres ses arguments.
    public void TryRunCommand(string ligne)
    {
        string[] mots = ligne.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (mots.Length == 0)
        {
            return;
        }
        if (mots[0] == "help")
        {
            foreach (var commande in commandes)
            {
                AddString(commande.Key + " - " + commande.Value.Aide);
            }
        }
        else if (commandes.TryGetValue(mots[0], out var trouvee))
        {
            trouvee.Lancer(mots[1..], this);
        }
        else
        {
            AddString("Unknown command: " + mots[0]);
        }
    }
}

public class Localization
{
    public static Localization instance;
    private readonly string langue;

    public Localization(string langue)
    {
        this.langue = langue;
    }

    public string GetSelectedLanguage()
    {
        return langue;
    }
}
