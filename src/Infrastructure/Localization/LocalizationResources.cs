/*
 * Declares a catalogue of user-facing texts as static string properties grouped in nested classes.
 * Each property returns the English text, and the Translation attributes beside it give the
 * Swedish ("sv") and Norwegian ("no") wording. The classes hold no fields, methods or state; a
 * caller reaches a text through its type path, for example
 * LocalizationResources.Scanner.Assessment.AssessmentRunNotFound. Texts containing {0}-style
 * markers are composite format strings. The English value and both translations must use the same
 * indices, and the caller must pass one argument per index.
 */
using Dorvatix.CMS.AiAssistant.Attributes;

namespace Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

/// <summary>
/// The outer class has no members of its own; every text lives in a nested class. A text's path is
/// therefore the outer class, then each enclosing class, then the property. The compiler binds
/// callers to that path by name, so renaming or moving any step breaks every reference to it.
/// </summary>
public class LocalizationResources
{
  /// <summary>
  /// In this group each entry has one English getter plus one "sv" and one "no" Translation
  /// attribute. Of these texts only ContentHasThisIdNotFound carries a placeholder, so the rest can
  /// be shown as returned, without formatting.
  /// </summary>
  [LocalizationResource(100)]
  public class ContentIssue
  {
    /// <summary>
    /// The getter is expression-bodied over a string literal, so each read returns the same
    /// interned instance and nothing is computed or cached. Editing the English wording here leaves
    /// the two attribute texts above untouched; they have to be changed separately to stay in step.
    /// </summary>
    [Translation("sv", "Texten uppdaterades inte eftersom problemet redan var löst.")]
    [Translation("no", "Teksten ble ikke oppdatert fordi problemet allerede var løst.")]
    public static string TextNotUpdatedBecauseTheIssueWasResolved => "The text was not updated because the issue was already resolved.";

    [Translation("sv", "Inget innehållsproblem hittades.")]
    [Translation("no", "Ingen innholdsfeil ble funnet.")]
    public static string ContentIssueNotFound => "Content issue not found.";

    [Translation("sv", "Texten kan inte vara tom.")]
    [Translation("no", "Teksten kan ikke være tom.")]
    public static string TextCannotBeEmpty => "The text cannot be empty.";

    /// <summary>
    /// The message takes no argument and names no bounds, so whatever limits the caller checks are
    /// not shown to the user through this text. Showing them would mean adding matching
    /// placeholders to the English value and both translations.
    /// </summary>
    [Translation("sv", "Texten måste vara inom ett godtagbart intervall.")]
    [Translation("no", "Teksten må være innenfor et akseptabelt område.")]
    public static string TextMustBeInRange => "The text must be within an acceptable range.";

    [Translation("sv", "Målnamnet för egenskapen hittades inte.")]
    [Translation("no", "Målens egenskapsnavn ble ikke funnet.")]
    public static string TargetPropertyNameNotFound => "The target property name is not found.";

    [Translation("sv", "Källegenskapen hittades inte.")]
    [Translation("no", "Kildeegenskapen ble ikke funnet.")]
    public static string SourcePropertyNotFound => "The source property not found.";

    [Translation("sv", "Källinnehållet får inte vara tomt.")]
    [Translation("no", "Kildeinnholdet kan ikke være tomt.")]
    public static string SourceContentShouldNotBeEmpty => "The source content should not be empty.";

    /// <summary>
    /// {0} is filled by string.Format, which calls ToString on the argument. For example,
    /// string.Format(ContentHasThisIdNotFound, 42) gives "The content with ID 42 has been removed
    /// or no longer exists.", and the Swedish text puts the same 42 after "ID". Formatting it with
    /// no argument throws a FormatException, because index 0 has nothing to bind to.
    /// </summary>
    [Translation("sv", "Innehållet med ID {0} har tagits bort eller existerar inte längre.")]
    [Translation("no", "Innholdet med ID {0} har blitt fjernet eller eksisterer ikke lenger.")]
    public static string ContentHasThisIdNotFound => "The content with ID {0} has been removed or no longer exists.";

    [Translation("sv", "Användaren har inte behörighet att publicera denna artikel.")]
    [Translation("no", "Brukeren har ikke tillatelse til å publisere denne artikkelen.")]
    public static string NoPublishPermission => "The user does not have permission to publish this item.";

    [Translation("sv", "Kan inte publicera objektet.")]
    [Translation("no", "Kan ikke publisere elementet.")]
    public static string CannotPublish => "Cannot publish item.";

    [Translation("sv", "Publicerare kunde inte hittas.")]
    [Translation("no", "Publiserer ble ikke funnet.")]
    public static string PublisherNotFound => "Publisher not found.";

    [Translation("sv", "Metadata-tjänsten kunde inte hittas.")]
    [Translation("no", "Metadata-tjenesten ble ikke funnet.")]
    public static string MetadataServiceNotFound => "Metadata service not found.";

    /// <summary>
    /// No placeholder here, so the message does not say which issue type was expected or received;
    /// a caller wanting that detail has to append it itself.
    /// </summary>
    [Translation("sv", "Fel innehållsproblemtyp.")]
    [Translation("no", "Feil innholdsprobletype.")]
    public static string WrongContentIssueType => "Wrong content issue type.";

    [Translation("sv", "Information om målegenskapen hittades inte.")]
    [Translation("no", "Målegenskapsinformasjon ble ikke funnet.")]
    public static string TargetPropertyInfoNotFound => "Target property info not found.";

    [Translation("sv", "Ägarinnehållet kunde inte hittas.")]
    [Translation("no", "Eierinnholdet ble ikke funnet.")]
    public static string OwnerContentNotFound => "Owner content could not be found.";

    [Translation("sv", "Målinnehållet kunde inte hittas.")]
    [Translation("no", "Målinnholdet ble ikke funnet.")]
    public static string TargetContentNotFound => "Target content could not be found.";
  }

  /// <summary>
  /// The single text takes the content type in {0}. For example, string.Format(ContentTypeNotFound,
  /// "StandardPage") yields "Content type StandardPage not found." and, in Swedish, "Innehållstyp
  /// StandardPage hittades inte."
  /// </summary>
  [LocalizationResource(100)]
  public class ContentTypeProperty
  {
    [Translation("sv", "Innehållstyp {0} hittades inte.")]
    [Translation("no", "Innholdstype {0} ble ikke funnet.")]
    public static string ContentTypeNotFound => "Content type {0} not found.";
  }

  /// <summary>
  /// The text has no placeholder. If a caller still formats it with arguments, string.Format
  /// ignores the unused arguments and returns the text unchanged.
  /// </summary>
  [LocalizationResource(100)]
  public class IssuePage
  {
    [Translation("sv", "Den begärda sidan hittades inte.")]
    [Translation("no", "Den forespurte siden ble ikke funnet.")]
    public static string IssuePageNotFound => "The requested page was not found.";
  }

  /// <summary>
  /// Scanner contains its own nested Assessment class. Inside Scanner the simple name Assessment
  /// binds to that nested class, not to LocalizationResources.Assessment further down, so code here
  /// must fully qualify the outer one to reach it.
  /// </summary>
  [LocalizationResource(100)]
  public class Scanner
  {
    /// <summary>
    /// {0} carries the site identifier in all three languages. For example, formatting with 3 gives
    /// "The site with ID 3 could not be found. It may no longer exist or has been removed."
    /// </summary>
    [Translation("sv", "Webbplatsen med ID {0} kunde inte hittas. Den kan ha tagits bort eller finns inte längre.")]
    [Translation("no", "Nettstedet med ID {0} ble ikke funnet. Det kan ha blitt fjernet eller eksisterer ikke lenger.")]
    public static string SiteHasThisIdNotFound => "The site with ID {0} could not be found. It may no longer exist or has been removed.";

    [Translation("sv", "Inget språk hittades.")]
    [Translation("no", "Ingen språk ble funnet.")]
    public static string LanguageNotFound => "No language found.";

    /// <summary>
    /// In C#, attributes on an enclosing class are not applied to its nested classes. This nested
    /// class therefore carries the same [LocalizationResource(100)] marking only because it repeats
    /// the attribute itself, and a new nested class gets it only by repeating it too.
    /// </summary>
    [LocalizationResource(100)]
    public class Assessment
    {
      /// <summary>
      /// Pairs with NoActiveAssessmentRunsToStop below: one covers starting while a run is active,
      /// the other stopping while none is. Neither takes a placeholder, so neither names the run
      /// involved.
      /// </summary>
      [Translation("sv", "En bedömningskörning pågår redan. Stoppa den innan du startar en ny skanning.")]
      [Translation("no", "En vurderingskjøring pågår allerede. Stopp den før du starter en ny skanning.")]
      public static string AssessmentRunAlreadyInProgress => "An assessment run is already in progress. Stop it before starting a new scan.";

      [Translation("sv", "Det finns inga aktiva bedömningskörningar att stoppa.")]
      [Translation("no", "Det finnes ingen aktive vurderingskjøringer å stoppe.")]
      public static string NoActiveAssessmentRunsToStop => "There are no active assessment runs to stop.";

      /// <summary>
      /// {0} takes the run identifier. Formatting with 15 gives "Assessment run with ID 15 was not
      /// found."; both translations keep the same single index.
      /// </summary>
      [Translation("sv", "Bedömningskörningen med ID {0} hittades inte.")]
      [Translation("no", "Vurderingskjøringen med ID {0} ble ikke funnet.")]
      public static string AssessmentRunNotFound => "Assessment run with ID {0} was not found.";

      [Translation("sv", "Minst en bedömningstyp krävs.")]
      [Translation("no", "Minst én vurderingstype er påkrevd.")]
      public static string AssessmentTypeRequired => "At least one assessment type is required.";

      /// <summary>
      /// There is one slot for all the rejected values, so a list must be joined into one string
      /// before formatting. For example, joining 7 and 9 with ", " and formatting gives "Invalid
      /// assessment type values: 7, 9." The trailing period follows the slot in all three
      /// languages.
      /// </summary>
      [Translation("sv", "Ogiltiga bedömningstypvärden: {0}.")]
      [Translation("no", "Ugyldige vurderingstypeverdier: {0}.")]
      public static string InvalidAssessmentTypeValues => "Invalid assessment type values: {0}.";
    }
  }

  /// <summary>
  /// Two texts in this group take arguments: PropertyNotFoundOnThisContentType needs two, and
  /// PropertySettingInUse needs one. The others are shown as they are.
  /// </summary>
  [LocalizationResource(100)]
  public class PropertySetting
  {
    [Translation("sv", "Det går inte att skapa egenskapsinställningen.")]
    [Translation("no", "Kan ikke opprette egenskapsinnstillingen.")]
    public static string CannotCreatePropertySetting => "Unable to create the property setting.";

