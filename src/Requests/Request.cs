using System.Collections.Generic;

// Base of the game's REST requests: the public fields of a subclass are the JSON body that WWWRequestEncoder
// signs and posts to the lobby server address + url; additionalHeaders go out as HTTP headers.
public abstract class Request
{
    private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

    public abstract string url { get; }

    public Dictionary<string, string> additionalHeaders
    {
        get { return headers; }
    }

    public void AddHeader(string name, string value)
    {
        headers[name] = value;
    }

    public override string ToString()
    {
        return string.Format("{0}: {1}", GetType().Name, url);
    }
}
