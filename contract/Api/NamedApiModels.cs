/*
 * Country and language shapes used by the website overview and the anchor templates.
 */
namespace Analyses.Contract.Api;

public class CountryApiModel
{
    public string Name { get; set; } = "";
}

public class LanguageApiModel
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
}