    [Translation("sv", "Egenskapsinställningen hittades inte.")]
    [Translation("no", "Egenskapsinnstillingen ble ikke funnet.")]
    public static string PropertySettingNotFound => "The property setting was not found.";

    /// <summary>
    /// {0} is the property and {1} the content type, and the Swedish and Norwegian texts keep that
    /// order. For example, formatting with "Heading" and "ArticlePage" gives "The Heading property
    /// was not found on the content type ArticlePage." Swapping the arguments would swap the names
    /// in every language.
    /// </summary>
    [Translation("sv", "Egenskapen {0} hittades inte på innehållstypen {1}.")]
    [Translation("no", "Egenskapen {0} ble ikke funnet på innholdstypen {1}.")]
    public static string PropertyNotFoundOnThisContentType => "The {0} property was not found on the content type {1}.";

    [Translation("sv", "Kan inte uppdatera alt-text egenskapen eftersom den inte hittades.")]
    [Translation("no", "Kan ikke oppdatere alt-tekstegenskapen fordi den ikke ble funnet.")]
    public static string CannotUpdateNotFoundAltTextProperty => "Cannot update the alt text property because it was not found.";

    /// <summary>
    /// {0} is placed right after "property setting" in English and after
    /// "Egenskapsinställningen"/"Egenskapsinnstillingen" in the translations. Whatever string the
    /// caller passes appears unquoted in the sentence.
    /// </summary>
    [Translation("sv", "Egenskapsinställningen {0} är redan i användning.")]
    [Translation("no", "Egenskapsinnstillingen {0} er allerede i bruk.")]
    public static string PropertySettingInUse => "The property setting {0} already in use.";
  }

  /// <summary>
  /// The group holds one text. It is reached as AiSettingService.ServiceConnectorNotFound, which is
  /// a different member from ServiceConnector.AiServiceConnectorNotFound, so callers pick between
  /// them by path.
  /// </summary>
  [LocalizationResource(100)]
  public class AiSettingService
  {
    /// <summary>
    /// The name goes at the very end, after a colon, with no closing period. An empty name
    /// therefore leaves the message ending in ": ", and a name that itself ends in punctuation is
    /// shown as given.
    /// </summary>
    [Translation("sv", "Ingen serviceanslutning hittades baserat på det namn du angav: {0}")]
    [Translation("no", "Ingen tjenestetilkobling ble funnet basert på navnet du oppga: {0}")]
    public static string ServiceConnectorNotFound => "No service connector found based on the name that you provided: {0}";
  }

  /// <summary>
  /// The group has one argument-free text, so it cannot say which source failed to read; any
  /// identifying detail must come from elsewhere in the caller's output.
  /// </summary>
  [LocalizationResource(100)]
  public class MediaLoader
  {
    [Translation("sv", "Kan inte läsa källinnehållet.")]
    [Translation("no", "Kan ikke lese kildeinnholdet.")]
    public static string CannotReadSourceContent => "Cannot read the source content.";
  }

  /// <summary>
  /// PropertyNotFound and UpdateFail each take the property name in {0}; the other entries in this
  /// group take no arguments.
  /// </summary>
  [LocalizationResource(100)]
  public class Property
  {
    /// <summary>
    /// Formatting with "MainBody" gives "The property MainBody could not be found in the content.";
    /// the Swedish and Norwegian texts put the same name directly after "Egenskapen".
    /// </summary>
    [Translation("sv", "Egenskapen {0} kunde inte hittas i innehållet.")]
    [Translation("no", "Egenskapen {0} ble ikke funnet i innholdet.")]
    public static string PropertyNotFound => "The property {0} could not be found in the content.";

    [Translation("sv", "Misslyckades med att uppdatera egenskapen {0}.")]
    [Translation("no", "Kunne ikke oppdatere egenskapen {0}.")]
    public static string UpdateFail => "Fail to update property {0}.";

    [Translation("sv", "Ogiltig länk till källinnehåll.")]
    [Translation("no", "Ugyldig lenke til kildeinnhold.")]
    public static string InvalidSourceContentLink => "Invalid source content link.";

    /// <summary>
    /// The message takes no argument; it reports that a name was not supplied at all, while a name
    /// that was supplied but not found is covered by PropertyNotFound above through its {0}.
    /// </summary>
    [Translation("sv", "Målnamnet för egenskapen måste anges.")]
    [Translation("no", "Målens egenskapsnavn må spesifiseres.")]
    public static string TargetPropertyNameMustBeSpecified => "The target property name must be specified.";

    [Translation("sv", "Bilden har redan alternativ text.")]
    [Translation("no", "Bildet har allerede alternativ tekst.")]
    public static string ImageAlreadyHasAltText => "The image already has alt text.";

    [Translation("sv", "Det gick inte att konvertera till ett uppdaterbart värde.")]
    [Translation("no", "Kunne ikke konvertere til en oppdaterbar verdi.")]
    public static string CannotConvertValueToFaqModel => "Failed to convert to an updatable value.";
  }

  /// <summary>
  /// The group mixes full error sentences with short label words: AltText, Title, MetaDescription,
  /// Introduction and Faq. The labels read as nouns, so they can fill a slot such as the {0} of
  /// ErrorOccurred further down. A label taken in one language should be paired with the sentence
  /// in the same language.
  /// </summary>
  [LocalizationResource(100)]
  public class TextGenerator
  {
    [Translation("sv", "Instruktionstypen stöds inte.")]
    [Translation("no", "Instruksjonstypen støttes ikke.")]
    public static string InstructionTypeNotSupported => "The instruction type not supported.";

    [Translation("sv", "Ogiltig bild.")]
    [Translation("no", "Ugyldig bilde.")]
    public static string InvalidImage => "Invalid image.";

    /// <summary>
    /// The singular and plural forms are separate entries, each with one {0}. For several
    /// properties the names have to be joined into one string before formatting. For example,
    /// "Title, Intro" gives "The source properties Title, Intro are empty."
    /// </summary>
    [Translation("sv", "Källegenskapen {0} är tom.")]
    [Translation("no", "Kildeegenskapen {0} er tom.")]
    public static string SourcePropertyIsEmpty => "The source property {0} is empty.";

    [Translation("sv", "Källegenskaperna {0} är tomma.")]
    [Translation("no", "Kildeegenskapene {0} er tomme.")]
    public static string SourcePropertiesAreEmpty => "The source properties {0} are empty.";

    /// <summary>
    /// This entry and PleaseTryAgain are separate and take no placeholders. A caller wanting both
    /// sentences in one message has to join them itself, in each language, because neither text
    /// includes the other.
    /// </summary>
    [Translation("sv", "Gräns för begärningar uppnådd")]
    [Translation("no", "Forespørselsgrense nådd.")]
    public static string RateLimitReach => "Rate limit reached";

    [Translation("sv", "Vänligen försök igen om några sekunder.")]
    [Translation("no", "Vennligst prøv igjen om noen sekunder.")]
    public static string PleaseTryAgain => "Please try again in few seconds.";

    /// <summary>
    /// The texts carry HTML anchor markup with escaped quotes. {0} and {2} go into href attributes,
    /// and {1} and {3} into the underlined link labels. The markup only becomes links if the
    /// consumer writes it out as HTML; otherwise the tags appear as text. For example,
    /// "/img/a.jpg", "a.jpg", "/edit/12", 12 gives a link labelled "a.jpg" and another labelled
    /// "content 12". The translations add "bild"/"bilde" before {1}, which the English does not.
    /// </summary>
    [Translation("sv", "Ett fel uppstod vid generering av text för <a href=\"{0}\" target=\"_blank\"><u>bild {1}</u></a> i <a href=\"{2}\" target=\"_blank\"><u>innehåll {3}</u></a>.")]
    [Translation("no", "En feil oppstod ved generering av tekst for <a href=\"{0}\" target=\"_blank\"><u>bilde {1}</u></a> i <a href=\"{2}\" target=\"_blank\"><u>innhold {3}</u></a>.")]
    public static string ErrorOccurredForAltText => "An error occurred while generating text for the image <a href=\"{0}\" target=\"_blank\"><u>{1}</u></a> in <a href=\"{2}\" target=\"_blank\"><u>content {3}</u></a>";

    /// <summary>
    /// Both translations of this label keep the English words unchanged, so the same text appears
    /// whichever of the three languages is chosen.
    /// </summary>
    [Translation("sv", "alt text")]
    [Translation("no", "alt text")]
    public static string AltText => "alt text";

    [Translation("sv", "titel")]
    [Translation("no", "tittel")]
    public static string Title => "title";

    [Translation("sv", "metabeskrivning")]
    [Translation("no", "metabeskrivelse")]
    public static string MetaDescription => "meta description";

    [Translation("sv", "Introduktion")]
    [Translation("no", "Introduksjon")]
    public static string Introduction => "introduction";

    [Translation("sv", "FAQ")]
    [Translation("no", "FAQ")]
    public static string Faq => "FAQ";

    /// <summary>
    /// Three placeholders: {0} is the thing being generated, {1} the href of the content link, and
    /// {2} its label suffix. For example, formatting with "title", "/edit/12" and 12 gives "An
    /// error occurred while generating text for the title in &lt;a href="/edit/12"
    /// target="_blank"&gt;&lt;u&gt;content 12&lt;/u&gt;&lt;/a&gt;". The target attribute opens the
    /// link in a new tab.
    /// </summary>
    [Translation("sv", "Ett fel uppstod vid generering av text för {0} i <a href=\"{1}\" target=\"_blank\"><u>innehåll {2}</u></a>.")]
    [Translation("no", "En feil oppstod ved generering av tekst for {0} i <a href=\"{1}\" target=\"_blank\"><u>innhold {2}</u></a>.")]
    public static string ErrorOccurred => "An error occurred while generating text for the {0} in <a href=\"{1}\" target=\"_blank\"><u>content {2}</u></a>";

    /// <summary>
    /// Argument-free, so the message does not say which property or content the save failed for;
    /// ErrorOccurred above is the variant that carries that context.
    /// </summary>
    [Translation("sv", "Kan inte spara den genererade texten.")]
    [Translation("no", "Kan ikke lagre den genererte teksten.")]
    public static string CannotSaveTheGeneratedText => "Cannot save the generated text.";

    [Translation("sv", "Inte stödd typ av textgenerering.")]
    [Translation("no", "Ikke støttet type tekstgenerering.")]
    public static string NotSupportedTextGenerationType => "Not supported text generation type.";
  }

