/*
 * Payment reply fields; ProcessPayment reads externalLink and passes it to the success callback,
 * and ToString prints all six.
 */
using System;

public class Payment
{
    public string externalLink;
    public string status;
    public string type;
    public string source;
    public long time;
    public long id;

    public Payment()
    {
    }

    public override string ToString()
    {
        return string.Format("ExternalLink: {0}, Status: {1}, Type: {2}, Source: {3}, Time: {4}, ID: {5}", externalLink, status, type, source, time, id);
    }
}
