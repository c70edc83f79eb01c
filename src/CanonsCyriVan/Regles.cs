using System.Globalization;

namespace CanonsCyriVan;

// Les règles du correctif, sans aucune dépendance au jeu :
// comme ça, elles se vérifient en débranchant Valheim.
public static class Regles
{
    // Les modèles des boulets ajoutés par ValheimRAFT.
    public const string BouletPlein = "ValheimVehicles_Cannonball_Solid_Projectile";
    public const string BouletExplosif = "ValheimVehicles_Cannonball_Explosive_Projectile";

    /// <summary>
    /// Computed once at type load, so NomConnu only compares integers.
    /// </summary>
    private static readonly int NumeroPlein = Numero(BouletPlein);
    private static readonly int NumeroExplosif = Numero(BouletExplosif);

    // Le hachage des noms de modèles, qui donne le numéro comparé à celui des
    // objets reçus.
    public static int Numero(string nom)
    {
        // Overflow wraps instead of throwing, and the result depends on that wrap-around.
        unchecked
        {
            int h = 5381;
            int h2 = 5381;
            // Characters at even positions feed h and odd ones feed h2, two at a time.
            for (int i = 0; i < nom.Length && nom[i] != 0; i += 2)
            {
                h = ((h << 5) + h) ^ nom[i];
                // An odd-length name or a NUL in the odd slot ends the loop before its odd
                // character is read.
                if (i == nom.Length - 1 || nom[i + 1] == 0)
                {
                    break;
                }
                h2 = ((h2 << 5) + h2) ^ nom[i + 1];
            }
            return h + h2 * 1566083941;
        }
    }

    // Le nom mis dans les messages et dans la commande d'état, pour les deux
    // modèles que ce mod connaît : on sait alors de quoi on parle plutôt que
    // d'un numéro brut.
    public static string NomConnu(int numero, bool francais = true)
    {
        // Any other number returns null, and callers then show only the raw number.
        if (numero == NumeroPlein)
        {
            return francais ? "boulet plein de ValheimRAFT" : "ValheimRAFT solid cannonball";
        }
        if (numero == NumeroExplosif)
        {
            return francais ? "boulet explosif de ValheimRAFT" : "ValheimRAFT explosive cannonball";
        }
        return null;
    }

    // Quand laisser le jeu reprendre la main sur la création d'objet.
    public static bool LaisserFaire(bool actif, int numero, bool modeleConnu, bool dejaSignale)
    {
        // Skipping happens only when the fix is on, the number is non-zero, the model is unknown
        // and it was already reported. The first sighting is always left to the game.
        return !actif || numero == 0 || modeleConnu || !dejaSignale;
    }

    // Le mod peut être retiré quand rien n'a eu besoin de lui depuis assez
    // longtemps. Depuis le dernier silence s'il y en a eu un, sinon depuis le
    // premier lancement.
    public static bool ARetirer(string aujourdhui, string premierLancement, string dernierSilence, int jours = 30)
    {
        // An unreadable date, today's or the reference, never suggests removal.
        if (!Date(aujourdhui, out var maintenant))
        {
            return false;
        }
        // An empty DernierSilence falls back to the first launch.
        if (!Date(string.IsNullOrEmpty(dernierSilence) ? premierLancement : dernierSilence, out var reperePris))
        {
            return false;
        }
        // Both dates are midnights, so this counts whole days. Exactly 30 days after the reference
        // already counts.
        return (maintenant - reperePris).TotalDays >= jours;
    }

    private static bool Date(string texte, out System.DateTime date)
    {
        // Only the exact form yyyy-MM-dd is accepted. Null becomes "" and so fails the parse.
        return System.DateTime.TryParseExact(
            texte ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }
}