  /// <summary>
  /// The group's single text reports a failed update of the preferred language. It takes no
  /// argument, so the language code the caller tried to set is not included.
  /// </summary>
  [LocalizationResource(100)]
  public class SiteProfile
  {
    [Translation("sv", "Det går inte att uppdatera det föredragna språket.")]
    [Translation("no", "Kan ikke oppdatere foretrukket språk.")]
    public static string UnableToUpdatePreferredLanguage => "Unable to update the preferred language.";
  }

  [LocalizationResource(100)]
  public class AiService
  {
    /// <summary>
    /// No placeholder, so the rejected URL is not echoed back.
    /// ServiceConnector.DorvatixAi.AiServiceMakeSureRightFormat covers a similar case with
    /// friendlier wording under a different path.
    /// </summary>
    [Translation("sv", "API-basadressen är ogiltig.")]
    [Translation("no", "API-basert URL er ugyldig.")]
    public static string InvalidApiBaseUrl => "The API base url is invalid.";
  }

  [LocalizationResource(100)]
  public class PropertyLoader
  {
    /// <summary>
    /// {0} sits inside parentheses. For example, formatting with 12 gives "Content (12) not found",
    /// with no closing period in English, while the Norwegian text ends with one.
    /// </summary>
    [Translation("sv", "Innehåll ({0}) hittades inte.")]
    [Translation("no", "Innhold ({0}) ble ikke funnet.")]
    public static string ContentNotFound => "Content ({0}) not found";

    [Translation("sv", "Källegenskapen angavs inte.")]
    [Translation("no", "Kildeegenskapen ble ikke spesifisert.")]
    public static string SourcePropertyNotSpecified => "The source property was not specified.";

    /// <summary>
    /// A fixed text with no placeholder; it does not name the property whose value was null, so
    /// that detail must come from the caller.
    /// </summary>
    [Translation("sv", "Egenskapsvärdet är null")]
    [Translation("no", "Egenskapsverdien er null.")]
    public static string PropertyValueIsNull => "The property value is null";
  }

  /// <summary>
  /// Two nested classes below group texts under separate paths beneath ServiceConnector. The two
  /// texts directly in this class cover no connector configured at all (no argument) and a named
  /// connector missing ({0}).
  /// </summary>
  [LocalizationResource(100)]
  public class ServiceConnector
  {
    [Translation("sv", "Ingen AI-tjänsteanslutning konfigurerad.")]
    [Translation("no", "Ingen AI-tjenestetilkobling er konfigurert.")]
    public static string NoAiServiceConnectorConfigured => "No AI service connector configured.";

    /// <summary>
    /// {0} takes the connector name. For example, formatting with "Primary" gives "The AI service
    /// connector Primary cannot be found."; both translations place the name after the word for
    /// connector.
    /// </summary>
    [Translation("sv", "AI-tjänsteanslutningen {0} kunde inte hittas.")]
    [Translation("no", "AI-tjenestetilkoblingen {0} ble ikke funnet.")]
    public static string AiServiceConnectorNotFound => "The AI service connector {0} cannot be found.";

    /// <summary>
    /// Carries its own LocalizationResource attribute because the one on ServiceConnector does not
    /// apply to nested classes. Its texts have no placeholders, so they can be shown as returned.
    /// </summary>
    [LocalizationResource(100)]
    public class DorvatixAi
    {
      [Translation("sv", "Du har för närvarande ingen aktiv prenumeration för tjänsten.")]
      [Translation("no", "Du har for øyeblikket ingen aktiv abonnement for tjenesten.")]
      public static string NoActiveSubscription => "You presently don't have an active subscription for the service.";

      /// <summary>
      /// The message tells the user to upgrade a plan but takes no argument, so it states neither
      /// the limit nor the current usage.
      /// </summary>
      [Translation("sv", "Du har nått din token-gräns. Vänligen uppgradera din plan för att fortsätta.")]
      [Translation("no", "Du har nådd token-grensen din. Vennligst oppgrader planen din for å fortsette.")]
      public static string TokenLimitExceeded => "You've reached your token limit. Please upgrade your plan to continue.";

      [Translation("sv", "Ett fel uppstod vid anslutning till API-tjänsten.")]
      [Translation("no", "Det oppstod en feil ved tilkobling til API-tjenesten.")]
      public static string ErrorConnectingToApiService => "An error occurred when connecting to API service.";

      [Translation("sv", "Tjänstens API-URL verkar vara felaktig – låt oss se till att den har rätt format!")]
      [Translation("no", "Tjenestens API-URL ser ut til å være feilaktig – la oss sørge for at den har riktig format!")]
      public static string AiServiceMakeSureRightFormat => "The service API URL seems to be a bit off - let's make sure it's in the right format!";
    }

    /// <summary>
    /// A separate nested class holding one catch-all message for errors the caller does not
    /// classify more precisely; like its sibling, it repeats the attribute itself.
    /// </summary>
    [LocalizationResource(100)]
    public class DorvatixOpenAi
    {
      [Translation("sv", "Ett oidentifierat fel uppstod i AI-tjänsten.")]
      [Translation("no", "En uidentifisert feil oppstod i AI-tjenesten.")]
      public static string AiServiceUnknownErrorMessage => "An unidentified error occurred from the AI service.";
    }
  }

  /// <summary>
  /// ImageUnreadableOrBlank is the one entry in this group with a placeholder; the rest are fixed
  /// sentences.
  /// </summary>
  [LocalizationResource(100)]
  public class TextSuggestion
  {
    [Translation("sv", "Instruktionen stöds inte.")]
    [Translation("no", "Instruksjonen støttes ikke.")]
    public static string InstructionNotSupported => "The instruction is not supported.";

    [Translation("sv", "Vänligen se till att uppmaningen inte är tom.")]
    [Translation("no", "Vennligst sørg for at prompten ikke er tom.")]
    public static string EnsurePromptNotLeftBlank => "Please ensure the prompt is not left blank.";

    [Translation("sv", "Innehållet har inte valts.")]
    [Translation("no", "Innholdet har ikke blitt valgt.")]
    public static string ContentNotSelected => "The content has not been selected.";

    /// <summary>
    /// {0} names the image. For example, formatting with "hero.png" gives "The image hero.png
    /// appears unreadable or blank."; the Norwegian text starts with "Bilde" rather than "Bildet",
    /// but the placeholder index is the same.
    /// </summary>
    [Translation("sv", "Bilden {0} verkar oläsbar eller tom.")]
    [Translation("no", "Bilde {0} ser ut til å være ulestbart eller tomt.")]
    public static string ImageUnreadableOrBlank => "The image {0} appears unreadable or blank.";

    [Translation("sv", "Kan inte generera förslagstext.")]
    [Translation("no", "Kan ikke generere forslagstekst.")]
    public static string CannotGenerate => "Cannot generate suggest text.";

    [Translation("sv", "Se till att källinnehållet inte är tomt.")]
    [Translation("no", "Sørg for at kildeinnholdet ikke er tomt.")]
    public static string EnsureSourceContentIsNotEmpty => "Please ensure the source content is not empty.";

    /// <summary>
    /// One text covers two causes, content missing and access denied, so the user cannot tell which
    /// happened from the message alone.
    /// </summary>
    [Translation("sv", "Innehållet kunde inte hittas eller så saknar du behörighet till det.")]
    [Translation("no", "Innholdet ble ikke funnet, eller du har ikke tilgang til det.")]
    public static string ContentNotAccessible => "The content could not be found or you do not have access to it.";
  }

  /// <summary>
  /// The group holds four argument-free failures, for metadata, the asset Id, creating a text field
  /// and reading fields. None names the asset or field involved.
  /// </summary>
  [LocalizationResource(100)]
  public class Cmp
  {
    [Translation("sv", "Kan inte hämta metadata.")]
    [Translation("no", "Kan ikke hente metadata.")]
    public static string CannotGetMetadata => "Cannot get metadata.";

    [Translation("sv", "Kan inte hämta Id.")]
    [Translation("no", "Kan ikke hente Id.")]
    public static string CannotGetAssetId => "Cannot get asset Id.";

    [Translation("sv", "Misslyckades med att skapa textfältet.")]
    [Translation("no", "Kunne ikke opprette tekstfeltet.")]
    public static string CannotCreateTextField => "Cannot create text field.";

    [Translation("sv", "Kan inte hämta fälten.")]
    [Translation("no", "Kan ikke hente feltene.")]
    public static string CannotGetFields => "Cannot get fields.";
  }

  [LocalizationResource(100)]
  public class AdditionalContext
  {
    [Translation("sv", "Ytterligare kontext hittades inte.")]
    [Translation("no", "Tilleggs\u00ADkontekst ble ikke funnet.")]
    public static string AdditionalContextNotFound => "Additional context not found.";

    /// <summary>
    /// The name itself is not included, so a caller reporting which name clashed has to add it
    /// outside this text.
    /// </summary>
    [Translation("sv", "Namnet på den ytterligare kontexten finns redan.")]
    [Translation("no", "Navnet på tilleggs\u00ADkonteksten finnes allerede.")]
    public static string AdditionalContextNameIsExisted => "Additional context name already exists.";

    [Translation("sv", "Det gick inte att skapa ytterligare kontext.")]
    [Translation("no", "Kunne ikke opprette tilleggs\u00ADkontekst.")]
    public static string AdditionalContextCreatedFail => "Failed to create additional context.";

    [Translation("sv", "Det gick inte att uppdatera ytterligare kontext.")]
    [Translation("no", "Kunne ikke oppdatere tilleggs\u00ADkontekst.")]
    public static string AdditionalContextUpdatedFail => "Failed to update additional context.";

    [Translation("sv", "Det gick inte att ta bort ytterligare kontext.")]
    [Translation("no", "Kunne ikke slette tilleggs\u00ADkontekst.")]
    public static string AdditionalContextDeletedFail => "Failed to delete additional context.";
  }

  [LocalizationResource(100)]
  public class AiInstruction
  {
    [Translation("sv", "AI-instruktionen hittades inte.")]
    [Translation("no", "AI-instruksjonen ble ikke funnet.")]
    public static string AiInstructionNotFound => "AiInstruction not found.";
  }

  /// <summary>
  /// This class is unrelated to the Faq property inside TextGenerator; the property is reached as
  /// TextGenerator.Faq and this class as LocalizationResources.Faq. Its nested General class holds
  /// the retry-style messages for each FAQ operation.
  /// </summary>
  [LocalizationResource(100)]
  public class Faq
  {
    [Translation("sv", "FAQ hittades inte.")]
    [Translation("no", "FAQ ble ikke funnet.")]
    public static string NotFound => "FAQ not found.";

    [Translation("sv", "FAQ:n är låst.")]
    [Translation("no", "FAQ-en er låst.")]
    public static string FaqIsLocked => "The FAQ is locked.";

