/*
 * Builds backend models for the tests: two fixed users, a key-phrase analysis in any state with
 * fixed page counts, crawl progress and budget, and overview pages. With returns an independent
 * copy in another state, which tests register as the backend's answer to a state change. Because
 * it is a copy, the before and after models can be compared without one changing the other.
 */
using System.Text.Json;
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.Contract.Api.Users;
using Analyses.Contract.Api.Websites;

namespace Analyses.WebUI.Tests;

/// <summary>
/// Models as the backend answers them.
/// </summary>
internal static class Sample
{
    public static readonly UserApiModel Frederik = new() { AuthId = "auth0|frederik", Name = "Frederik Holm" };
    public static readonly UserApiModel Rikke = new() { AuthId = "auth0|rikke", Name = "Rikke Lund" };

    public static KeyPhraseAnalysisApiModel Analysis(KeyPhraseAnalysisState state, string brandName = "Hansen Cykler", UserApiModel? assignedUser = null)
    {
        // The brand name becomes the domain, lowercased with spaces turned into hyphens; for
        // example, 'Ab Cd' gives ab-cd.
        var domain = brandName.ToLowerInvariant().Replace(' ', '-');
        return new KeyPhraseAnalysisApiModel
        {
            Id = Guid.NewGuid(),
            Website = new WebsiteApiModel { Id = Guid.NewGuid(), BrandName = brandName, Url = $"https://{domain}.dk", CrawlerProgress = 0.25 },
            State = new KeyPhraseAnalysisStateApiModel { Index = (int)state, Name = state.ToString() },
            AssignedUser = assignedUser,
            PagesInAnalysis = 2,
            PagesOnWebsite = 5,
            Created = new DateTime(2026, 11, 2),
            Deadline = new DateTime(2026, 12, 20),
            RecommendedBudget = 1500m
        };
    }

    /// <summary>A copy of the analysis in another state, as the backend answers a change.</summary>
    public static KeyPhraseAnalysisApiModel With(this KeyPhraseAnalysisApiModel analysis, KeyPhraseAnalysisState state)
    {
        // A JSON round-trip makes a deep copy, so setting State below leaves the original
        // untouched.
        var changed = JsonSerializer.Deserialize<KeyPhraseAnalysisApiModel>(JsonSerializer.Serialize(analysis))!;
        changed.State = new KeyPhraseAnalysisStateApiModel { Index = (int)state, Name = state.ToString() };
        return changed;
    }

    /// <summary>
    /// Every page shares one fixed origin; only the path and status code vary.
    /// </summary>
    public static PageOverviewApiModel Page(string path, int? statusCode) => new() { Id = Guid.NewGuid(), Url = "https://hansen-cykler.dk" + path, StatusCode = statusCode };
}
