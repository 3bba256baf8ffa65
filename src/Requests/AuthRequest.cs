/*
 * Auth request bodies. Every constructor reads the stored login and password from PlayerPrefs,
 * which returns "" when a key is missing, and keeps the uid. The path is "account/" plus the
 * method, so the one-argument form leaves just "account/". AuthRequestWithData adds a data string,
 * and DeviceAuthRequest adds a partner and always uses account/deviceauth.
 */
using UnityEngine;

public class AuthRequest : Request
{
    public string uid;
    public string email;
    public string password;

    private readonly string authMethod;


    public AuthRequest(string anUid)
    {
        email = PlayerPrefs.GetString("login");
        password = PlayerPrefs.GetString("password");
        uid = anUid;
    }

    public AuthRequest(string anUid, string authMethod)
    {
        email = PlayerPrefs.GetString("login");
        password = PlayerPrefs.GetString("password");
        uid = anUid;
        this.authMethod = authMethod;
    }

    public override string url
    {
        get { return "account/" + authMethod; }
    }

    public override string ToString()
    {
        return string.Format("Uid: {0}, Email: {1}, AuthType: {2}", uid, email, authMethod);
    }
}

class AuthRequestWithData : AuthRequest
{
    public string data;

    public AuthRequestWithData( string anUid, string authMethod, string data) : base(anUid, authMethod)
    {
        this.data = data;
    }

    public override string ToString()
    {
        return string.Format("{0}, Data: {1}", base.ToString(), data);
    }
}

class DeviceAuthRequest : AuthRequest
{
    public string partner;

    public DeviceAuthRequest(string anUid, string partner) : base(anUid)
    {
        this.partner = partner;
    }

    public override string url
    {
        get { return "account/deviceauth"; }
    }
}