    /// <summary>
    /// The message explains a refused restore and gives the reason in the same sentence; it takes
    /// no argument, so the FAQ concerned is not identified.
    /// </summary>
    [Translation("sv", "FAQ:t kan inte återställas eftersom det inte finns i CMS.")]
    [Translation("no", "FAQ-en kan ikke gjenopprettes fordi den ikke finnes i CMS.")]
    public static string CannotRestoreItemThatNotExistInCms => "FAQ cannot be restored because it does not exist in CMS.";

    [Translation("sv", "Ingen matchande FAQ-modellkonverterare hittades.")]
    [Translation("no", "Ingen samsvarende FAQ-modellkonverterer ble funnet.")]
    public static string CannotResolveFaqModelConverter => "No matched FAQ model converter found.";

    [Translation("sv", "Innehållsproblemet är inte översättbart.")]
    [Translation("no", "Innholdsproblemet er ikke oversettbart.")]
    public static string ContentIssueNotTranslatable => "Content issue is not translatable.";

    /// <summary>
    /// Inside Faq the simple name General binds to this nested class, not to
    /// LocalizationResources.General further down. Each text here ends with the same "Please try
    /// again." sentence, so the English messages can be shown without extra guidance.
    /// </summary>
    [LocalizationResource(100)]
    public class General
    {
      [Translation("sv", "Misslyckades med att skapa FAQ:n. Försök igen.")]
      [Translation("no", "Kunne ikke opprette FAQ-en. Vennligst prøv igjen.")]
      public static string FailToCreate => "Failed to create the FAQ. Please try again.";

      [Translation("sv", "Misslyckades med att uppdatera FAQ:n. Försök igen.")]
      [Translation("no", "Kunne ikke oppdatere FAQ-en. Vennligst prøv igjen.")]
      public static string FailToUpdate => "Failed to update the FAQ. Please try again.";

      [Translation("sv", "Misslyckades med att ta bort FAQ:n. Försök igen.")]
      [Translation("no", "Kunne ikke slette FAQ-en. Vennligst prøv igjen.")]
      public static string FailToDelete => "Failed to delete the FAQ. Please try again.";

      [Translation("sv", "Misslyckades med att generera FAQ:n. Försök igen.")]
      [Translation("no", "Kunne ikke generere FAQ-en. Vennligst prøv igjen.")]
      public static string FailToSuggest => "Failed to generate the FAQ. Please try again.";

      [Translation("sv", "Misslyckades med att spara FAQ:n. Försök igen.")]
      [Translation("no", "Kunne ikke lagre FAQ-en. Vennligst prøv igjen.")]
      public static string FailToSave => "Failed to save the FAQs to the CMS. Please try again.";

      [Translation("sv", "Misslyckades med att ändra ordningen på FAQ:n. Försök igen.")]
      [Translation("no", "Kunne ikke endre rekkefølgen på FAQ-en. Vennligst prøv igjen.")]
      public static string FailToReorder => "Failed to reorder the FAQ. Please try again.";

      [Translation("sv", "Misslyckades med att översätta FAQ:n. Försök igen.")]
      [Translation("no", "Kunne ikke oversette FAQ-en. Vennligst prøv igjen.")]
      public static string FailToTranslate => "Failed to translate the FAQs. Please try again.";
    }
  }

  [LocalizationResource(100)]
  public class AuditPageVersion
  {
    [Translation("sv", "Misslyckades med att uppdatera granskningsversionen för sidan. Försök igen.")]
    [Translation("no", "Kunne ikke oppdatere granskingsversjonen for siden. Vennligst prøv igjen.")]
    public static string FailToUpdate => "Failed to update the audit page version. Please try again.";
  }

  /// <summary>
  /// These texts take no placeholders and each ends with the step the user should take next. Reload
  /// the list, reload the page, align the edited rows, or open the block from a page.
  /// </summary>
  [LocalizationResource(100)]
  public class FaqGadget
  {
    [Translation("sv", "Det valda innehållet kan inte redigeras.")]
    [Translation("no", "Det valgte innholdet kan ikke redigeres.")]
    public static string ContentCannotBeEdited => "The selected content cannot be edited.";

    /// <summary>
    /// Distinct from SavedButReloadFailed below: here nothing has been saved and the user must
    /// reload first, whereas there the save succeeded but the refreshed list could not be fetched.
    /// </summary>
    [Translation("sv", "FAQ-listan har ändrats sedan den laddades. Ladda om listan och försök igen.")]
    [Translation("no", "FAQ-listen er endret siden den ble lastet. Last listen på nytt og prøv igjen.")]
    public static string ListChangedSinceLoad => "The FAQ list has changed since it was loaded. Reload the list and try again.";

    [Translation("sv", "FAQ-listan sparades, men den kunde inte laddas om. Ladda om sidan innan du gör fler ändringar.")]
    [Translation("no", "FAQ-listen ble lagret, men den kunne ikke lastes på nytt. Last siden på nytt før du gjør flere endringer.")]
    public static string SavedButReloadFailed => "The FAQs were saved, but the list could not be reloaded. Reload the page before making more changes.";

    /// <summary>
    /// Covers one shared FAQ block edited in more than one row with differing text. The message
    /// names neither the block nor the rows, so a caller wanting to point them out must do so
    /// separately.
    /// </summary>
    [Translation("sv", "Samma delade FAQ-block har ändrats med olika text på flera rader. Gör texten lika eller ångra ändringen på en av raderna och försök igen.")]
    [Translation("no", "Den samme delte FAQ-blokken er endret med ulik tekst på flere rader. Gjør teksten lik eller angre endringen på en av radene og prøv igjen.")]
    public static string SharedBlockConflict => "The same shared FAQ block is edited with different text in more than one row. Make the text the same, or undo the change in one of the rows, and try again.";

    [Translation("sv", "Egenskapen är inte konfigurerad som en AI FAQ-lista.")]
    [Translation("no", "Egenskapen er ikke konfigurert som en AI FAQ-liste.")]
    public static string PropertyNotConfigured => "This property is not configured as an AI FAQ list.";

    [Translation("sv", "Öppna det delade FAQ-blocket från en sida innan du genererar FAQ.")]
    [Translation("no", "Åpne den delte FAQ-blokken fra en side før du genererer FAQ.")]
    public static string SourceContextRequired => "Open the shared FAQ block from a page before generating FAQs.";
  }

  /// <summary>
  /// The keyword texts use "target keyword" and "focus keyword" for the same group, while the
  /// translations consistently use "fokus". The nested Import class holds the messages for the file
  /// import flow.
  /// </summary>
  [LocalizationResource(100)]
  public class AuditPageTargetKeyword
  {
    /// <summary>
    /// Two duplicate checks share this group: one for any keyword already present, and one for a
    /// second primary keyword. Neither takes the keyword as an argument.
    /// </summary>
    [Translation("sv", "Fokusord finns redan.")]
    [Translation("no", "Fokus-søkeord eksisterer allerede.")]
    public static string AuditPageTargetKeywordExists => "Target keyword already exists.";

    [Translation("sv", "Primärt fokusord finns redan.")]
    [Translation("no", "Primært fokus-søkeord eksisterer allerede.")]
    public static string PrimaryTargetKeywordExists => "Primary target keyword already exists.";

    [Translation("sv", "Misslyckades med att skapa fokus-nyckelordet. Försök igen.")]
    [Translation("no", "Kunne ikke opprette fokus-nøkkelordet. Vennligst prøv igjen.")]
    public static string FailToCreate => "Failed to create the focus keyword. Please try again.";

    [Translation("sv", "Misslyckades med att ta bort fokus-nyckelordet. Försök igen.")]
    [Translation("no", "Kunne ikke slette fokus-nøkkelordet. Vennligst prøv igjen.")]
    public static string FailToDelete => "Failed to delete the target keyword. Please try again.";

    [Translation("sv", "Fokusnyckelordet hittades inte.")]
    [Translation("no", "Fokus-nøkkelordet ble ikke funnet.")]
    public static string NotFound => "Focus keyword not found.";

    [Translation("sv", "Misslyckades med att uppdatera fokusnyckelordet. Försök igen.")]
    [Translation("no", "Kunne ikke oppdatere fokus-nøkkelordet. Vennligst prøv igjen.")]
    public static string FailToUpdate => "Failed to update the target keyword. Please try again.";

    /// <summary>
    /// Holds validation messages, run-control messages and progress messages for an import. The
    /// three "Step" texts are numbered 1, 2 and 3, so showing them in that order keeps the
    /// numbering consistent.
    /// </summary>
    [LocalizationResource(100)]
    public class Import
    {
      /// <summary>
      /// The checks here take no arguments: no file, no file name, a non-CSV file. The user sees
      /// which condition failed but not the offending file name.
      /// </summary>
      [Translation("sv", "En fil krävs.")]
      [Translation("no", "En fil er påkrevd.")]
      public static string FileIsRequired => "A file is required.";

      [Translation("sv", "Ett filnamn krävs.")]
      [Translation("no", "Et filnavn er påkrevd.")]
      public static string FileNameIsRequired => "A file name is required.";

      [Translation("sv", "Endast CSV-filer för nyckelordsimport stöds.")]
      [Translation("no", "Bare CSV-filer for nøkkelordimport støttes.")]
      public static string OnlyCsvKeywordImportFilesAreSupported => "Only CSV keyword import files are supported.";

      /// <summary>
      /// Together with NoKeywordImportIsRunning, KeywordImportCancellationRequested and
      /// KeywordImportCancelled, this covers starting while busy, cancelling when idle, and the two
      /// stages of a cancellation. All four are argument-free.
      /// </summary>
      [Translation("sv", "En annan nyckelordsimport körs redan. Vänta tills den är klar innan du startar en ny import.")]
      [Translation("no", "En annen nøkkelordimport kjører allerede. Vent til den er ferdig før du starter en ny import.")]
      public static string AnotherKeywordImportIsAlreadyRunning => "Another keyword import is already running. Please wait until it finishes before starting a new import.";

      [Translation("sv", "Ingen nyckelordsimport körs just nu.")]
      [Translation("no", "Ingen nøkkelordimport kjører nå.")]
      public static string NoKeywordImportIsRunning => "No keyword import is running.";

      [Translation("sv", "Avbrytning av nyckelordsimport har begärts.")]
      [Translation("no", "Avbryting av nøkkelordimport er forespurt.")]
      public static string KeywordImportCancellationRequested => "Keyword import cancellation requested.";

      [Translation("sv", "Nyckelordsimporten avbröts.")]
      [Translation("no", "Nøkkelordimporten ble avbrutt.")]
      public static string KeywordImportCancelled => "Keyword import cancelled.";

      [Translation("sv", "Steg 1: Läser filen och validerar formatet.")]
      [Translation("no", "Trinn 1: Leser filen og validerer formatet.")]
      public static string ImportStep1ReadingFileAndValidatingFormat => "Step 1: Reading file and validating format.";

