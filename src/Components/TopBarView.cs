namespace Analyses.WebUI.Components;

/// <summary>
/// The page that AnalysisTopBar sits on. Filtering comes first, so a page that sets no view gets
/// the filtering controls.
/// </summary>
public enum TopBarView
{
    Filtering,
    KeyPhrasing,
    Approval,
    Finished
}
