// Replacement of the SolroMex.Blazor.Common library, which is not fetched: the account claims
// principal factory that turns a claim holding a JSON array (such as the roles) into one claim
// per value, so that User.IsInRole works for each of them.
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;

namespace SolroMex.Blazor.Common.Authentication
{
    public class ArrayClaimsPrincipalFactory<TAccount> : AccountClaimsPrincipalFactory<TAccount>
        where TAccount : RemoteUserAccount
    {
        public ArrayClaimsPrincipalFactory(IAccessTokenProviderAccessor accessor) : base(accessor)
        {
        }

        public override async ValueTask<ClaimsPrincipal> CreateUserAsync(TAccount account, RemoteAuthenticationUserOptions options)
        {
            var user = await base.CreateUserAsync(account, options);
            if (user.Identity is not ClaimsIdentity identity || account?.AdditionalProperties is null)
            {
                return user;
            }

            foreach (var (name, value) in account.AdditionalProperties)
            {
                if (value is not JsonElement { ValueKind: JsonValueKind.Array } array)
                {
                    continue;
                }

                foreach (var claim in identity.FindAll(name).ToList())
                {
                    identity.RemoveClaim(claim);
                }
                foreach (var item in array.EnumerateArray())
                {
                    identity.AddClaim(new Claim(name, item.ToString()));
                }
            }

            return user;
        }
    }
}