      /// <summary>
      /// {0} takes the failure reason after a colon, with no closing period. For example,
      /// formatting with the UrlIsMissing text gives "Import failed: URL is missing", since that
      /// text also has no period.
      /// </summary>
      [Translation("sv", "Importen misslyckades: {0}")]
      [Translation("no", "Importen mislyktes: {0}")]
      public static string ImportFailed => "Import failed: {0}";

      /// <summary>
      /// {0} is the detected row count. Formatting with 25 gives "File is valid and readable.
      /// Detected 25 import rows."; the translations keep the count in the same single slot.
      /// </summary>
      [Translation("sv", "Filen är giltig och läsbar. Hittade {0} importrader.")]
      [Translation("no", "Filen er gyldig og lesbar. Fant {0} importrader.")]
      public static string FileIsValidAndReadable => "File is valid and readable. Detected {0} import rows.";

      [Translation("sv", "Steg 2: Ta bort duplicerade nyckelord.")]
      [Translation("no", "Trinn 2: Fjern dupliserte nøkkelord.")]
      public static string ImportStep2RemoveDuplicateKeywords => "Step 2: Remove duplicate keywords.";

      /// <summary>
      /// {0} is the row and {1} the duplicate keywords shown inside square brackets. For example,
      /// row 4 with "seo, cms" gives "Row 4: duplicate keywords [seo, cms] were found and have been
      /// kept only once." The brackets are part of the text, so the caller supplies only the joined
      /// list.
      /// </summary>
      [Translation("sv", "Rad {0}: duplicerade nyckelord [{1}] hittades och har behållits endast en gång.")]
      [Translation("no", "Rad {0}: dupliserte nøkkelord [{1}] ble funnet og er beholdt bare én gang.")]
      public static string DuplicateKeywordsWereFoundAndKeptOnce => "Row {0}: duplicate keywords [{1}] were found and have been kept only once.";

      [Translation("sv", "Steg 3: Importerar målnyckelord rad för rad.")]
      [Translation("no", "Trinn 3: Importerer målnøkkelord rad for rad.")]
      public static string ImportStep3ImportingTargetKeywordsRowByRow => "Step 3: Importing target keywords row by row.";

      [Translation("sv", "Importen av målnyckelord är klar.")]
      [Translation("no", "Importen av målnøkkelord er ferdig.")]
      public static string FinishedImportingTargetKeywords => "Finished importing target keywords.";

      /// <summary>
      /// Three slots: {0} is the row label, and {1}/{2} are shown as a fraction. For example,
      /// formatting with 7, 3 and 10 gives "Importing row 7 (3/10)." The translations keep the same
      /// order, so the fraction reads the same in all three languages.
      /// </summary>
      [Translation("sv", "Importerar rad {0} ({1}/{2}).")]
      [Translation("no", "Importerer rad {0} ({1}/{2}).")]
      public static string ImportingRow => "Importing row {0} ({1}/{2}).";

      [Translation("sv", "URL:en finns inte.")]
      [Translation("no", "URL-en finnes ikke.")]
      public static string UrlDoesNotExist => "URL does not exist.";

      /// <summary>
      /// Argument-free; it does not say which row or URL held the extra primary keyword, so per-row
      /// context has to come from a message such as ImportingRow.
      /// </summary>
      [Translation("sv", "Försök att infoga flera primära nyckelord.")]
      [Translation("no", "Forsøk på å sette inn flere primære nøkkelord.")]
      public static string MultiplePrimaryKeywordsInsertAttempt => "Multiple primary keywords insert attempt.";

      /// <summary>
      /// One slot for all missing columns, so several names must be joined before formatting. For
      /// example, "Url, Keywords" gives "The import file is missing required columns: Url,
      /// Keywords."
      /// </summary>
      [Translation("sv", "Importfilen saknar obligatoriska kolumner: {0}.")]
      [Translation("no", "Importfilen mangler obligatoriske kolonner: {0}.")]
      public static string ImportFileMissingRequiredColumns => "The import file is missing required columns: {0}.";

      /// <summary>
      /// This text and KeywordsAreMissing are short phrases without a trailing period. They can
      /// therefore be placed inside a longer sentence, such as the {0} of ImportFailed, without
      /// doubled punctuation.
      /// </summary>
      [Translation("sv", "URL saknas")]
      [Translation("no", "URL mangler")]
      public static string UrlIsMissing => "URL is missing";

      [Translation("sv", "Nyckelord saknas")]
      [Translation("no", "Nøkkelord mangler")]
      public static string KeywordsAreMissing => "Keywords are missing";
    }
  }

  /// <summary>
  /// Version-level keyword texts, kept apart from AuditPageTargetKeyword so the same member names
  /// (NotFound, FailToCreate, FailToUpdate) can exist in both classes without clashing.
  /// </summary>
  [LocalizationResource(100)]
  public class AuditPageTargetKeywordVersion
  {
    [Translation("sv", "Versionen av fokusnyckelordet hittades inte.")]
    [Translation("no", "Versjonen av fokus-nøkkelordet ble ikke funnet.")]
    public static string NotFound => "Focus keyword version not found.";

    [Translation("sv", "Misslyckades med att ta bort versionerna av fokusnyckelordet. Försök igen.")]
    [Translation("no", "Kunne ikke slette versjonene av fokusnøkkelordet. Vennligst prøv igjen.")]
    public static string FailToDeleteItems => "Failed to delete the focus keyword versions. Please try again.";

    [Translation("sv", "Misslyckades med att skapa versionen av fokusnyckelordet. Försök igen.")]
    [Translation("no", "Kunne ikke opprette versjonen av fokusnøkkelordet. Vennligst prøv igjen.")]
    public static string FailToCreate => "Failed to create the focus keyword version. Please try again.";

    [Translation("sv", "Misslyckades med att uppdatera versionen av fokusnyckelordet. Försök igen.")]
    [Translation("no", "Kunne ikke oppdatere versjonen av fokusnøkkelordet. Vennligst prøv igjen.")]
    public static string FailToUpdate => "Failed to update the focus keyword version. Please try again.";
  }

  /// <summary>
  /// Two argument-free failures: removing the existing generated keywords and generating new ones.
  /// Each ends with a retry sentence.
  /// </summary>
  [LocalizationResource(100)]
  public class AuditPageGeneratedKeyword
  {
    [Translation("sv", "Misslyckades med att ta bort de befintliga genererade nyckelorden. Försök igen.")]
    [Translation("no", "Kunne ikke slette de eksisterende genererte nøkkelordene. Vennligst prøv igjen.")]
    public static string FailToDeleteExistItems => "Failed to delete the existing generated keywords. Please try again.";

    [Translation("sv", "Misslyckades med att generera nyckelord. Försök igen.")]
    [Translation("no", "Kunne ikke generere nøkkelord. Vennligst prøv igjen.")]
    public static string FailToSuggest => "Failed to generate keywords. Please try again.";
  }

  /// <summary>
  /// Inside Faq, the name General means Faq.General, so code there reaches this class only as
  /// LocalizationResources.General. Its texts take no arguments.
  /// </summary>
  [LocalizationResource(100)]
  public class General
  {
    [Translation("sv", "Innehållet är tomt.")]
    [Translation("no", "Innholdet er tomt.")]
    public static string EmptyContent => "Content is empty.";

    [Translation("sv", "Ogiltig innehållslänk.")]
    [Translation("no", "Ugyldig innholdskobling.")]
    public static string InvalidContentLink => "Invalid content link.";

    [Translation("sv", "Publik URL hittades inte.")]
    [Translation("no", "Offentlig URL ble ikke funnet.")]
    public static string PublicUrlNotFound => "Public URL not found.";

    /// <summary>
    /// Two separate texts distinguish a page whose HTML was read but had no title from a failure to
    /// fetch the title at all.
    /// </summary>
    [Translation("sv", "Sidans titel hittades inte i den offentliga sidans HTML.")]
    [Translation("no", "Fant ikke sidetittelen i HTML-koden for den offentlige siden.")]
    public static string PublicPageTitleNotFound => "Page title not found in the public page HTML.";

    [Translation("sv", "Det gick inte att hämta den offentliga sidans titel.")]
    [Translation("no", "Kunne ikke hente tittelen på den offentlige siden.")]
    public static string FailToGetPublicPageTitle => "Failed to retrieve the public page title.";
  }

  /// <summary>
  /// This is the top-level Assessment class. From inside Scanner the nested Scanner.Assessment
  /// hides it, so code there must write LocalizationResources.Assessment to reach these texts.
  /// </summary>
  [LocalizationResource(100)]
  public class Assessment
  {
    [Translation("sv", "Det gick inte att analysera denna sida.")]
    [Translation("no", "Kunne ikke analysere denne siden.")]
    public static string UnableToAnalyzePage => "Unable to analyze this page.";

    /// <summary>
    /// The two "not found" texts in this class that carry attributes take no argument, so they do
    /// not identify the page or profile that was looked up.
    /// </summary>
    [Translation("sv", "Bedömningssidan hittades inte.")]
    [Translation("no", "Vurderingssiden ble ikke funnet.")]
    public static string AssessmentPageNotFound => "Assessment page not found.";

    public static string AssessmentCheckerNotFound => "Assessment checker not found.";

    [Translation("sv", "Bedömningsprofilen för webbplatsen hittades inte.")]
    [Translation("no", "Vurderingsprofilen for nettstedet ble ikke funnet.")]
    public static string AssessmentSiteProfileNotFound => "Assessment site profile not found.";
  }

  [LocalizationResource(100)]
  public class User
  {
    /// <summary>
    /// The text asks the user to sign in and says nothing about a user ID; what is shown is this
    /// wording, whatever the property is named.
    /// </summary>
    [Translation("sv", "Du är inte autentiserad. Vänligen logga in för att fortsätta")]
    [Translation("no", "Du er ikke autentisert. Vennligst logg inn for å fortsette")]
    public static string CannotGetUserId => "You're not authenticated. Please sign-in to continue";

    [Translation("sv", "Kunde inte hämta användarnamnet.")]
    [Translation("no", "Kunne ikke hente brukernavnet.")]
    public static string CannotGetUsername => "Could not retrieve the Username.";

    [Translation("sv", "Kunde inte hämta e-postadressen.")]
    [Translation("no", "Kunne ikke hente e-postadressen.")]
    public static string CannotGetEmail => "Could not retrieve the Email.";

    /// <summary>
    /// A combined variant of the two texts above for when neither value could be read. None of the
    /// three takes an argument.
    /// </summary>
    [Translation("sv", "Kunde inte hämta e-postadressen eller användarnamnet.")]
    [Translation("no", "Kunne ikke hente e-postadressen eller brukernavnet.")]
    public static string CannotGetEmailOrUsername => "Could not retrieve the Email or Username.";
  }

