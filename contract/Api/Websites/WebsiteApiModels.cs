/*
 * Shapes for websites: a summary carried inside an analysis, a detail with its page list, one
 * page, an add-page request, a partner with its website count, and an overview row.
 */
using Analyses.Contract.Api.KeyPhraseAnalyses;

namespace Analyses.Contract.Api.Websites;

public class WebsiteApiModel
{
    public Guid Id { get; set; }
    public string Url { get; set; } = "";
    public string BrandName { get; set; } = "";
    /// <summary>A fraction from 0 to 1.</summary>
    public double CrawlerProgress { get; set; }
}

public class WebsiteDetailApiModel
{
    public Guid Id { get; set; }
    public List<PageOverviewApiModel> Pages { get; set; } = new();
}

public class PageOverviewApiModel
{
    public Guid Id { get; set; }
    public string Url { get; set; } = "";
    /// <summary>
    /// Null when the page has no status code; the filtering element then shows an empty badge.
    /// </summary>
    public int? StatusCode { get; set; }
}

public class AddPageToWebsiteApiModel
{
    public string Url { get; set; } = "";
}

public class PartnerApiModel
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public int WebsiteCount { get; set; }
}

public class WebsiteOverviewApiModel
{
    public Guid Id { get; set; }
    public string BrandName { get; set; } = "";
    public string Url { get; set; } = "";
    public KeyPhraseAnalysisStateApiModel KeyPhraseAnalysisState { get; set; } = new();
    public CountryApiModel Country { get; set; } = new();
    public LanguageApiModel Language { get; set; } = new();
    /// <summary>
    /// The three nullable ids are null when the website has no partner, analysis or optimization to
    /// link to.
    /// </summary>
    public Guid? PartnerId { get; set; }
    public string? PartnerName { get; set; }
    public DateTime Created { get; set; }
    public bool LatestReportHasErrors { get; set; }
    public Guid? KeyPhraseAnalysisId { get; set; }
    public Guid? WebsiteOptimizationId { get; set; }
}
