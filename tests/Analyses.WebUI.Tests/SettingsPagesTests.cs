/*
 * Exercises the optimization-rules page and the system-settings page against canned backend
 * answers. The tests cover loading values into the forms, saving a form and showing the answer,
 * sending each template list to its own endpoints, and keeping typed input when the server refuses
 * a save. Field finds an input by the text of its label. Rules and Settings build the models the
 * backend answers with, each taking the one value a test needs to vary.
 */
using System.Net;
using Analyses.Contract.Api;
using Analyses.Contract.Api.Optimizations.Rules;
using Analyses.Contract.Api.SystemSettingsApiModels;
using Analyses.WebUI.Pages;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;

namespace Analyses.WebUI.Tests;

public class SettingsPagesTests : AppTestContext
{
    private static IElement Field<TPage>(IRenderedComponent<TPage> page, string label) where TPage : IComponent =>
        page.FindAll("div.mb-3").Single(field => field.QuerySelector("label")!.TextContent == label).QuerySelector("input")!;

    private static OptimizationRulesApiModel Rules(int maxMetaDescriptionWidth) => new()
    {
        TitleTagRules = { MinWidthPixels = 300, MaxWidthPixels = 580, MaxPercentOfFullTextForKeyPhrases = 0.6 },
        MetaDescriptionRules = { MinWidthCharacters = 70, MaxWidthCharacters = maxMetaDescriptionWidth },
        OnPageRules = { LowBudgetThreshold = 2000m },
        LinkBuildingRules = { BrandedAnchorPercent = 40 }
    };

    private static SystemSettingsApiModel Settings(string? template = null) => new()
    {
        DefaultKeyPhraseAnalysisDeadline = TimeSpan.FromDays(14),
        PagesPerBurst = 20,
        MaxPagesToCrawl = 500,
        GenericAnchorTemplates = { new() { Id = Guid.NewGuid(), Template = template ?? "Read more", Language = new LanguageApiModel { Code = "da" } } },
        GenericKeyPhraseAnchorTemplates = { new() { Id = Guid.NewGuid(), Template = "See our {keyPhrase}", Language = new LanguageApiModel { Code = "da" } } }
    };

    [Fact]
    public void The_rules_load_into_the_forms_and_saving_one_card_sends_its_values_and_shows_the_answer()
    {
        SignIn("auth0|maria", "analysis:rules");
        Backend.Answer("GET optimizations/rules", Rules(155));
        Backend.Answer("PUT optimizations/rules/metaDescriptionRules", Rules(158));

        var page = Render<OptimizationRules>();
        // The rules load asynchronously, so the first check waits for the loaded 155.
        page.WaitForAssertion(() => Assert.Equal("155", Field(page, "Maximum width (characters)").GetAttribute("value")));
        Assert.Equal("0.6", Field(page, "Largest share of the title for key phrases (0–1)").GetAttribute("value"));
        Field(page, "Maximum width (characters)").Change("160");
        Field(page, "Maximum width (characters)").Closest("form")!.Submit();

        // After saving, the form shows 158 from the backend's answer, not the typed 160.
        page.WaitForAssertion(() => Assert.Equal("158", Field(page, "Maximum width (characters)").GetAttribute("value")));
        // Only the meta description card's two values are sent, under JSON names that differ from
        // the model's property names. The body holds the typed 160, not the answer's 158.
        Assert.Equal("{\"maxWidthInCharacters\":160,\"minWidthInCharacters\":70}", Backend.BodyOf("PUT optimizations/rules/metaDescriptionRules"));
        Toasts.WaitForAssertion(() => Assert.Contains("Done.", Toasts.Markup));
    }

