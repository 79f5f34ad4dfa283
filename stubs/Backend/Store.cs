// Stand-in for the backend's database: the in-memory data of the stand-in API, loaded from
// seed.json, and how it maps to the contract's models.
using System.Text.Json;
using Analyses.Contract.Api;
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.Contract.Api.Optimizations.Rules;
using Analyses.Contract.Api.SystemSettingsApiModels;
using Analyses.Contract.Api.Users;
using Analyses.Contract.Api.Websites;

public class User
{
    public string AuthId { get; set; } = "";
    public string Name { get; set; } = "";
    public List<string> Roles { get; set; } = new();
}

public class Partner
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
}

public class Website
{
    public Guid Id { get; set; }
    public Guid? PartnerId { get; set; }
    public string BrandName { get; set; } = "";
    public string Url { get; set; } = "";
    public CountryApiModel Country { get; set; } = new();
    public LanguageApiModel Language { get; set; } = new();
    public DateTime Created { get; set; }
    public double CrawlerProgress { get; set; }
    public Guid? WebsiteOptimizationId { get; set; }
    public List<PageOverviewApiModel> Pages { get; set; } = new();
}

public class KeyPhrase
{
    public string Phrase { get; set; } = "";
    public Guid PageId { get; set; }
    public bool IsSuggestion { get; set; }
    public int? Volume { get; set; }
}

public class Analysis
{
    public Guid Id { get; set; }
    public Guid WebsiteId { get; set; }
    public KeyPhraseAnalysisState State { get; set; }
    public string? AssignedUserAuthId { get; set; }
    public string? Comment { get; set; }
    public string? ReasonForDecline { get; set; }
    public bool IsAutomatedAnalysis { get; set; }
    public DateTime Created { get; set; }
    public DateTime Deadline { get; set; }
    public decimal RecommendedBudget { get; set; }
    public List<Guid> PageIds { get; set; } = new();
    public List<KeyPhrase> KeyPhrases { get; set; } = new();
}

public class Store
{
    public List<User> Users { get; set; } = new();
    public List<Partner> Partners { get; set; } = new();
    public List<Website> Websites { get; set; } = new();
    public List<Analysis> Analyses { get; set; } = new();
    public List<LanguageApiModel> Languages { get; set; } = new();
    /// <summary>The keyword-volume service's answers: phrase to monthly searches.</summary>
    public Dictionary<string, int> SearchVolumes { get; set; } = new();
    public SystemSettingsApiModel SystemSettings { get; set; } = new();
    public OptimizationRulesApiModel OptimizationRules { get; set; } = new();

    public static Store Load(string path) => JsonSerializer.Deserialize<Store>(File.ReadAllText(path), JsonSerializerOptions.Web)!;

    public Website? Website(Guid id) => Websites.FirstOrDefault(website => website.Id == id);

    public Analysis? Analysis(Guid id) => Analyses.FirstOrDefault(analysis => analysis.Id == id);

    public static KeyPhraseAnalysisStateApiModel ToApi(KeyPhraseAnalysisState state) => new() { Index = (int)state, Name = state.ToString() };

    public UserApiModel? ToApi(string? authId) => Users.Where(user => user.AuthId == authId)
        .Select(user => new UserApiModel { AuthId = user.AuthId, Name = user.Name }).FirstOrDefault();

    public KeyPhraseAnalysisApiModel ToApi(Analysis analysis)
    {
        var website = Website(analysis.WebsiteId)!;
        var keyPhrases = analysis.KeyPhrases.Where(keyPhrase => !keyPhrase.IsSuggestion).ToList();
        return new KeyPhraseAnalysisApiModel
        {
            Id = analysis.Id,
            Website = new WebsiteApiModel { Id = website.Id, Url = website.Url, BrandName = website.BrandName, CrawlerProgress = website.CrawlerProgress },
            AssignedUser = ToApi(analysis.AssignedUserAuthId),
            State = ToApi(analysis.State),
            Comment = analysis.Comment,
            ReasonForDecline = analysis.ReasonForDecline,
            IsAutomatedAnalysis = analysis.IsAutomatedAnalysis,
            PagesInAnalysis = analysis.PageIds.Count,
            PagesOnWebsite = website.Pages.Count,
            Created = analysis.Created,
            Deadline = analysis.Deadline,
            TotalSearchVolume = keyPhrases.Sum(keyPhrase => keyPhrase.Volume ?? 0),
            KeyPhraseCount = keyPhrases.Count,
            PagesWithKeyPhrases = keyPhrases.Select(keyPhrase => keyPhrase.PageId).Distinct().Count(),
            RecommendedBudget = analysis.RecommendedBudget,
            WebsitePages = website.Pages.Where(page => analysis.PageIds.Contains(page.Id)).ToList()
        };
    }

    public WebsiteOverviewApiModel ToOverview(Website website)
    {
        var analysis = Analyses.FirstOrDefault(analysis => analysis.WebsiteId == website.Id);
        return new WebsiteOverviewApiModel
        {
            Id = website.Id,
            BrandName = website.BrandName,
            Url = website.Url,
            KeyPhraseAnalysisState = analysis is null ? new() : ToApi(analysis.State),
            Country = website.Country,
            Language = website.Language,
            PartnerId = website.PartnerId,
            PartnerName = Partners.FirstOrDefault(partner => partner.Id == website.PartnerId)?.Name,
            Created = website.Created,
            LatestReportHasErrors = FailingPages(website).Any(),
            KeyPhraseAnalysisId = analysis?.Id,
            WebsiteOptimizationId = website.WebsiteOptimizationId
        };
    }

    public static IEnumerable<PageOverviewApiModel> FailingPages(Website website) => website.Pages.Where(page => page.StatusCode >= 400);
}