  /// <summary>
  /// Declared static, so it cannot be instantiated and may hold only static members; its nested
  /// TestConnection, GoogleAnalytics and GoogleAds classes are declared static too. The texts cover
  /// Google connections, site mappings and search data.
  /// </summary>
  [LocalizationResource(100)]
  public static class SeoManager
  {
    /// <summary>
    /// The English text contains the literal name GoogleDataScheduledJob, as does
    /// GoogleAccountDisconnectBlockedByJob. Renaming that job elsewhere leaves these strings
    /// unchanged, because they are plain text.
    /// </summary>
    [Translation("sv", "GSC-mappning kan inte ändras medan schemalagt jobb körs")]
    [Translation("no", "GSC-mapping kan ikke endres mens den planlagte jobben kjører")]
    public static string SiteMappingBlockedByJob => "Cannot perform any change to site mapping when GoogleDataScheduledJob is running.";

    [Translation("sv", "Misslyckades med att uppdatera Google-anslutningen")]
    [Translation("no", "Feil ved oppdatering av Google-tilkoblingen")]
    public static string FailToUpdateGoogleConnection => "Failed to update the Google connection.";

    [Translation("sv", "Google-anslutning hittades inte")]
    [Translation("no", "Google-tilkobling ble ikke funnet")]
    public static string GoogleConnectionNotFound => "Google connection not found.";

    [Translation("sv", "Google-tjänstkontot hittades inte")]
    [Translation("no", "Google-tjenestekontoen ble ikke funnet")]
    public static string GoogleServiceAccountNotFound => "Google service account not found.";

    /// <summary>
    /// This text and the next two cover the three token steps: exchanging an authorization code,
    /// refreshing an access token and revoking a token. None takes the error detail as an argument.
    /// </summary>
    [Translation("sv", "Misslyckades med att utbyta koden mot en Google-token")]
    [Translation("no", "Feil ved utveksling av koden mot en Google-token")]
    public static string FailToExchangeCode => "Failed to exchange the authorization code for a Google token.";

    [Translation("sv", "Misslyckades med att förnya Google-token")]
    [Translation("no", "Feil ved fornyelse av Google-token")]
    public static string FailToRefreshToken => "Failed to refresh the Google access token.";

    [Translation("sv", "Misslyckades med att återkalla Google-token")]
    [Translation("no", "Feil ved tilbakekalling av Google-token")]
    public static string FailToRevokeToken => "Failed to revoke the Google token.";

    [Translation("sv", "Det går inte att koppla bort ett Google-konto medan det schemalagda jobbet körs")]
    [Translation("no", "Kan ikke koble fra Google-kontoen mens den planlagte jobben kjører")]
    public static string GoogleAccountDisconnectBlockedByJob => "Cannot disconnect any Google account while GoogleDataScheduledJob is running.";

    [Translation("sv", "GSC är inte ansluten")]
    [Translation("no", "GSC er ikke tilkoblet")]
    public static string GscIsNotConnected => "GSC is not connected";

    /// <summary>
    /// Argument-free; it reports a keyword that was not supplied, while GscKeywordNotFound covers
    /// one that was supplied but not found.
    /// </summary>
    [Translation("sv", "Nyckelord krävs.")]
    [Translation("no", "Nøkkelord er påkrevd.")]
    public static string KeywordIsRequired => "Keyword is required.";

    [Translation("sv", "GSC-nyckelordet hittades inte.")]
    [Translation("no", "GSC-nøkkelordet ble ikke funnet.")]
    public static string GscKeywordNotFound => "GSC keyword not found.";

    [Translation("sv", "Misslyckades med att koppla från tjänsten")]
    [Translation("no", "Mislyktes i å koble fra tjenesten")]
    public static string FailToDisconnect => "Failed to disconnect the service";

    [Translation("sv", "Misslyckades med att hämta Google-anslutningar")]
    [Translation("no", "Mislyktes i å hente Google-tilkoblinger")]
    public static string FailToGetGoogleConnections => "Failed to get Google connections";

    /// <summary>
    /// The English text speaks of a Google site URL, as does GoogleSiteNotFound; both take no
    /// placeholder, so the URL in question is not shown.
    /// </summary>
    [Translation("sv", "Webbplatsens mappnings-URL hittades inte")]
    [Translation("no", "Nettstedets mappings-URL ble ikke funnet")]
    public static string InvalidSiteMapping => "Google site URL not found";

    [Translation("sv", "Misslyckades med att hämta konfigurationen för Google-åtkomst")]
    [Translation("no", "Mislyktes i å hente konfigurasjonen for Google-tilgang")]
    public static string FailToGetOAuth2Config => "Failed to get Google OAuth2 configuration";

    [Translation("sv", "Misslyckades med att hämta Google-webbplatser")]
    [Translation("no", "Kunne ikke hente Google-nettsteder")]
    public static string FailToGetGoogleSites => "Failed to get Google sites";

    [Translation("sv", "Det gick inte att hämta webbplatsmappningar")]
    [Translation("no", "Kunne ikke hente nettstedsmappinger")]
    public static string FailToGetGoogleSiteMappings => "Failed to get site mappings";

    [Translation("sv", "Misslyckades med att hämta sökstatistik")]
    [Translation("no", "Mislyktes i å hente søkeanalyse")]
    public static string FailToFetchSearchAnalytics => "Failed to fetch search analytics";

    /// <summary>
    /// Tells the user to retry later but gives no time, since it takes no argument; any retry delay
    /// has to be reported separately.
    /// </summary>
    [Translation("sv", "Google Analytics-egenskapens kvot har förbrukats. Försök igen senare.")]
    [Translation("no", "Google Analytics-egenskapens kvote er brukt opp. Prøv igjen senere.")]
    public static string GoogleAnalyticsPropertyQuotaExceeded => "The Google Analytics property quota has been exhausted. Try again later.";

    [Translation("sv", "Google-webbplatsens URL hittades inte")]
    [Translation("no", "Google-nettstedets URL ble ikke funnet")]
    public static string GoogleSiteNotFound => "Google site URL not found";

    [Translation("sv", "Det gick inte att uppdatera webbplatsmappningen")]
    [Translation("no", "Kunne ikke oppdatere nettstedsmappingen")]
    public static string FailToAddSiteMapping => "An error occurred while updating the site mapping";

    [Translation("sv", "Det gick inte att hämta webbplatsmappningar")]
    [Translation("no", "Kunne ikke hente nettstedstilkoblinger")]
    public static string SiteMappingNotFound => "Could not retrieve site mapping";

    /// <summary>
    /// Refuses the update and names the required step, disconnecting the site first, in all three
    /// languages. It takes no placeholder.
    /// </summary>
    [Translation("sv", "Det är inte tillåtet att uppdatera GSC för en befintlig webbplatskoppling. Koppla bort webbplatsen först")]
    [Translation("no", "Det er ikke tillatt å oppdatere GSC for en eksisterende nettstedstilknytning. Koble fra nettstedet først")]
    public static string UpdateExistingSiteMappingIsNotAllowed => "Updating GSC for an existing site mapping is not permitted. Please disconnect the site before proceeding";

    /// <summary>
    /// This text and GoogleAnalytics.NotAuthorizedMessage follow the same pattern for the two
    /// Google services. Each names the product "AI Assistant" as fixed text in all three languages.
    /// </summary>
    [Translation("sv", "Åtkomst till Google Search Console-data är inte auktoriserad. Vänligen se över dina inställningar för webbplatsegendom och se till att du har gett åtkomst till AI Assistant.")]
    [Translation("no", "Tilgang til Google Search Console-data er ikke autorisert. Vennligst se over innstillingene for søkeegenskapen din og kontroller at du har gitt tilgang til AI Assistant.")]
    public static string GscNotAuthorizedMessage => "Access to Google Search Console data is not authorized. Please review your property settings and ensure you have granted access to AI Assistant.";

    [Translation("sv", "GSC-sidan hittades inte.")]
    [Translation("no", "GSC-siden ble ikke funnet.")]
    public static string GscPageNotFound => "Gsc page not found.";

    [Translation("sv", "Google-tjänstekontot är inte konfigurerat.")]
    [Translation("no", "Google-tjenestekontoen er ikke konfigurert.")]
    public static string GoogleServiceAccountIsNotConfigured => "Google service account is not configured.";

    /// <summary>
    /// Result texts for a connection test. Success and failure variants exist for Search Console,
    /// Analytics Admin and Ads, plus input checks for an email and a connection ID. None takes a
    /// placeholder.
    /// </summary>
    [LocalizationResource(100)]
    public static class TestConnection
    {
      [Translation("sv", "E-post krävs.")]
      [Translation("no", "E-post er påkrevd.")]
      public static string EmailIsRequired => "Email is required.";

      [Translation("sv", "Anslutnings-ID krävs.")]
      [Translation("no", "Tilkoblings-ID er påkrevd.")]
      public static string ConnectionIdIsRequired => "Connection ID is required.";

      /// <summary>
      /// Distinguishes a connection that succeeded but can see no sites from
      /// SuccessfullyConnectedToGsc; NoGaAccountFound and NoGoogleAdsCustomerFound play the same
      /// role for the other two services.
      /// </summary>
      [Translation("sv", "Ansluten till Google Search Console, men ingen åtkomst till webbplatser är tillgänglig.")]
      [Translation("no", "Koblet til Google Search Console, men ingen tilgang til nettsteder er tilgjengelig.")]
      public static string NoGscSiteFound => "Connected to Google Search Console, but no site access is available.";

      [Translation("sv", "Anslutningen till Google Search Console API lyckades.")]
      [Translation("no", "Tilkobling til Google Search Console API var vellykket.")]
      public static string SuccessfullyConnectedToGsc => "Successfully connected to Google Search Console API.";

      [Translation("sv", "Anslutningen till Google Analytics Admin API lyckades.")]
      [Translation("no", "Tilkobling til Google Analytics Admin API var vellykket.")]
      public static string SuccessfullyConnectedToGaAdmin => "Successfully connected to Google Analytics Admin API.";

      [Translation("sv", "Ansluten till Google Analytics Admin, men inget konto är tillgängligt.")]
      [Translation("no", "Koblet til Google Analytics Admin, men ingen konto er tilgjengelig.")]
      public static string NoGaAccountFound => "Connected to Google Analytics Admin, but no account is available.";

      [Translation("sv", "Otillräckliga behörigheter för Google Search Console.")]
      [Translation("no", "Utilstrekkelige tillatelser for Google Search Console.")]
      public static string InsufficientPermissionGsc => "Insufficient permissions for Google Search Console.";

