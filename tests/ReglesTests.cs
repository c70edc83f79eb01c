/*
 * These facts check the rules on their own, with no plugin loaded: the model-name hash, the names
 * of the two cannonball models, when an object is left to the game, when thirty days without a
 * silence call for removal, and the per-model counts and summaries that Suivi keeps.
 */
using CanonsCyriVan;
using Xunit;

public class ReglesTests
{
    [Fact]
    public void NumeroHacheLesPositionsPairesEtImpaires()
    {
        // The expected values show two running values, each starting at 5381 and, for each
        // character, multiplied by 33 then XORed with it; even positions feed the first value, odd
        // positions the second, and the result is first + second * 1566083941, wrapping on
        // overflow.
        const int h = 5381 * 33;
        Assert.Equal(unchecked(5381 + 5381 * 1566083941), Regles.Numero(""));
        Assert.Equal(unchecked((h ^ 'a') + (h ^ 'b') * 1566083941), Regles.Numero("ab"));
        // Longueur impaire : le dernier caractère ne nourrit que h.
        Assert.Equal(unchecked((((h ^ 'a') * 33) ^ 'c') + (h ^ 'b') * 1566083941), Regles.Numero("abc"));
        // Un NUL, pair ou impair, finit le nom.
        Assert.Equal(unchecked((h ^ 'a') + 5381 * 1566083941), Regles.Numero("a\0b"));
        Assert.Equal(Regles.Numero("ab"), Regles.Numero("ab\0c"));
    }

    [Fact]
    public void NomConnuNommeLesDeuxBoulets()
    {
        int plein = Regles.Numero("ValheimVehicles_Cannonball_Solid_Projectile");
        int explosif = Regles.Numero("ValheimVehicles_Cannonball_Explosive_Projectile");
        Assert.Equal("boulet plein de ValheimRAFT", Regles.NomConnu(plein));
        Assert.Equal("ValheimRAFT solid cannonball", Regles.NomConnu(plein, false));
        Assert.Equal("boulet explosif de ValheimRAFT", Regles.NomConnu(explosif));
        Assert.Equal("ValheimRAFT explosive cannonball", Regles.NomConnu(explosif, false));
        Assert.Null(Regles.NomConnu(Regles.Numero("Wood")));
    }

    /// <summary>
    /// Each row changes one input from the first row: only an active plugin, a non-zero number, a
    /// model without a prefab and an earlier report give false; turning any of these around leaves
    /// the object to the game.
    /// </summary>
    [Theory]
    [InlineData(true, 5, false, true, false)]
    [InlineData(true, 5, false, false, true)]
    [InlineData(false, 5, false, true, true)]
    [InlineData(true, 0, false, true, true)]
    [InlineData(true, 5, true, true, true)]
    public void SeulUnModeleInconnuDejaSignaleEstTu(bool actif, int numero, bool connu, bool signale, bool laisser)
    {
        Assert.Equal(laisser, Regles.LaisserFaire(actif, numero, connu, signale));
    }

    /// <summary>
    /// With DernierSilence empty, the count starts from PremierLancement: January 30 is 29 days and
    /// gives false, January 31 is 30 days and gives true. A DernierSilence of January 2 brings the
    /// count back to 29 days. A DernierSilence written in another form, or a today that is not a
    /// date, gives false.
    /// </summary>
    [Theory]
    [InlineData("2026-01-30", "2026-01-01", "", false)]
    [InlineData("2026-01-31", "2026-01-01", "", true)]
    [InlineData("2026-01-31", "2026-01-01", "2026-01-02", false)]
    [InlineData("2026-01-31", "2026-01-01", "02/01/2026", false)]
    [InlineData("hier", "2026-01-01", "", false)]
    public void RetraitApresTrenteJoursSansSilence(string aujourdhui, string premier, string dernier, bool retirer)
    {
        Assert.Equal(retirer, Regles.ARetirer(aujourdhui, premier, dernier));
    }

    [Fact]
    public void SuiviLaisseLaPremiereVueAuJeuPuisTait()
    {
        var suivi = new Suivi<int>(60);
        // Coupé : rien n'est noté, la première vue après on reste au jeu.
        Assert.True(suivi.LaisserFaire(false, 7, false, 1));
        // The first sight of 7 while active is left to the game, and the second is silenced; model
        // 8, which is known, is left to the game, so TotalIgnores is 1.
        Assert.True(suivi.LaisserFaire(true, 7, false, 1));
        Assert.False(suivi.LaisserFaire(true, 7, false, 1));
        Assert.True(suivi.LaisserFaire(true, 8, true, 1));
        Assert.Equal(1, suivi.TotalIgnores);
    }

    [Fact]
    public void ResumeParPeriodeDeSoixanteSecondes()
    {
        var suivi = new Suivi<int>(60);
        Assert.Null(suivi.Resume(0));
        suivi.Ignore(7, 1);
        // The period opens at the first Resume that sees an ignored object, here 10 s, so 69 s is
        // still inside it and 70 s closes it.
        Assert.Null(suivi.Resume(10));
        Assert.Null(suivi.Resume(69));
        Assert.Equal("objets inconnus passés sous silence en 60 s : 7 : 1 objet(s), 1 tentative(s)", suivi.Resume(70));
        // Période sans rien : abandonnée ; la suivante s'ouvre au Resume qui voit le silence.
        Assert.Null(suivi.Resume(200));
        suivi.Ignore(7, 2);
        Assert.Null(suivi.Resume(300));
        Assert.Null(suivi.Resume(359));
        Assert.Equal("objets inconnus passés sous silence en 60 s : 7 : 1 objet(s), 1 tentative(s)", suivi.Resume(360));
    }

    [Fact]
    public void EtatDitAuMoinsAuPlafondDansLesDeuxLangues()
    {
        // The second argument caps the objects counted per model at 2, so three objects show as
        // "at least 2", while all 3 attempts are still counted.
        var suivi = new Suivi<int>(60, 2);
        Assert.Equal("aucun objet inconnu passé sous silence depuis le lancement", suivi.Etat());
        Assert.Equal("no unknown object silenced since launch", suivi.Etat(false));
        int numero = Regles.Numero(Regles.BouletExplosif);
        foreach (int objet in new[] { 1, 2, 3 })
        {
            suivi.Ignore(numero, objet);
        }
        Assert.Equal("passés sous silence depuis le lancement : " + numero + " (boulet explosif de ValheimRAFT) : au moins 2 objet(s), 3 tentative(s)", suivi.Etat());
        Assert.Equal("silenced since launch: " + numero + " (ValheimRAFT explosive cannonball): at least 2 object(s), 3 attempt(s)", suivi.Etat(false));
    }
}
