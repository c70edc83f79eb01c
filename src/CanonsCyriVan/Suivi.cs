/*
 * Tracks, per prefab number, creations that were skipped, both since launch and for the current
 * summary period, and decides on each call whether creation may proceed. A number is let through
 * once and remembered in a set; after that, every attempt is counted in a Compte keyed by the
 * number, holding total and period attempts plus capped sets of distinct objects. Resume is polled
 * with an increasing clock: it opens a period at the first poll with pending ignores and, once
 * periode has elapsed, returns a summary and clears the period counters. Etat reports the
 * since-launch totals.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CanonsCyriVan;

// Ce que le jeu a dû passer sous silence : numéro de modèle, nombre d'objets
// différents, nombre de tentatives. La période agrège ce qui s'est passé
// entre deux annonces.
public sealed class Suivi<TObjet>
{
    private readonly double periode;
    private readonly int objetsMax;
    /// <summary>
    /// Numbers are never removed, so each unknown number passes through at most once per instance.
    /// </summary>
    private readonly HashSet<int> signales = new HashSet<int>();
    private readonly Dictionary<int, Compte> comptes = new Dictionary<int, Compte>();

    private bool periodeOuverte;
    private double debutPeriode;
    private long ignoresPeriode;

    private sealed class Compte
    {
        public long Tentatives;
        public long TentativesPeriode;
        /// <summary>
        /// Both object sets stop growing at objetsMax while the attempt counters keep rising.
        /// </summary>
        public readonly HashSet<TObjet> Objets = new HashSet<TObjet>();
        public readonly HashSet<TObjet> ObjetsPeriode = new HashSet<TObjet>();
    }

    public long TotalIgnores { get; private set; }

    public Suivi(double periode, int objetsMax = 10000)
    {
        this.periode = periode;
        this.objetsMax = objetsMax;
    }

    public bool DejaSignale(int numero)
    {
        return signales.Contains(numero);
    }

    public void Signale(int numero)
    {
        signales.Add(numero);
    }

    // Le patch rend la main à la création selon les règles ; la première
    // fois qu'un modèle inconnu passe, il est noté, ensuite il est compté.
    public bool LaisserFaire(bool actif, int numero, bool modeleConnu, TObjet objet)
    {
        // Only unknown prefabs look up the set; a known one passes regardless.
        bool dejaSignale = !modeleConnu && DejaSignale(numero);
        if (Regles.LaisserFaire(actif, numero, modeleConnu, dejaSignale))
        {
            // Marks the number only when it passed for not yet being signalled. Example: unknown
            // number N, first call returns true and adds N; the next call finds N, every rule term
            // is false, so it is counted and returns false.
            if (actif && numero != 0 && !modeleConnu)
            {
                Signale(numero);
            }
            return true;
        }
        Ignore(numero, objet);
        return false;
    }

    public void Ignore(int numero, TObjet objet)
    {
        if (!comptes.TryGetValue(numero, out Compte compte))
        {
            compte = new Compte();
            comptes[numero] = compte;
        }
        compte.Tentatives++;
        compte.TentativesPeriode++;
        if (compte.Objets.Count < objetsMax)
        {
            compte.Objets.Add(objet);
        }
        if (compte.ObjetsPeriode.Count < objetsMax)
        {
            compte.ObjetsPeriode.Add(objet);
        }
        TotalIgnores++;
        ignoresPeriode++;
    }

    public long Tentatives(int numero)
    {
        return comptes.TryGetValue(numero, out Compte compte) ? compte.Tentatives : 0;
    }

    public int Objets(int numero)
    {
        return comptes.TryGetValue(numero, out Compte compte) ? compte.Objets.Count : 0;
    }

    // Non null s'il faut annoncer ce qui s'est passé depuis l'annonce précédente.
    // maintenant est le chronomètre du jeu (voir Plugin.Update).
    public string Resume(double maintenant)
    {
        // With nothing pending, closes any open period so the next one starts at the next poll
        // with pending ignores, not at an old time.
        if (ignoresPeriode == 0)
        {
            periodeOuverte = false;
            return null;
        }
        if (!periodeOuverte)
        {
            periodeOuverte = true;
            debutPeriode = maintenant;
        }
        // Example with periode 60: first pending poll at 100 opens the period; polls up to 159.9
        // return null; the poll at 160 returns the summary.
        if (maintenant - debutPeriode < periode)
        {
            return null;
        }

        var texte = new StringBuilder();
        // The header is always French and shows periode, not the real elapsed time, which can be
        // longer.
        texte.Append("objets inconnus passés sous silence en ").Append(Nombre(periode)).Append(" s : ");
        bool premier = true;
        foreach (var entree in comptes)
        {
            Compte compte = entree.Value;
            if (compte.TentativesPeriode == 0)
            {
                continue;
            }
            if (!premier)
            {
                texte.Append(" ; ");
            }
            premier = false;
            Decrire(texte, entree.Key, compte.ObjetsPeriode.Count, compte.TentativesPeriode);
            // Only the period counters reset; totals for Etat are kept.
            compte.TentativesPeriode = 0;
            compte.ObjetsPeriode.Clear();
        }
        ignoresPeriode = 0;
        periodeOuverte = false;
        return texte.ToString();
    }

    public string Etat(bool francais = true)
    {
        if (comptes.Count == 0)
        {
            return francais
                ? "aucun objet inconnu passé sous silence depuis le lancement"
                : "no unknown object silenced since launch";
        }
        var texte = new StringBuilder(francais ? "passés sous silence depuis le lancement : " : "silenced since launch: ");
        bool premier = true;
        foreach (var entree in comptes)
        {
            if (!premier)
            {
                texte.Append(" ; ");
            }
            premier = false;
            Decrire(texte, entree.Key, entree.Value.Objets.Count, entree.Value.Tentatives, francais);
        }
        return texte.ToString();
    }

    private void Decrire(StringBuilder texte, int numero, int objets, long tentatives, bool francais = true)
    {
        texte.Append(numero.ToString(CultureInfo.InvariantCulture));
        string nom = Regles.NomConnu(numero, francais);
        if (nom != null)
        {
            texte.Append(" (").Append(nom).Append(')');
        }
        texte.Append(francais ? " : " : ": ");
        // Reaching the cap means further distinct objects were not recorded, hence "at least".
        if (objets >= objetsMax)
        {
            texte.Append(francais ? "au moins " : "at least ");
        }
        texte.Append(objets).Append(francais ? " objet(s), " : " object(s), ")
             .Append(tentatives).Append(francais ? " tentative(s)" : " attempt(s)");
    }

    private static string Nombre(double valeur)
    {
        // "0.#" prints 60 as "60" and 2.5 as "2.5".
        return valeur.ToString("0.#", CultureInfo.InvariantCulture);
    }
}
