/// <summary>
/// Registration request for account/register; the constructor's username argument is sent in the
/// email field.
/// </summary>
class RegisterRequest : Request
{
    public string email;
    public string password;

    public RegisterRequest(string username, string pass)
    {
        email = username;
        password = pass;
    }

    public override string url
    {
        get { return "account/register"; }
    }
}
