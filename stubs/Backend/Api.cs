// Stand-in for the Analyses backend REST API: does the work on the in-memory data of Store.cs.
// A call that does not apply answers 400 or 404 with a short plain message; a change answers
// with the whole changed object. The keyword-volume service is not rebuilt: the seed holds its
// table of phrase to monthly volume. The crawler is not rebuilt: a crawl request only sets the
// website's progress back to 0.
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.Contract.Api.Optimizations;
using Analyses.Contract.Api.Optimizations.Rules;
using Analyses.Contract.Api.SystemSettingsApiModels;
using Analyses.Contract.Api.WebsiteReport;
using Analyses.Contract.Api.Websites;
using static Analyses.Contract.Api.KeyPhraseAnalyses.KeyPhraseAnalysisState;

public static class Api
{
    private const string Analyses = "KeyPhraseAnalyses/{id:guid}";

    private static IResult Refused(int status, string message) => Results.Text(message, statusCode: status);

    public static void MapApi(this RouteGroupBuilder api, Store store, Func<HttpContext, User> caller)
    {
        // Applies a change to the analysis; the change returns why it does not apply, or null.
        IResult Change(Guid id, Func<Analysis, string?> change)
        {
            var analysis = store.Analysis(id);
            if (analysis is null)
            {
                return Refused(404, "There is no such analysis.");
            }
            var refusal = change(analysis);
            return refusal is null ? Results.Ok(store.ToApi(analysis)) : Refused(400, refusal);
        }

        IResult Move(Guid id, KeyPhraseAnalysisState from, KeyPhraseAnalysisState to, Action<Analysis>? alsoChange = null) => Change(id, analysis =>
        {
            if (analysis.State != from)
            {
                return $"The analysis is {analysis.State}, not {from}.";
            }
            analysis.State = to;
            alsoChange?.Invoke(analysis);
            return null;
        });

        IResult ChangeKeyPhrases(Guid id, Action<List<KeyPhrase>> change) => Change(id, analysis =>
        {
            change(analysis.KeyPhrases);
            return null;
        });

        IResult WithWebsite(Guid id, Func<Website, IResult> answer) => store.Website(id) is { } website ? answer(website) : Refused(404, "There is no such website.");

        api.MapGet("KeyPhraseAnalyses", () => store.Analyses.Select(store.ToApi));
        api.MapGet(Analyses, (Guid id) => Change(id, _ => null));
        api.MapPut(Analyses + "/comment", (Guid id, UpdateKeyPhraseAnalysisCommentApiModel input) => Change(id, analysis =>
        {
            analysis.Comment = input.Comment;
            return null;
        }));
        api.MapPut(Analyses + "/user", (Guid id, AssignUserToKeyPhraseAnalysisApiModel input, HttpContext context) => Change(id, analysis =>
        {
            var authId = input.UserAuthId ?? caller(context).AuthId;
            if (store.Users.All(user => user.AuthId != authId))
            {
                return "There is no such user.";
            }
            analysis.AssignedUserAuthId = authId;
            return null;
        }));
        api.MapDelete(Analyses + "/user", (Guid id) => Change(id, analysis =>
        {
            analysis.AssignedUserAuthId = null;
            return null;
        }));

        api.MapPut(Analyses + "/ReadyForSpecialist", (Guid id) => Move(id, New, ReadyForSpecialist));
        api.MapPut(Analyses + "/WaitingForApproval", (Guid id) => Move(id, ReadyForSpecialist, WaitingForApproval));
        api.MapPut(Analyses + "/approve", (Guid id, ApproveKeyPhraseAnalysisApiModel input) => Move(id, WaitingForApproval, Finished, analysis =>
        {
            analysis.RecommendedBudget = input.RecommendedBudget;
            analysis.ReasonForDecline = null;
        }));
        api.MapPut(Analyses + "/decline", (Guid id, DeclineKeyPhraseAnalysisApiModel input) =>
            Move(id, WaitingForApproval, ReadyForSpecialist, analysis => analysis.ReasonForDecline = input.ReasonForDecline));
        api.MapPut(Analyses + "/Restart", (Guid id) => Move(id, Finished, New));

        api.MapPost(Analyses + "/pages", (Guid id, AddPageToKeyPhraseAnalysisViewModel input) => Change(id, analysis =>
        {
            if (store.Website(analysis.WebsiteId)!.Pages.All(page => page.Id != input.PageId))
            {
                return "The page is not on the analysis's website.";
            }
            if (!analysis.PageIds.Contains(input.PageId))
            {
                analysis.PageIds.Add(input.PageId);
            }
            return null;
        }));
        api.MapDelete(Analyses + "/pages/{pageId:guid}", (Guid id, Guid pageId) => Change(id, analysis =>
        {
            analysis.PageIds.Remove(pageId);
            return null;
        }));
        api.MapDelete(Analyses + "/pages", (Guid id) => Change(id, analysis =>
        {
            analysis.PageIds.Clear();
            return null;
        }));

        api.MapPost(Analyses + "/keyPhrases/searchVolumes", (Guid id) => ChangeKeyPhrases(id, keyPhrases =>
            keyPhrases.ForEach(keyPhrase => keyPhrase.Volume = store.SearchVolumes.GetValueOrDefault(keyPhrase.Phrase))));
        api.MapDelete(Analyses + "/keyPhrases", (Guid id) => ChangeKeyPhrases(id, keyPhrases => keyPhrases.RemoveAll(keyPhrase => !keyPhrase.IsSuggestion)));
        api.MapDelete(Analyses + "/suggestions", (Guid id) => ChangeKeyPhrases(id, keyPhrases => keyPhrases.RemoveAll(keyPhrase => keyPhrase.IsSuggestion)));
        api.MapDelete(Analyses + "/zeroVolume", (Guid id) => ChangeKeyPhrases(id, keyPhrases => keyPhrases.RemoveAll(keyPhrase => keyPhrase.Volume == 0)));

        api.MapGet("Users", () => store.Users.Select(user => store.ToApi(user.AuthId)));

        api.MapGet("Websites/{id:guid}", (Guid id) => WithWebsite(id, website => Results.Ok(new WebsiteDetailApiModel { Id = website.Id, Pages = website.Pages })));
        api.MapPost("Websites/{id:guid}/pages", (Guid id, AddPageToWebsiteApiModel input) => WithWebsite(id, website =>
        {
            if (!Uri.TryCreate(input.Url, UriKind.Absolute, out _))
            {
                return Refused(400, "The URL must be absolute, such as https://example.com/page.");
            }
            var page = website.Pages.FirstOrDefault(page => page.Url == input.Url);
            if (page is null)
            {
                page = new PageOverviewApiModel { Id = Guid.NewGuid(), Url = input.Url };
                website.Pages.Add(page);
            }
            return Results.Ok(page);
        }));
        api.MapPost("Websites/{id:guid}/crawl", (Guid id) => WithWebsite(id, website =>
        {
            website.CrawlerProgress = 0;
            return Results.Ok(new WebsiteDetailApiModel { Id = website.Id, Pages = website.Pages });
        }));
        api.MapGet("Websites/partners", () => store.Partners.Select(partner => new PartnerApiModel
        {
            Id = partner.Id,
            Name = partner.Name,
            WebsiteCount = store.Websites.Count(website => website.PartnerId == partner.Id)
        }));
        api.MapGet("websites", (Guid? partnerId, int? pageSize, string? search) => new
        {
            Data = store.Websites
                .Where(website => partnerId is null || website.PartnerId == partnerId)
                .Where(website => string.IsNullOrEmpty(search)
                                  || website.Url.Contains(search, StringComparison.OrdinalIgnoreCase)
                                  || website.BrandName.Contains(search, StringComparison.OrdinalIgnoreCase))
                .Take(pageSize ?? 20)
                .Select(store.ToOverview)
                .ToList()
        });
        api.MapGet("websites/{id:guid}/report", (Guid id) => WithWebsite(id, website => Results.Ok(new WebsiteReportApiModel
        {
            PageReports = Store.FailingPages(website).Select(page => new PageReportApiModel { Url = page.Url, StatusCode = page.StatusCode!.Value }).ToList()
        })));

        api.MapPost("websiteOptimizations/{id:guid}", (Guid id) => WithWebsite(id, website =>
        {
            website.WebsiteOptimizationId ??= Guid.NewGuid();
            return Results.Ok(new WebsiteOptimizationApiModel());
        }));
        var rules = store.OptimizationRules;
        api.MapGet("optimizations/rules", () => rules);
        api.MapPut("optimizations/rules/titleTagRules", (UpdateTitleTagRulesApiModel input) =>
        {
            rules.TitleTagRules = input;
            return rules;
        });
        api.MapPut("optimizations/rules/metaDescriptionRules", (UpdateMetaDescriptionRulesApiModel input) =>
        {
            rules.MetaDescriptionRules = new MetaDescriptionRulesApiModel { MaxWidthCharacters = input.MaxWidthInCharacters, MinWidthCharacters = input.MinWidthInCharacters };
            return rules;
        });
        api.MapPut("optimizations/rules/onPageRules", (UpdateOnPageRulesApiModel input) =>
        {
            rules.OnPageRules = input;
            return rules;
        });
        api.MapPut("optimizations/rules/linkBuildingRules", (UpdateLinkBuildingRulesApiModel input) =>
        {
            rules.LinkBuildingRules = input;
            return rules;
        });

        var settings = store.SystemSettings;
        api.MapGet("systemSettings", () => settings);
        api.MapPost("systemSettings", (UpdateSystemSettingsApiModel input) =>
        {
            settings.PagesPerBurst = input.PagesPerBurst;
            settings.MaxPagesToCrawl = input.MaxPagesToCrawl;
            settings.DefaultKeyPhraseAnalysisDeadline = input.DefaultKeyPhraseAnalysisDeadline;
            return settings;
        });
        foreach (var (path, templates) in new[] { ("GenericAnchorTemplate", settings.GenericAnchorTemplates), ("GenericKeyPhraseAnchorTemplate", settings.GenericKeyPhraseAnchorTemplates) })
        {
            api.MapPost("systemSettings/" + path, (AddAnchorTemplateApiModel input) =>
            {
                var language = store.Languages.FirstOrDefault(language => language.Code == input.LanguageCode);
                if (language is null || string.IsNullOrWhiteSpace(input.Template))
                {
                    return Refused(400, "A template needs a text and a known language.");
                }
                templates.Add(new AnchorTemplateApiModel { Id = Guid.NewGuid(), Template = input.Template, Language = language });
                return Results.Ok(settings);
            });
            api.MapDelete("systemSettings/" + path + "/{id:guid}", (Guid id) =>
                templates.RemoveAll(template => template.Id == id) > 0 ? Results.Ok(settings) : Refused(404, "There is no such template."));
        }
    }
}
