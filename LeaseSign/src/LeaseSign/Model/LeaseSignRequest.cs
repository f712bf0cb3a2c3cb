/*
 * Holds the lease form as plain data in several shapes: the full editable request, a summary row
 * for lists, a status view that adds per-party status codes, and the result of a validation call
 * with its cost and PDF field. LeaseSignRequest is serialized with Newtonsoft.Json, and every
 * member marked JsonIgnore is either derived from other members or kept only in memory. In
 * LeaseSignRequest, one shared flag, BailDureeIndeterminee, decides whether the fixed-term dates
 * or the open-ended start date are exposed. That flag is not serialized, so after deserialization
 * it is rebuilt from whichever date setter last receives a non-null value, and the order of the
 * JSON properties matters. The list and status classes only add formatting helpers that join
 * address and name parts into display strings.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace LeaseSign.Model
{
    /// <summary>
    /// Editable lease data; Locataire-side utility flags are computed rather than stored, so only
    /// the Locateur side of each pair goes through JSON.
    /// </summary>
    public class LeaseSignRequest
    {
        public string Language { get; set; }
        public string Note { get; set; }
        public string Locateur1Nom { get; set; }
        public string Locateur1No { get; set; }
        public string Locateur1Rue { get; set; }
        public string Locateur1App { get; set; }
        public string Locateur1Municipalite { get; set; }
        public string Locateur1CodePostal { get; set; }
        public string Locateur1NoDeTelephone { get; set; }
        public string Locateur1AutreNoDeTelephoneCellulaire { get; set; }
        public string Locateur1AdresseDeCourriel { get; set; }
        public string Locateur2Nom { get; set; }
        public string Locateur2No { get; set; }
        public string Locateur2Rue { get; set; }
        public string Locateur2App { get; set; }
        public string Locateur2Municipalite { get; set; }
        public string Locateur2CodePostal { get; set; }
        public string Locateur2NoDeTelephone { get; set; }
        public string Locateur2AutreNoDeTelephoneCellulaire { get; set; }
        public string Locateur2AdresseDeCourriel { get; set; }
        public string LocateurRepresentant { get; set; }
        public string Locataire1Nom { get; set; }
        public string Locataire1No { get; set; }
        public string Locataire1Rue { get; set; }
        public string Locataire1App { get; set; }
        public string Locataire1Municipalite { get; set; }
        public string Locataire1CodePostal { get; set; }
        public string Locataire1NoDeTelephone { get; set; }
        public string Locataire1AutreNoDeTelephoneCellulaire { get; set; }
        public string Locataire1AdresseDeCourriel { get; set; }
        public string Locataire2Nom { get; set; }
        public string Locataire2No { get; set; }
        public string Locataire2Rue { get; set; }
        public string Locataire2App { get; set; }
        public string Locataire2Municipalite { get; set; }
        public string Locataire2CodePostal { get; set; }
        public string Locataire2NoDeTelephone { get; set; }
        public string Locataire2AutreNoDeTelephoneCellulaire { get; set; }
        public string Locataire2AdresseDeCourriel { get; set; }
        public string LogementNo { get; set; }
        public string LogementRue { get; set; }
        public string LogementApp { get; set; }
        public string LogementMunicipalite { get; set; }
        public string LogementCodePostal { get; set; }
        /// <summary>
        /// sbyte? limits counts to -128..127; a JSON number outside that range makes
        /// deserialization fail rather than wrap.
        /// </summary>
        public sbyte? LogementNombreDePièces { get; set; }
        public bool? LogementChkHabitationSeulementOui { get; set; }
        public bool? LogementChkCoproprieteDiviseOui { get; set; }
        public string LogementActivitesProfessionnelleCommerciale { get; set; }
        public bool LogementChkStatExt { get; set; }
        public bool LogementChkRemiseRangement { get; set; }
        public bool LogementChkStatInt { get; set; }
        public sbyte? LogementNombreDePlacesExt { get; set; }
        public string LogementEmplacements { get; set; }
        public bool LogementMeublesOui { get; set; }
        public string LogementEmplacements2 { get; set; }
        public sbyte? LogementNombreDePlacesInt { get; set; }
        public bool LogementChkLaveuse { get; set; }
        public bool LogementChkCommodes { get; set; }
        public bool LogementChkCuisiniere { get; set; }
        public bool LogementChkSecheuse { get; set; }
        public bool LogementChkCanapes { get; set; }
        public bool LogementChkMicroOndes { get; set; }
        public bool LogementChkFauteuils { get; set; }
        public bool LogementChkLaveVaisselle { get; set; }
        public bool LogementChkTables { get; set; }
        public bool LogementChkLits { get; set; }
        public bool LogementChkRefrigerateur { get; set; }
        public bool LogementChkChaises { get; set; }
        public string LogementRemise { get; set; }
        public string LogementAccessoires { get; set; }
        public string LogementAutres1 { get; set; }
        public sbyte? LogementCommodesNb { get; set; }
        public sbyte? LogementCanapesNb { get; set; }
        public sbyte? LogementTablesNb { get; set; }
        public string LogementAutres2 { get; set; }
        public sbyte? LogementFauteuilsNb { get; set; }
        public sbyte? LogementLitsNb { get; set; }
        public string LogementAutres3 { get; set; }
        public string LogementAutres4 { get; set; }
        public sbyte? LogementChaisesNb { get; set; }
        public string LogementLitsFormat { get; set; }
        public string DureeBail { get; set; }
        public string NoFormulaire { get; set; }
        /// <summary>
        /// Loyer, Services and LoyerTotal are stored separately; nothing in this class adds Loyer
        /// and Services into LoyerTotal.
        /// </summary>
        public decimal? Loyer { get; set; }
        public bool ChkSubventionOui { get; set; }
        public decimal? Services { get; set; }
        /// <summary>
        /// Defaults to true, so a JSON payload that omits this key leaves it true rather than
        /// false.
        /// </summary>
        public bool ChkServicesMois { get; set; } = true;
        public decimal? LoyerTotal { get; set; }
        public bool ChkLoyerTotalMois { get; set; } = true;
        public string Subvention { get; set; }
        public bool ChkPaiementDeLaSemaine { get; set; }
        /// <summary>
        /// Kept as a raw nullable code; this class gives no meaning to its values.
        /// </summary>
        public int? ModePaiement { get; set; }
        public bool ChkChequesPostdatesOui { get; set; }
        public DateTime? PremierTerme { get; set; }
        public string AutreTermesPaiement { get; set; }
        public string ModePaiementAutre { get; set; }
        public string AccesTerrain { get; set; }
        /// <summary>
        /// Like the other true-defaulted flags, this starts true on every new instance and stays
        /// true unless the payload sets it.
        /// </summary>
        public bool ChkLoyerMois { get; set; } = true;
        /// <summary>
        /// Only the Locateur side is stored; the paired Locataire property below is its negation.
        /// </summary>
        public bool ChkChauffageLocateur { get; set; }
        [JsonIgnore]
        public bool ChkChauffageLocataire { get => !ChkChauffageLocateur; }
        public bool ChkTaxeEauLocateur { get; set; }
        [JsonIgnore]
        public bool ChkTaxeEauLocataire { get => !ChkTaxeEauLocateur; }
        public bool ChkChauffageElectricite { get; set; }
        public bool ChkChauffageGaz { get; set; }
        public bool ChkDeneigementStationnementLocateur { get; set; }
        [JsonIgnore]
        public bool ChkDeneigementStationnementLocataire { get => !ChkDeneigementStationnementLocateur; }
        public bool ChkElectriciteLocateur { get; set; }
        public bool ChkDeneigementBalconLocateur { get; set; }
        [JsonIgnore]
        public bool ChkDeneigementBalconLocataire { get => !ChkDeneigementBalconLocateur; }
        public bool ChkChauffeEauLocationLocateur { get; set; }
        public bool ChkDeneigementEntreeLocateur { get; set; }
        [JsonIgnore]
        public bool ChkDeneigementEntreeLocataire { get => !ChkDeneigementEntreeLocateur; }
        public bool ChkEauChaudeLocateur { get; set; }
        [JsonIgnore]
        public bool ChkEauChaudeLocataire { get => !ChkEauChaudeLocateur; }
        public bool ChkDeneigementEscalierLocateur { get; set; }
        [JsonIgnore]
        public bool ChkDeneigementEscalierLocataire { get => !ChkDeneigementEscalierLocateur; }
        public bool ChkAccesTerrainOui { get; set; }
        public string LieuPaiement { get; set; }
        public DateTime? ReglementImmeubleDate { get; set; }
        [JsonIgnore]
        public DateTime ReglementImmeubleDateBind { get => ReglementImmeubleDate ?? DateTime.Now; set => ReglementImmeubleDate = value; }
        public DateTime? ReglementImmeubleCdDate { get; set; }
        [JsonIgnore]
        public DateTime ReglementImmeubleCdDateBind { get => ReglementImmeubleCdDate ?? DateTime.Now; set => ReglementImmeubleCdDate = value; }
        public string TravauxAvant1 { get; set; }
        public string TravauxBail1 { get; set; }
        public string Concierge { get; set; }
        public string ConciergeNom { get; set; }
        public string ConciergeTelephone { get; set; }
        public string ConciergeCourriel { get; set; }
        public string ConciergeTelephoneAutre { get; set; }
        public bool ChkChauffageMazout { get; set; }
        public bool ChkGazLocateur { get; set; }
        [JsonIgnore]
        public bool ChkGazLocataire { get => !ChkGazLocateur; }
        [JsonIgnore]
        public bool ChkElectriciteLocataire { get => !ChkElectriciteLocateur; }
        [JsonIgnore]
        public bool ChkChauffeEauLocationLocataire { get => !ChkChauffeEauLocationLocateur; }
        public bool ChkAnimauxOui { get; set; }
        public string Animaux { get; set; }
        public string AutresConditions { get; set; }
        public bool Chk5Ans { get; set; }
        public bool ChkAffectation5Ans { get; set; }
        public DateTime? DateHabitation2 { get; set; }
        [JsonIgnore]
        public DateTime DateHabitation2Bind { get => DateHabitation2 ?? DateTime.Now; set => DateHabitation2 = value; }
        public bool ChkDernierLoyerParMois { get; set; }
        public bool ChkDernierLoyerParSemaine { get; set; }
        public bool ChkDernierLoyerAutre { get; set; }
        public bool ChkDernierLoyerMemesConditionsOui { get; set; }
        public DateTime? DateHabitation1 { get; set; }
        [JsonIgnore]
        public DateTime DateHabitation1Bind { get => DateHabitation1 ?? DateTime.Now; set => DateHabitation1 = value; }
        public string DernierLoyer { get; set; }
        public string DernierLoyerAutre { get; set; }
        public string DernierLoyerConditions1 { get; set; }
        public bool ChkSolidairementOui { get; set; }
        /// <summary>
        /// Unlike the Locateur/Locataire pairs, this Oui/Non pair is two stored flags, each
        /// serialized as given.
        /// </summary>
        public bool ChkSolidairementNon { get; set; }
        public string AutreSignataire1Nom { get; set; }
        public string AutreSignataire1Qualite { get; set; }
        public string AutreSignataire2Nom { get; set; }
        public string AutreSignataire2Qualite { get; set; }
        public string NomConjoint { get; set; }
        public bool ChkPaiementDuMois { get; set; } = true;
        public bool ReglementImmeubleGARDAVIA { get; set; }
        public decimal? FraisNSF { get; set; }
        [JsonIgnore]
        public DateTime? DateDebutNotNull { get; set; }
        /// <summary>
        /// The getter hides the stored start date (returns null) while BailDureeIndeterminee is
        /// true. Example: DateDebutNotNull set, flag true, so DateDebut reads null and serializes
        /// as null.
        /// </summary>
        public DateTime? DateDebut { get => !BailDureeIndeterminee ? DateDebutNotNull : null; set 
            {
                // Assigned before the check, so setting null clears the stored start date but
                // leaves the flag as it was.
                DateDebutNotNull = value;
                // Only a non-null value switches the lease to a fixed term; a null from JSON must
                // not undo an open-ended flag set by DateDebutInd.
                if (value != null)
                {
                    BailDureeIndeterminee = false;
                }
            } 
        }
        [JsonIgnore]
        public DateTime? DateFinNotNull { get; set; }
        /// <summary>
        /// Same rule as DateDebut: hidden while open-ended; a non-null write clears
        /// BailDureeIndeterminee and a null write only clears the stored end date.
        /// </summary>
        public DateTime? DateFin { get => !BailDureeIndeterminee ? DateFinNotNull : null; set {
                DateFinNotNull = value;
                if (value != null)
                {
                    BailDureeIndeterminee = false;
                }
            } 
        }
        [JsonIgnore]
        public DateTime? DateDebutIndNotNull { get; set; }
        /// <summary>
        /// Visible only while open-ended. The setter ignores null entirely, so serializing a
        /// fixed-term lease (null here) and reading it back leaves the flag false and the old
        /// stored value untouched.
        /// </summary>
        public DateTime? DateDebutInd { get => BailDureeIndeterminee ? DateDebutIndNotNull : null; set 
            {
                if (value != null)
                {
                    DateDebutIndNotNull = value.Value;
                    // Example round trip: an open-ended lease serializes with DateDebut and
                    // DateFin null and DateDebutInd set; on reading, the null setters leave the
                    // flag alone and this line sets it to true again.
                    BailDureeIndeterminee = true;
                }
            } 
        }
        [JsonIgnore]
        public bool BailDureeIndeterminee { get; set; }
        [JsonIgnore]
        public bool ChkConditionsUtilisations { get; set; }
        [JsonIgnore]
        public bool ChkCopiePapierLocataire { get; set; }
        /// <summary>
        /// Defaults to "fr" when the payload omits it; this is separate from Language above.
        /// </summary>
        public string UserLanguage { get; set; } = "fr";
        /// <summary>
        /// This group of fields follows the DernierLoyer fields but is stored separately and not
        /// derived from them.
        /// </summary>
        public bool DernierLoyerPlus12Mois { get; set; }
        public DateTime? DernierLoyerPayePlus12Mois { get; set; }
        public decimal? LoyerPlus12Mois { get; set; }
        public bool ChkDernierLoyerParMoisPlus12Mois { get; set; }
        public bool ChkDernierLoyerParSemainePlus12Mois { get; set; }
        public bool ChkDernierLoyerAutrePlus12Mois { get; set; }
        public string DernierLoyerAutrePlus12Mois { get; set; }
    }

    /// <summary>
    /// Summary row for listings: a subset of request fields plus an identifier, timestamps and a
    /// status code, with display helpers that are not serialized.
    /// </summary>
    public class LeaseSignRequestListObject
    {
        public long Id { get; set; }

        public DateTime Creation { get; set; }

        public DateTime Modified { get; set; }
        /// <summary>
        /// Raw status code; its values are not interpreted here.
        /// </summary>
        public sbyte Status { get; set; }
        public string Note { get; set; }

        public string Locataire1Nom { get; set; }
        public string Locataire2Nom { get; set; }
        public string LogementNo { get; set; }
        public string LogementRue { get; set; }
        public string LogementApp { get; set; }
        public string LogementMunicipalite { get; set; }
        public string LogementCodePostal { get; set; }
        public string DureeBail { get; set; }
        public DateTime? DateDebut { get; set; }
        public DateTime? DateFin { get; set; }
        public DateTime? DateDebutInd { get; set; }
        public string NoFormulaire { get; set; }
        public decimal? LoyerTotal { get; set; }

        [JsonIgnore]
        public string Logement { get {
                StringBuilder sb = new StringBuilder();
                // When LogementNo is blank, the result starts with the space added for
                // LogementRue, as in " Main".
                if (!string.IsNullOrWhiteSpace(LogementNo))
                    sb.Append(LogementNo);
                if (!string.IsNullOrWhiteSpace(LogementRue))
                    sb.Append(" " + LogementRue);
                if (!string.IsNullOrWhiteSpace(LogementApp))
                    sb.Append(" #" + LogementApp);
                if (!string.IsNullOrWhiteSpace(LogementMunicipalite))
                    sb.Append(" (" + LogementMunicipalite + ")");
                return sb.ToString();
            } 
        }

        [JsonIgnore]
        public string Locataires { get {
                StringBuilder sb = new StringBuilder();
                sb.Append(Locataire1Nom);
                if (!string.IsNullOrWhiteSpace(Locataire2Nom))
                    sb.Append(", " + Locataire2Nom);
                return sb.ToString();
            } 
        }
    }

    /// <summary>
    /// Read-only status view of a request: the same form fields plus a status code for each signer.
    /// Every Locataire flag here is a plain stored property, so its value comes from the payload as
    /// given rather than being computed from the Locateur flag.
    /// </summary>
    public class LeaseSignRequestStatusObject
    {
        public long Id { get; set; }

        public DateTime Creation { get; set; }

        public DateTime Modified { get; set; }
        public sbyte Status { get; set; }
        public string Language { get; set; }
        public string Note { get; set; }
        public string Locateur1Nom { get; set; }
        public string Locateur1No { get; set; }
        public string Locateur1Rue { get; set; }
        public string Locateur1App { get; set; }
        public string Locateur1Municipalite { get; set; }
        public string Locateur1CodePostal { get; set; }
        public string Locateur1NoDeTelephone { get; set; }
        public string Locateur1AutreNoDeTelephoneCellulaire { get; set; }
        public string Locateur1AdresseDeCourriel { get; set; }
        public string Locateur2Nom { get; set; }
        public string Locateur2No { get; set; }
        public string Locateur2Rue { get; set; }
        public string Locateur2App { get; set; }
        public string Locateur2Municipalite { get; set; }
        public string Locateur2CodePostal { get; set; }
        public string Locateur2NoDeTelephone { get; set; }
        public string Locateur2AutreNoDeTelephoneCellulaire { get; set; }
        public string Locateur2AdresseDeCourriel { get; set; }
        public string LocateurRepresentant { get; set; }
        public string Locataire1Nom { get; set; }
        public string Locataire1No { get; set; }
        public string Locataire1Rue { get; set; }
        public string Locataire1App { get; set; }
        public string Locataire1Municipalite { get; set; }
        public string Locataire1CodePostal { get; set; }
        public string Locataire1NoDeTelephone { get; set; }
        public string Locataire1AutreNoDeTelephoneCellulaire { get; set; }
        public string Locataire1AdresseDeCourriel { get; set; }
        public string Locataire2Nom { get; set; }
        public string Locataire2No { get; set; }
        public string Locataire2Rue { get; set; }
        public string Locataire2App { get; set; }
        public string Locataire2Municipalite { get; set; }
        public string Locataire2CodePostal { get; set; }
        public string Locataire2NoDeTelephone { get; set; }
        public string Locataire2AutreNoDeTelephoneCellulaire { get; set; }
        public string Locataire2AdresseDeCourriel { get; set; }
        public string LogementNo { get; set; }
        public string LogementRue { get; set; }
        public string LogementApp { get; set; }
        public string LogementMunicipalite { get; set; }
        public string LogementCodePostal { get; set; }
        public sbyte? LogementNombreDePièces { get; set; }
        public bool? LogementChkHabitationSeulementOui { get; set; }
        public bool? LogementChkCoproprieteDiviseOui { get; set; }
        public string LogementActivitesProfessionnelleCommerciale { get; set; }
        public bool LogementChkStatExt { get; set; }
        public bool LogementChkRemiseRangement { get; set; }
        public bool LogementChkStatInt { get; set; }
        public sbyte? LogementNombreDePlacesExt { get; set; }
        public string LogementEmplacements { get; set; }
        public bool LogementMeublesOui { get; set; }
        public string LogementEmplacements2 { get; set; }
        public sbyte? LogementNombreDePlacesInt { get; set; }
        public bool LogementChkLaveuse { get; set; }
        public bool LogementChkCommodes { get; set; }
        public bool LogementChkCuisiniere { get; set; }
        public bool LogementChkSecheuse { get; set; }
        public bool LogementChkCanapes { get; set; }
        public bool LogementChkMicroOndes { get; set; }
        public bool LogementChkFauteuils { get; set; }
        public bool LogementChkLaveVaisselle { get; set; }
        public bool LogementChkTables { get; set; }
        public bool LogementChkLits { get; set; }
        public bool LogementChkRefrigerateur { get; set; }
        public bool LogementChkChaises { get; set; }
        public string LogementRemise { get; set; }
        public string LogementAccessoires { get; set; }
        public string LogementAutres1 { get; set; }
        public sbyte? LogementCommodesNb { get; set; }
        public sbyte? LogementCanapesNb { get; set; }
        public sbyte? LogementTablesNb { get; set; }
        public string LogementAutres2 { get; set; }
        public sbyte? LogementFauteuilsNb { get; set; }
        public sbyte? LogementLitsNb { get; set; }
        public string LogementAutres3 { get; set; }
        public string LogementAutres4 { get; set; }
        public sbyte? LogementChaisesNb { get; set; }
        public string LogementLitsFormat { get; set; }
        public string DureeBail { get; set; }
        public string NoFormulaire { get; set; }
        public decimal? Loyer { get; set; }
        public bool ChkSubventionOui { get; set; }
        public decimal? Services { get; set; }
        public bool ChkServicesMois { get; set; } = true;
        public decimal? LoyerTotal { get; set; }
        public bool ChkLoyerTotalMois { get; set; } = true;
        public string Subvention { get; set; }
        public bool ChkPaiementDeLaSemaine { get; set; }
        public int? ModePaiement { get; set; }
        public bool ChkChequesPostdatesOui { get; set; }
        public DateTime? PremierTerme { get; set; }
        public string AutreTermesPaiement { get; set; }
        public string ModePaiementAutre { get; set; }
        public string AccesTerrain { get; set; }
        public bool ChkLoyerMois { get; set; } = true;
        public bool ChkChauffageLocateur { get; set; }
        /// <summary>
        /// Stored independently here, so both sides of a pair can be true or false at once if the
        /// source data says so.
        /// </summary>
        public bool ChkChauffageLocataire { get; set; }
        public bool ChkTaxeEauLocateur { get; set; }
        public bool ChkTaxeEauLocataire { get; set; }
        public bool ChkChauffageElectricite { get; set; }
        public bool ChkChauffageGaz { get; set; }
        public bool ChkDeneigementStationnementLocateur { get; set; }
        public bool ChkDeneigementStationnementLocataire { get; set; }
        public bool ChkElectriciteLocateur { get; set; }
        public bool ChkDeneigementBalconLocateur { get; set; }
        public bool ChkDeneigementBalconLocataire { get; set; }
        public bool ChkChauffeEauLocationLocateur { get; set; }
        public bool ChkDeneigementEntreeLocateur { get; set; }
        public bool ChkDeneigementEntreeLocataire { get; set; }
        public bool ChkEauChaudeLocateur { get; set; }
        public bool ChkEauChaudeLocataire { get; set; }
        public bool ChkDeneigementEscalierLocateur { get; set; }
        public bool ChkDeneigementEscalierLocataire { get; set; }
        public bool ChkAccesTerrainOui { get; set; }
        public string LieuPaiement { get; set; }
        public DateTime? ReglementImmeubleDate { get; set; }
        public DateTime? ReglementImmeubleCdDate { get; set; }
        public string TravauxAvant1 { get; set; }
        public string TravauxBail1 { get; set; }
        public string Concierge { get; set; }
        public string ConciergeNom { get; set; }
        public string ConciergeTelephone { get; set; }
        public string ConciergeCourriel { get; set; }
        public string ConciergeTelephoneAutre { get; set; }
        public bool ChkChauffageMazout { get; set; }
        public bool ChkGazLocateur { get; set; }
        public bool ChkGazLocataire { get; set; }
        public bool ChkElectriciteLocataire { get; set; }
        public bool ChkChauffeEauLocationLocataire { get; set; }
        public bool ChkAnimauxOui { get; set; }
        public string Animaux { get; set; }
        public string AutresConditions { get; set; }
        public bool Chk5Ans { get; set; }
        public bool ChkAffectation5Ans { get; set; }
        public DateTime? DateHabitation2 { get; set; }
        public bool ChkDernierLoyerParMois { get; set; }
        public bool ChkDernierLoyerParSemaine { get; set; }
        public bool ChkDernierLoyerAutre { get; set; }
        public bool ChkDernierLoyerMemesConditionsOui { get; set; }
        public DateTime? DateHabitation1 { get; set; }
        public string DernierLoyer { get; set; }
        public string DernierLoyerAutre { get; set; }
        public string DernierLoyerConditions1 { get; set; }
        public bool ChkSolidairementOui { get; set; }
        public bool ChkSolidairementNon { get; set; }
        public string AutreSignataire1Nom { get; set; }
        public string AutreSignataire1Qualite { get; set; }
        public string AutreSignataire2Nom { get; set; }
        public string AutreSignataire2Qualite { get; set; }
        public string NomConjoint { get; set; }
        public bool ChkPaiementDuMois { get; set; } = true;
        public bool ReglementImmeubleGARDAVIA { get; set; }
        public decimal? FraisNSF { get; set; }
        /// <summary>
        /// Plain properties here, with no BailDureeIndeterminee logic, so all three dates are taken
        /// exactly as received.
        /// </summary>
        public DateTime? DateDebut { get; set; }
        public DateTime? DateFin { get; set; }
        public DateTime? DateDebutInd { get; set; }
        /// <summary>
        /// Per-signer status codes, nullable; this class gives no meaning to their values.
        /// </summary>
        public int? Locataire1Statut { get; set; }
        public int? Locataire2Statut { get; set; }
        public int? Locateur1Statut { get; set; }
        public int? Locateur2Statut { get; set; }
        public int? ProprietaireApprobationStatut { get; set; }

        [JsonIgnore]
        public string Logement
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(LogementNo))
                    sb.Append(LogementNo);
                if (!string.IsNullOrWhiteSpace(LogementRue))
                    sb.Append(" " + LogementRue);
                if (!string.IsNullOrWhiteSpace(LogementApp))
                    sb.Append(" #" + LogementApp);
                if (!string.IsNullOrWhiteSpace(LogementMunicipalite))
                    sb.Append(" (" + LogementMunicipalite + ")");
                return sb.ToString();
            }
        }
        [JsonIgnore]
        public bool Tenant2IsVisible { get => !string.IsNullOrWhiteSpace(Locataire2Nom); }

        [JsonIgnore]
        public bool Landlord2IsVisible { get => !string.IsNullOrWhiteSpace(Locateur2Nom); }
    }

    /// <summary>
    /// Returned data pairing an integer cost with a PdfFile string; this class does not say how
    /// either is produced.
    /// </summary>
    public class LeaseSignRequestValidationResult
    {
        public int Cost { get; set; }

        public string PdfFile { get; set; }
    }
}
