/*
 * A user as the contract shows one: the AuthId that assignment requests send, and a display name.
 */
namespace Analyses.Contract.Api.Users;

public class UserApiModel
{
    public string AuthId { get; set; } = "";
    public string Name { get; set; } = "";
}