    [Fact]
    public void Saving_settings_sends_the_days_as_deadline_and_each_template_list_uses_its_own_endpoints()
    {
        SignIn("auth0|maria", "analysis:systemsettings");
        var settings = Settings();
        Backend.Answer("GET systemSettings", settings);
        Backend.Answer("POST systemSettings", settings);
        Backend.Answer("POST systemSettings/GenericAnchorTemplate", Settings("Click here"));
        Backend.Answer("POST systemSettings/GenericKeyPhraseAnchorTemplate", settings);
        Backend.Answer($"DELETE systemSettings/GenericAnchorTemplate/{settings.GenericAnchorTemplates[0].Id}", settings);
        Backend.Answer($"DELETE systemSettings/GenericKeyPhraseAnchorTemplate/{settings.GenericKeyPhraseAnchorTemplates[0].Id}", settings);

        var page = Render<SystemSettings>();
        page.WaitForAssertion(() => Assert.Equal("14", Field(page, "Default deadline (days)").GetAttribute("value")));
        Field(page, "Default deadline (days)").Change("3.5");
        page.Find("form").Submit();
        // The typed 3.5 days is sent as the TimeSpan text 3.12:00:00, which is three days and
        // twelve hours.
        page.WaitForAssertion(() => Assert.Equal("{\"pagesPerBurst\":20,\"maxPagesToCrawl\":500,\"defaultKeyPhraseAnalysisDeadline\":\"3.12:00:00\"}", Backend.BodyOf("POST systemSettings")));

        // Form 0 saves the settings, form 1 adds a generic anchor template and form 2 adds a
        // key-phrase anchor template.
        page.FindAll("form")[1].QuerySelector("input")!.Change("Click here");
        page.FindAll("form")[1].Submit();
        // The list shows the template from the add answer, which holds 'Click here' in place of
        // 'Read more'.
        page.WaitForAssertion(() => Assert.Contains("Click here", page.Find("ul.list-group").TextContent));
        // A missing value attribute shows that the input was cleared after the template was added.
        Assert.Null(page.FindAll("form")[1].QuerySelector("input")!.GetAttribute("value"));
        page.FindAll("form")[2].QuerySelector("input")!.Change("Visit {keyPhrase}");
        page.FindAll("form")[2].Submit();
        // The first two danger buttons delete the only template in each list, one request per
        // list.
        page.FindAll("button.btn-danger")[0].Click();
        page.FindAll("button.btn-danger")[1].Click();

        // Six requests: the first GET, the settings POST, two template POSTs and two DELETEs.
        page.WaitForAssertion(() => Assert.Equal(6, Backend.Sent.Count));
        // Each template body carries the same language code as the loaded templates.
        Assert.Equal("{\"template\":\"Click here\",\"languageCode\":\"da\"}", Backend.BodyOf("POST systemSettings/GenericAnchorTemplate"));
        Assert.Equal("{\"template\":\"Visit {keyPhrase}\",\"languageCode\":\"da\"}", Backend.BodyOf("POST systemSettings/GenericKeyPhraseAnchorTemplate"));
        Assert.Contains(Backend.Sent, request => request.Call == $"DELETE systemSettings/GenericAnchorTemplate/{settings.GenericAnchorTemplates[0].Id}");
        Assert.Contains(Backend.Sent, request => request.Call == $"DELETE systemSettings/GenericKeyPhraseAnchorTemplate/{settings.GenericKeyPhraseAnchorTemplates[0].Id}");
    }

    [Fact]
    public void A_refused_save_shows_the_servers_message_and_keeps_what_was_typed()
    {
        SignIn("auth0|maria", "analysis:systemsettings");
        Backend.Answer("GET systemSettings", Settings());
        // The refusal is a 400 whose body is the message the page must show.
        Backend.Answer("POST systemSettings", "Pages per burst must be at least 1.", HttpStatusCode.BadRequest);

        var page = Render<SystemSettings>();
        page.WaitForAssertion(() => Assert.Equal("20", Field(page, "Pages per burst").GetAttribute("value")));
        Field(page, "Pages per burst").Change("0");
        page.Find("form").Submit();

        Toasts.WaitForAssertion(() => Assert.Contains("Pages per burst must be at least 1.", Toasts.Markup));
        // The typed 0 stays in the field after the refusal, and no success toast appears.
        Assert.Equal("0", Field(page, "Pages per burst").GetAttribute("value"));
        Assert.DoesNotContain("Done.", Toasts.Markup);
    }
}
