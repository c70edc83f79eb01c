// La part du chargeur BepInEx et du jeu, sur les stand-ins de stubs/, et rien de plus.
// Arguments : la langue du jeu (English ou French), puis le modèle de chaque objet du monde.
// Chaque ligne de l'entrée standard est tapée dans la console du jeu.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using CanonsCyriVan;
using UnityEngine;

Localization.instance = new Localization(args.Length > 0 ? args[0] : "English");
var scene = new ZNetScene(new[] { "Wood", "Stone", "Resin" }.Select(Regles.Numero));
var monde = args.Skip(1).Select((nom, i) => new ZDO(new ZDOID(1, (uint)i + 1), Regles.Numero(nom))).ToList();

var chargeur = new GameObject();
chargeur.AddComponent<Plugin>();
Player.m_localPlayer = new Player();
MessageHud.instance = new MessageHud();

var console = new Terminal();
var lignes = new BlockingCollection<string>();
new Thread(() =>
{
    string ligne;
    while ((ligne = Console.ReadLine()) != null)
    {
        lignes.Add(ligne);
    }
    lignes.CompleteAdding();
}) { IsBackground = true }.Start();

// Une dizaine d'images par seconde ; le jeu retente chaque image les objets qu'il n'a pas pu créer.
while (!lignes.IsCompleted)
{
    monde.RemoveAll(zdo => scene.CreateObject(zdo) != null);
    chargeur.SendMessage("Update");
    if (lignes.TryTake(out string ligne))
    {
        Console.WriteLine("> " + ligne);
        console.TryRunCommand(ligne);
    }
    Thread.Sleep(100);
}
chargeur.SendMessage("OnApplicationQuit");
