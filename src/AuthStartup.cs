/*
 * Registers the auth client, the API wrapper and one AuthOptions instance as singletons, with the
 * options filled in by the optional callback first.
 */
using Microsoft.Extensions.DependencyInjection;
using SolvoMex.Core.Auth;
namespace SolvoMex.Auth;
public static class AuthStartup
{
    public static IServiceCollection AddSolvoMexAuth(this IServiceCollection services, Action<AuthOptions>? setupOptions = null)
    {
        AuthOptions options = new();
        setupOptions?.Invoke(options);
        services
            .AddSingleton<IClientAuth, ClientAuth>()
            .AddSingleton<ISolvoMexApi, SolvoMexApi>()
            .AddSingleton(options);
        return services;
    }
}
