/*
 * Edits an analysis comment through the modal and checks both the PUT body that is sent and the
 * analysis handed to the parent callback.
 */
using Analyses.Contract.Api.KeyPhraseAnalyses;
using Analyses.WebUI.Components;
using static Analyses.Contract.Api.KeyPhraseAnalyses.KeyPhraseAnalysisState;

namespace Analyses.WebUI.Tests;

public class AnalysisCommentTests : AppTestContext
{
    [Fact]
    public void The_edited_comment_is_sent_and_the_answer_handed_to_the_parent()
    {
        var analysis = Sample.Analysis(New);
        analysis.Comment = "Focus on e-bikes";
        var commented = analysis.With(New);
        commented.Comment = "Focus on e-bikes and helmets";
        Backend.Answer($"PUT KeyPhraseAnalyses/{analysis.Id}/comment", commented);
        KeyPhraseAnalysisApiModel? handedToParent = null;

        var app = RenderInApp<AnalysisComment>(parameters => parameters
            .Add(comment => comment.KeyPhraseAnalysis, analysis)
            .Add(comment => comment.OnKeyPhraseAnalysisUpdated, (KeyPhraseAnalysisApiModel changed) => handedToParent = changed));
        app.Find("button.edit-comment").Click();
        // The modal's text area starts with the current comment.
        Assert.Equal("Focus on e-bikes", app.Find(".blazored-modal textarea").GetAttribute("value"));
        app.Find(".blazored-modal textarea").Input("Focus on e-bikes and helmets");
        app.Find(".blazored-modal button.btn-primary").Click();

        app.WaitForAssertion(() => Assert.Equal("Focus on e-bikes and helmets", handedToParent?.Comment));
        // The body holds only the comment, under a camel-case name.
        Assert.Equal("{\"comment\":\"Focus on e-bikes and helmets\"}", Backend.BodyOf($"PUT KeyPhraseAnalyses/{analysis.Id}/comment"));
    }
}
