/*
 * Holds the SEO rule sets as one object for reading, plus one update body per set. The title tag,
 * on-page and link-building update bodies derive from their read models, so they carry exactly the
 * same members. The meta-description update body has members of its own.
 */
namespace Analyses.Contract.Api.Optimizations.Rules;

public class OptimizationRulesApiModel
{
    public TitleTagRulesApiModel TitleTagRules { get; set; } = new();
    public MetaDescriptionRulesApiModel MetaDescriptionRules { get; set; } = new();
    public OnPageRulesApiModel OnPageRules { get; set; } = new();
    public LinkBuildingRulesApiModel LinkBuildingRules { get; set; } = new();
}

public class TitleTagRulesApiModel
{
    /// <summary>
    /// Title widths are counted in pixels, while meta-description widths are counted in characters.
    /// </summary>
    public int MaxWidthPixels { get; set; }
    public int MinWidthPixels { get; set; }
    /// <summary>A fraction from 0 to 1.</summary>
    public double MaxPercentOfFullTextForKeyPhrases { get; set; }
}

public class MetaDescriptionRulesApiModel
{
    public int MaxWidthCharacters { get; set; }
    public int MinWidthCharacters { get; set; }
}

public class OnPageRulesApiModel
{
    public double KeyPhraseDensityPercent { get; set; }
    public decimal LowBudgetThreshold { get; set; }
    public int MaximumWordCountAtLowBudget { get; set; }
    public int MinimumWordCount { get; set; }
    public int MaximumWordCount { get; set; }
    public int MaximumWordCountForFrontPage { get; set; }
    public int MaximumWordCountForProductPage { get; set; }
}

public class LinkBuildingRulesApiModel
{
    public int BrandedAnchorPercent { get; set; }
    public int ExactMatchAnchorPercent { get; set; }
    public int GenericAnchorPercent { get; set; }
    public int GenericKeyPhrasePercent { get; set; }
    public int NakedAnchorPercent { get; set; }
    public int TopRankPageTwo { get; set; }
    public int BottomRankPageTwo { get; set; }
}

/// <summary>
/// Saving title tag, on-page or link building rules sends the members of the rules themselves.
/// </summary>
public class UpdateTitleTagRulesApiModel : TitleTagRulesApiModel
{
}

/// <summary>
/// System.Text.Json matches members by name, so this body's maxWidthInCharacters and
/// minWidthInCharacters do not bind to MetaDescriptionRulesApiModel. They have to be copied onto
/// MaxWidthCharacters and MinWidthCharacters by hand.
/// </summary>
public class UpdateMetaDescriptionRulesApiModel
{
    public int MaxWidthInCharacters { get; set; }
    public int MinWidthInCharacters { get; set; }
}

/// <summary>
/// Adds no members, so a body shaped like OnPageRulesApiModel binds to it unchanged.
/// </summary>
public class UpdateOnPageRulesApiModel : OnPageRulesApiModel
{
}

public class UpdateLinkBuildingRulesApiModel : LinkBuildingRulesApiModel
{
}
