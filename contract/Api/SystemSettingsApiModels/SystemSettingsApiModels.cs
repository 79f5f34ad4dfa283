/*
 * Carries global settings: crawl limits, the default analysis deadline and two lists of
 * language-bound anchor templates. The update body covers only the three scalar settings. A new
 * template names its language only by LanguageCode, while a stored template holds the whole
 * LanguageApiModel.
 */
namespace Analyses.Contract.Api.SystemSettingsApiModels;

public class SystemSettingsApiModel
{
    public TimeSpan DefaultKeyPhraseAnalysisDeadline { get; set; }
    public int PagesPerBurst { get; set; }
    public int MaxPagesToCrawl { get; set; }
    public List<AnchorTemplateApiModel> GenericAnchorTemplates { get; set; } = new();
    public List<AnchorTemplateApiModel> GenericKeyPhraseAnchorTemplates { get; set; } = new();
}

public class AnchorTemplateApiModel
{
    public Guid Id { get; set; }
    public string Template { get; set; } = "";
    public LanguageApiModel Language { get; set; } = new();
}

public class UpdateSystemSettingsApiModel
{
    public int PagesPerBurst { get; set; }
    public int MaxPagesToCrawl { get; set; }
    public TimeSpan DefaultKeyPhraseAnalysisDeadline { get; set; }
}

public class AddAnchorTemplateApiModel
{
    public string Template { get; set; } = "";
    public string LanguageCode { get; set; } = "";
}
