/*
 * Defines the JSON shapes that the web UI and the backend exchange for key-phrase analyses. The
 * analysis itself carries its state, website, assigned user, counts and included pages, and small
 * request bodies exist for assigning a user, approving, declining, commenting and adding a page.
 */
using Analyses.Contract.Api.Users;
using Analyses.Contract.Api.Websites;

namespace Analyses.Contract.Api.KeyPhraseAnalyses;

public enum KeyPhraseAnalysisState
{
    New = 0,
    ReadyForSpecialist = 1,
    WaitingForApproval = 2,
    Finished = 3
}

/// <summary>
/// Index holds the integer value of a KeyPhraseAnalysisState. AnalysisKeyPhrases compares it with
/// (int)KeyPhraseAnalysisState casts, so the numbers 0 to 3 in the enum must stay as they are.
/// </summary>
public class KeyPhraseAnalysisStateApiModel
{
    public int Index { get; set; }
    public string Name { get; set; } = "";
}

public class KeyPhraseAnalysisApiModel
{
    public Guid Id { get; set; }
    public WebsiteApiModel Website { get; set; } = new();
    public UserApiModel? AssignedUser { get; set; }
    public KeyPhraseAnalysisStateApiModel State { get; set; } = new();
    public string? Comment { get; set; }
    public string? ReasonForDecline { get; set; }
    public bool IsAutomatedAnalysis { get; set; }
    public int PagesInAnalysis { get; set; }
    public int PagesOnWebsite { get; set; }
    public DateTime Created { get; set; }
    public DateTime Deadline { get; set; }
    public long TotalSearchVolume { get; set; }
    public int KeyPhraseCount { get; set; }
    public int PagesWithKeyPhrases { get; set; }
    public decimal RecommendedBudget { get; set; }
    public List<PageOverviewApiModel> WebsitePages { get; set; } = new();
}

public class AssignUserToKeyPhraseAnalysisApiModel
{
    public string? UserAuthId { get; set; }
}

public class ApproveKeyPhraseAnalysisApiModel
{
    public decimal RecommendedBudget { get; set; }
}

public class DeclineKeyPhraseAnalysisApiModel
{
    public string ReasonForDecline { get; set; } = "";
}

public class UpdateKeyPhraseAnalysisCommentApiModel
{
    public string Comment { get; set; } = "";
}

public class AddPageToKeyPhraseAnalysisViewModel
{
    public Guid PageId { get; set; }
}
