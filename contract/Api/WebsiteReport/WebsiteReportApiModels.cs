/*
 * A website report as a list of page URLs with their status codes; here the code is required.
 */
namespace Analyses.Contract.Api.WebsiteReport;

public class WebsiteReportApiModel
{
    public List<PageReportApiModel> PageReports { get; set; } = new();
}

public class PageReportApiModel
{
    public string Url { get; set; } = "";
    public int StatusCode { get; set; }
}
