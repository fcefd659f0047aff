using Zentevio.Core.Abstractions;
using Zentevio.Data.Firebase.Config;

namespace Zentevio.Data.Firebase.Functions;

/// <summary>Placeholder so the data layer builds; the backend issue replaces it with the callable-protocol client.</summary>
public sealed class CallableFunctionsClient : IFunctionsService
{
    public CallableFunctionsClient(HttpClient http, IAuthService authService, FirebaseOptions options)
    {
    }

    public Task<TResponse> CallAsync<TRequest, TResponse>(string name, TRequest request) =>
        throw new NotImplementedException();
}
