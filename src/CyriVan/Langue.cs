using System;

namespace CyriVan;

internal static class Langue
{
    // Le jeu donne sa langue au singleton Localization ; s'il n'est pas
    // encore prêt, on retombe sur l'anglais.
    internal static bool Francais
    {
        get
        {
            try
            {
                // Valeur du fichier de langue du jeu, pas un mot d'interface.
                return Localization.instance.GetSelectedLanguage() == "French";
            }
            catch (Exception)
            {
                // Any failure, including Localization not being ready yet, falls back to English.
                return false;
            }
        }
    }

    internal static string T(string francais, string anglais)
    {
        return Francais ? francais : anglais;
    }

    // La description d'un réglage, en anglais puis en français.
    internal static string Reglage(string anglais, string francais)
    {
        // Built once at bind time, so both languages are shown whatever the game's language is.
        return anglais + "\nFR : " + francais;
    }
}
