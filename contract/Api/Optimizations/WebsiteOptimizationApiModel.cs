/*
 * Has no members, so it serializes to an empty JSON object.
 */
namespace Analyses.Contract.Api.Optimizations;

public class WebsiteOptimizationApiModel
{
}
