// Stand-in for Unity, the game's engine: just what the plugin and its host call.
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine;

public class MonoBehaviour
{
}

public class GameObject
{
    private readonly List<MonoBehaviour> composants = new List<MonoBehaviour>();

    // Crée le composant et appelle son Awake, comme Unity.
    public T AddComponent<T>() where T : MonoBehaviour, new()
    {
        var composant = new T();
        composants.Add(composant);
        Appeler(composant, "Awake");
        return composant;
    }

    // Appelle la méthode de ce nom, privée ou non, sur chaque composant qui l'a.
    public void SendMessage(string methode)
    {
        foreach (var composant in composants)
        {
            Appeler(composant, methode);
        }
    }

    private static void Appeler(MonoBehaviour composant, string methode)
    {
        composant.GetType()
            .GetMethod(methode, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(composant, null);
    }
}

public static class Time
{
    private static readonly Stopwatch chrono = Stopwatch.StartNew();

    public static float realtimeSinceStartup => (float)chrono.Elapsed.TotalSeconds;
}