      [Translation("sv", "Otillräckliga behörigheter för åtkomst till Google Analytics Admin.")]
      [Translation("no", "Utilstrekkelige tillatelser for tilgang til Google Analytics Admin.")]
      public static string InsufficientPermissionGaAdmin => "Insufficient permissions for Google Analytics Admin access.";

      /// <summary>
      /// A combined success text for all three services at once. The individual texts above remain
      /// for cases where only one service is reported.
      /// </summary>
      [Translation("sv", "Ansluten till Google Search Console, Google Analytics och Google Ads API:er.")]
      [Translation("no", "Tilkoblet Google Search Console-, Google Analytics- og Google Ads-APIene.")]
      public static string SuccessfullyConnectedToGscGaAndGoogleAds => "Successfully connected to Google Search Console, Google Analytics and Google Ads APIs.";

      [Translation("sv", "Inget Google Ads-kundkonto är tillgängligt.")]
      [Translation("no", "Ingen Google Ads-konto er tilgjengelig.")]
      public static string NoGoogleAdsCustomerFound => "Connected to Google Ads, but no customer account is accessible.";

      [Translation("sv", "Anslutningen till Google Ads API lyckades.")]
      [Translation("no", "Tilkobling til Google Ads API var vellykket.")]
      public static string SuccessfullyConnectedToGoogleAds => "Successfully connected to Google Ads API.";

      [Translation("sv", "Otillräckliga behörigheter för Google Ads.")]
      [Translation("no", "Utilstrekkelige tillatelser for Google Ads.")]
      public static string InsufficientPermissionGoogleAds => "Insufficient permissions for Google Ads.";

      /// <summary>
      /// Separate from InsufficientPermissionGoogleAds above: that one reports missing permissions,
      /// this one an invalid or unapproved developer token.
      /// </summary>
      [Translation("sv", "Google Ads-utvecklartoken är ogiltig eller inte godkänd.")]
      [Translation("no", "Google Ads-utviklertokenet er ugyldig eller ikke godkjent.")]
      public static string InvalidGoogleAdsDeveloperToken => "The Google Ads developer token is invalid or not approved.";

      [Translation("sv", "Ditt Google-konto är inte aktiverat.")]
      [Translation("no", "Google-kontoen din er ikke aktivert.")]
      public static string GoogleAccountNotActivated => "Your Google Account is not activated.";
    }

    /// <summary>
    /// Every text in this class is argument-free, so each can be shown as returned. Most follow the
    /// shape "An error occurred while fetching …", one per kind of report data requested.
    /// </summary>
    [LocalizationResource(100)]
    public static class GoogleAnalytics
    {
      [Translation("sv", "Misslyckades med att hämta Google Analytics-konton")]
      [Translation("no", "Kunne ikke hente Google Analytics-kontoer")]
      public static string FailToGetGoogleAnalyticsAccounts => "Failed to get Google Analytics accounts";

      [Translation("sv", "Misslyckades med att hämta Google Analytics-egendomar")]
      [Translation("no", "Kunne ikke hente Google Analytics-eiendommer")]
      public static string FailToGetGoogleAnalyticsProperties => "Failed to get Google Analytics properties";

      [Translation("sv", "Misslyckades med att hämta dataströmmar för Google Analytics-egendomen")]
      [Translation("no", "Kunne ikke hente datastrømmer for Google Analytics-eiendommen")]
      public static string FailToGetGoogleAnalyticsPropertyDataStreams => "Failed to get Google Analytics property data streams";

      [Translation("sv", "Misslyckades med att hämta länder för Google Analytics-egendomen")]
      [Translation("no", "Kunne ikke hente land for Google Analytics-eiendommen")]
      public static string FailToGetGoogleAnalyticsPropertyCountries => "Failed to get Google Analytics property countries";

      /// <summary>
      /// The four "not found" texts here mirror the four "FailToGet…" texts above: accounts,
      /// properties, data streams and countries. They separate an empty result from a failed
      /// request.
      /// </summary>
      [Translation("sv", "Inget Google Analytics-konto hittades")]
      [Translation("no", "Fant ingen Google Analytics-kontoer")]
      public static string GoogleAnalyticAccountNotFound => "Google Analytics account not found";

      [Translation("sv", "Ingen Google Analytics-egendom hittades")]
      [Translation("no", "Fant ingen Google Analytics-eiendommer")]
      public static string GoogleAnalyticPropertyNotFound => "Google Analytics property not found";

      [Translation("sv", "Inga dataströmmar hittades för Google Analytics-egendomen")]
      [Translation("no", "Fant ingen datastrømmer for Google Analytics-eiendommen")]
      public static string GoogleAnalyticPropertyDataStreamsNotFound => "Google Analytics property data streams not found";

      [Translation("sv", "Inga länder hittades för Google Analytics-egendomen")]
      [Translation("no", "Fant ingen land for Google Analytics-eiendommen")]
      public static string GoogleAnalyticPropertyCountryNotFound => "Google Analytics property country not found";

      /// <summary>
      /// The longest Analytics message tells the user to check the property mapping and
      /// permissions. The translations carry only the first sentence, so the English text is the
      /// only one that includes that advice.
      /// </summary>
      [Translation("sv", "Google Analytics-egendomens rapporteringstidszon är inte tillgänglig.")]
      [Translation("no", "Google Analytics-eiendomens rapporteringstidssone er ikke tilgjengelig.")]
      public static string ReportingTimeZoneUnavailable => "The Google Analytics property's reporting time zone is unavailable. Check the property mapping and permissions, then try again.";

      [Translation("sv", "Det gick inte att uppdatera egendomsmappningen")]
      [Translation("no", "Kunne ikke oppdatere eiendomsmappingen")]
      public static string FailToUpdatePropertyMapping => "An error occurred while updating the property mapping";

      [Translation("sv", "Det gick inte att hämta egendomsmappningen")]
      [Translation("no", "Kunne ikke hente eiendomsmappingen")]
      public static string FailToGetPropertyMapping => "An error occurred while fetching the property mapping";

      [Translation("sv", "Det gick inte att hämta sidvisningar")]
      [Translation("no", "Kunne ikke hente sidevisninger")]
      public static string FailToGetPageViews => "An error occurred while fetching the page views.";

      public static string FailToGetPageInsights => "An error occurred while fetching the GA page insights.";

      [Translation("sv", "Det gick inte att hämta periodiska sidmätvärden")]
      [Translation("no", "Kunne ikke hente periodiske sidemålinger")]
      public static string FailToGetPeriodicPageViews => "An error occurred while fetching periodic page views.";

      [Translation("sv", "Det gick inte att hämta realtidsstatistik")]
      [Translation("no", "Kunne ikke hente sanntidsstatistikk")]
      public static string FailToGetRealtimeStatistics => "An error occurred while fetching realtime statistics.";

      [Translation("sv", "Det gick inte att hämta realtidstrafik")]
      [Translation("no", "Kunne ikke hente sanntidstrafikk")]
      public static string FailToGetRealtimeTraffic => "An error occurred while fetching realtime traffic.";

      [Translation("sv", "Det gick inte att hämta realtidsfördelningen.")]
      [Translation("no", "Kunne ikke hente sanntidsfordelingen.")]
      public static string FailToGetRealtimeBreakdown => "An error occurred while fetching realtime breakdown.";

      [Translation("sv", "Det gick inte att hämta inställningarna för nyckelhändelser.")]
      [Translation("no", "Kunne ikke hente innstillingene for nøkkelhendelser.")]
      public static string FailToGetKeyEventSettings => "An error occurred while fetching key event settings.";

      [Translation("sv", "Det gick inte att hämta användarnas första källor")]
      [Translation("no", "Kunne ikke hente brukernes første kilder")]
      public static string FailToGetFirstUserSources => "An error occurred while fetching first user sources.";

      [Translation("sv", "Det gick inte att hämta trafikkällor.")]
      [Translation("no", "Kunne ikke hente trafikkilder.")]
      public static string FailToGetTrafficSources => "An error occurred while fetching traffic sources.";

      [Translation("sv", "Det gick inte att hämta data för social trafik.")]
      [Translation("no", "Kunne ikke hente data for sosial trafikk.")]
      public static string FailToGetSocialTraffic => "An error occurred while fetching social traffic data.";

      /// <summary>
      /// The AI traffic texts (overview, trend, per-tool trend, share, performance, top pages, top
      /// countries) use "KI" in Norwegian and "AI" in Swedish and English for the same term.
      /// </summary>
      [Translation("sv", "Det gick inte att hämta översikten över AI-trafik.")]
      [Translation("no", "Kunne ikke hente oversikten over KI-trafikk.")]
      public static string FailToGetAiTrafficOverview => "An error occurred while fetching AI traffic overview data.";

      [Translation("sv", "Det gick inte att hämta trenden för AI-trafik.")]
      [Translation("no", "Kunne ikke hente trenden for KI-trafikk.")]
      public static string FailToGetAiTrafficOverviewTrend => "An error occurred while fetching AI traffic overview trend data.";

      [Translation("sv", "Det gick inte att hämta AI-verktygstrafikens trend.")]
      [Translation("no", "Kunne ikke hente trenden for KI-verktøytrafikk.")]
      public static string FailToGetAiTrafficSourceTrend => "An error occurred while fetching AI tool traffic trend data.";

      [Translation("sv", "Det gick inte att hämta AI-verktygens trafikandel.")]
      [Translation("no", "Kunne ikke hente trafikkandelen for KI-verktøy.")]
      public static string FailToGetAiTrafficSourceShare => "An error occurred while fetching AI tool traffic share data.";

      [Translation("sv", "Det gick inte att hämta AI-verktygens prestanda.")]
      [Translation("no", "Kunne ikke hente ytelsen til KI-verktøy.")]
      public static string FailToGetAiTrafficSourcePerformance => "An error occurred while fetching AI tool performance data.";

      [Translation("sv", "Det gick inte att hämta de främsta sidorna från AI-trafik.")]
      [Translation("no", "Kunne ikke hente de mest besøkte sidene fra KI-trafikk.")]
      public static string FailToGetAiTrafficTopPages => "An error occurred while fetching top pages from AI traffic.";

      [Translation("sv", "Det gick inte att hämta de främsta länderna från AI-trafik.")]
      [Translation("no", "Kunne ikke hente de fremste landene fra KI-trafikk.")]
      public static string FailToGetAiTrafficTopCountries => "An error occurred while fetching top countries from AI traffic.";

      [Translation("sv", "Det gick inte att hämta trenden för social trafik.")]
      [Translation("no", "Kunne ikke hente trenden for sosial trafikk.")]
      public static string FailToGetSocialTrafficTrend => "An error occurred while fetching the social traffic trend.";

