/*
 * Holds a login token and adds it as a header to outgoing requests.
 */
using HTTP;

public class AuthData
{
    internal string loginToken;

    public AuthData(string loginToken)
    {
        this.loginToken = loginToken;
    }

    internal void WrapRequest(Request request)
    {
        request.AddHeader("loginToken", loginToken);
    }
}
