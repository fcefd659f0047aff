// Stands in for FirebaseAuthentication.net's AuthCredential.
namespace Firebase.Auth;

public abstract class AuthCredential
{
}