      [Translation("sv", "Det gick inte att hämta social trafik per nätverk.")]
      [Translation("no", "Kunne ikke hente sosial trafikk per nettverk.")]
      public static string FailToGetSocialTrafficByNetwork => "An error occurred while fetching social traffic by network.";

      [Translation("sv", "Det gick inte att hämta de främsta sociala kampanjerna.")]
      [Translation("no", "Kunne ikke hente de beste sosiale kampanjene.")]
      public static string FailToGetTopSocialCampaigns => "An error occurred while fetching top social campaigns.";

      [Translation("sv", "Det gick inte att hämta de främsta sociala landningssidorna.")]
      [Translation("no", "Kunne ikke hente de beste sosiale landingssidene.")]
      public static string FailToGetTopSocialLandingPages => "An error occurred while fetching top social landing pages.";

      [Translation("sv", "Det gick inte att hämta social trafik per enhet.")]
      [Translation("no", "Kunne ikke hente sosial trafikk per enhet.")]
      public static string FailToGetSocialTrafficByDevice => "An error occurred while fetching social traffic by device.";

      [Translation("sv", "Det gick inte att hämta data för trafikkällor.")]
      [Translation("no", "Kunne ikke hente data for trafikkilder.")]
      public static string FailToGetTrafficAcquisition => "An error occurred while fetching traffic acquisition data.";

      [Translation("sv", "Det gick inte att hämta trenden för trafikanskaffning.")]
      [Translation("no", "Kunne ikke hente trenden for trafikkanskaffelse.")]
      public static string FailToGetTrafficAcquisitionTrend => "An error occurred while fetching the traffic acquisition trend.";

      [Translation("sv", "Det gick inte att hämta konverteringsgraden för trafikanskaffning.")]
      [Translation("no", "Kunne ikke hente konverteringsraten for trafikkanskaffelse.")]
      public static string FailToGetTrafficAcquisitionConversionRate => "An error occurred while fetching the traffic acquisition conversion rate.";

      [Translation("sv", "Det gick inte att hämta retentionsdata.")]
      [Translation("no", "Kunne ikke hente retensjonsdata.")]
      public static string FailToGetRetention => "An error occurred while fetching retention data.";

      [Translation("sv", "Det gick inte att hämta översiktsdata för landningssidor.")]
      [Translation("no", "Kunne ikke hente oversiktsdata for landingssider.")]
      public static string FailToGetLandingPageOverview => "An error occurred while fetching landing page overview data.";

      [Translation("sv", "Det gick inte att hämta trenden för landningssidor.")]
      [Translation("no", "Kunne ikke hente trenden for landingssider.")]
      public static string FailToGetLandingPageOverviewTrend => "An error occurred while fetching the landing page overview trend.";

      [Translation("sv", "Det gick inte att hämta trenden för landningssidor per sida.")]
      [Translation("no", "Kunne ikke hente trenden for landingssider etter side.")]
      public static string FailToGetLandingPageTrend => "An error occurred while fetching the landing page trend.";

      [Translation("sv", "Det gick inte att hämta fördelningen för landningssidor.")]
      [Translation("no", "Kunne ikke hente fordelingen for landingssider.")]
      public static string FailToGetLandingPageDistribution => "An error occurred while fetching the landing page distribution.";

      [Translation("sv", "Det gick inte att hämta resultat för landningssidor.")]
      [Translation("no", "Kunne ikke hente resultater for landingssider.")]
      public static string FailToGetLandingPagePerformance => "An error occurred while fetching landing page performance.";

      [Translation("sv", "Det gick inte att hämta översiktsdata för teknik.")]
      [Translation("no", "Kunne ikke hente oversiktsdata for teknologi.")]
      public static string FailToGetTechnologyOverview => "An error occurred while fetching technology overview data.";

      [Translation("sv", "Det gick inte att hämta tekniktrenden.")]
      [Translation("no", "Kunne ikke hente teknologitrenden.")]
      public static string FailToGetTechnologyOverviewTrend => "An error occurred while fetching the technology overview trend.";

      [Translation("sv", "Det gick inte att hämta teknikresultat.")]
      [Translation("no", "Kunne ikke hente teknologiresultater.")]
      public static string FailToGetTechnologyPerformance => "An error occurred while fetching technology performance.";

      [Translation("sv", "Det gick inte att hämta kampanjens nyckeltal.")]
      [Translation("no", "Kunne ikke hente kampanjens nøkkeltall.")]
      public static string FailToGetCampaignKpis => "An error occurred while fetching campaign KPIs.";

      [Translation("sv", "Det gick inte att hämta kampanjtrenden.")]
      [Translation("no", "Kunne ikke hente kampanjtrenden.")]
      public static string FailToGetCampaignKpisTrend => "An error occurred while fetching the campaign overview trend.";

      [Translation("sv", "Det gick inte att hämta händelseöversikten.")]
      [Translation("no", "Kunne ikke hente hendelsesoversikten.")]
      public static string FailToGetEventOverview => "An error occurred while fetching event overview data.";

      [Translation("sv", "Det gick inte att hämta händelsetrenden.")]
      [Translation("no", "Kunne ikke hente hendelsestrenden.")]
      public static string FailToGetEventOverviewTrend => "An error occurred while fetching the event overview trend.";

      [Translation("sv", "Det gick inte att hämta händelseresultat.")]
      [Translation("no", "Kunne ikke hente hendelsesresultater.")]
      public static string FailToGetEventPerformance => "An error occurred while fetching event performance.";

      [Translation("sv", "Det gick inte att hämta händelsefördelningen.")]
      [Translation("no", "Kunne ikke hente hendelsesfordelingen.")]
      public static string FailToGetEventBreakdown => "An error occurred while fetching event breakdown data.";

      [Translation("sv", "Det gick inte att hämta bidrag från nyckelhändelser.")]
      [Translation("no", "Kunne ikke hente bidrag fra nøkkelhendelser.")]
      public static string FailToGetKeyEventContribution => "An error occurred while fetching key event contribution.";

      [Translation("sv", "Det gick inte att hämta trenden för kampanjsessioner.")]
      [Translation("no", "Kunne ikke hente trenden for kampanjeøkter.")]
      public static string FailToGetCampaignSessionsTrend => "An error occurred while fetching the campaign sessions trend.";

      [Translation("sv", "Det gick inte att hämta kampanjresultat.")]
      [Translation("no", "Kunne ikke hente kampanjeresultater.")]
      public static string FailToGetCampaignPerformance => "An error occurred while fetching campaign performance.";

      [Translation("sv", "Det gick inte att hämta UTM-kampanjresultat.")]
      [Translation("no", "Kunne ikke hente resultater for UTM-kampanjer.")]
      public static string FailToGetUtmCampaignPerformance => "An error occurred while fetching UTM campaign performance.";

      [Translation("sv", "Det gick inte att hämta de främsta hänvisningskällorna.")]
      [Translation("no", "Kunne ikke hente de beste henvisningskildene.")]
      public static string FailToGetTopReferrers => "An error occurred while fetching top referrers.";

      [Translation("sv", "Det gick inte att hämta de främsta sökmotorerna.")]
      [Translation("no", "Kunne ikke hente de beste søkemotorene.")]
      public static string FailToGetTopSearchEngines => "An error occurred while fetching top search engines.";

      /// <summary>
      /// Tells the user to review consent settings, whereas the Search Console counterpart
      /// GscNotAuthorizedMessage refers to property settings.
      /// </summary>
      [Translation("sv", "Åtkomst till Google Analytics-data är inte auktoriserad. Vänligen se över dina samtyckesinställningar och se till att du har gett åtkomst till AI Assistant.")]
      [Translation("no", "Tilgang til Google Analytics-data er ikke autorisert. Vennligst se gjennom samtykkeinnstillingene dine og kontroller at du har gitt tilgang til AI Assistant.")]
      public static string NotAuthorizedMessage => "Access to Google Analytics data is not authorized. Please review your consent settings and ensure you have granted access to AI Assistant.";
    }

    /// <summary>
    /// Google Ads texts covering login customers, customer IDs, hierarchy, configuration and
    /// metrics retrieval. None takes an argument, so no customer ID is shown in any of them.
    /// </summary>
    [LocalizationResource(100)]
    public static class GoogleAds
    {
      [Translation("sv", "Misslyckades med att hämta listan över login-kunder.")]
      [Translation("no", "Kunne ikke hente listen over login-kunder.")]
      public static string FailToGetLoginCustomers => "Failed to get the list of login customers.";

      [Translation("sv", "Kund-ID hittades inte.")]
      [Translation("no", "Kunde-ID ble ikke funnet.")]
      public static string CustomerIdNotFound => "Customer ID not found.";

      [Translation("sv", "Login-kund-ID hittades inte.")]
      [Translation("no", "Login-kunde-ID ble ikke funnet.")]
      public static string LoginCustomerIdNotFound => "Login customer ID not found.";

      [Translation("sv", "Det gick inte att hämta Google Ads-kundhierarkin.")]
      [Translation("no", "Kunne ikke hente Google Ads-kundehierarkiet.")]
      public static string FailToGetCustomerHierarchy => "Failed to get Google Ads customer hierarchy.";

      [Translation("sv", "Google Ads-inställningarna är inte konfigurerade.")]
      [Translation("no", "Google Ads-innstillinger er ikke konfigurert.")]
      public static string GoogleAdsSettingIsNotConfigured => "Google Ads setting is not configured.";

      /// <summary>
      /// A fixed refusal with no placeholder; it states that OAuth2 connections are not supported
      /// for this service but not which connection kind is expected instead.
      /// </summary>
      [Translation("sv", "OAuth2-anslutning stöds inte.")]
      [Translation("no", "OAuth2-tilkobling støttes ikke.")]
      public static string NotSupportOAuth2Connection => "OAuth2 connection is not supported.";

      [Translation("sv", "Misslyckades med att hämta historisk statistik för sökord.")]
      [Translation("no", "Kunne ikke hente historisk metrikk for søkeord.")]
      public static string FailToGetKeywordHistoricalMetrics => "Failed to retrieve keyword historical metrics.";

      [Translation("sv", "Misslyckades med att hämta daglig Google Ads-statistik.")]
      [Translation("no", "Kunne ikke hente daglig Google Ads-statistikk.")]
      public static string FailToGetDailyMetrics => "Failed to retrieve Google Ads daily metrics.";
    }
  }

  /// <summary>
  /// One argument-free text. It does not identify the site, unlike Scanner.SiteHasThisIdNotFound,
  /// which takes the ID in {0}.
  /// </summary>
  [LocalizationResource(100)]
  public class Site
  {
    [Translation("sv", "Sajten hittades inte")]
    [Translation("no", "Nettstedet ble ikke funnet")]
    public static string SiteNotFound => "Site definition not found";
  }
}
