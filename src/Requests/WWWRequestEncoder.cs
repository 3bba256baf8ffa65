/*
 * Builds signed HTTP requests from Request objects and decodes signed replies. A POST body is the
 * JSON of the request, or of a list in the array form, and its headers carry a random hex string r
 * and an MD5 signature sig over the body and r. WWWRequest keeps r as outsig, and decoding first
 * checks the reply's SIG header against an MD5 of the reply text and outsig. Replies are then
 * parsed with "_t" type hints, and a decoded Error object is thrown. GetWealthRequest, InitPayment
 * and ReportTransactionsRequest go to the payments server address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;
using UnityEngine;

public class WWWRequest
{
    /// <summary>
    /// The random string sent with the request; the reply signature must be built from it.
    /// </summary>
    internal string outsig;
    internal HTTP.Request www;

    public WWWRequest(string url, string outsig)
    {
        this.outsig = outsig;
        www = new HTTP.Request("get", url);
    }

    public WWWRequest(string url, WWWForm form, string outsig)
    {
        this.outsig = outsig;
        www = new HTTP.Request("post", url, form);
    }

    public WWWRequest(string url, byte[] postData, string outsig)
    {
        this.outsig = outsig;
        www = new HTTP.Request("post", url, postData);
    }

    public WWWRequest(string url, byte[] postData, Hashtable headers, string outsig)
    {
        this.outsig = outsig;
        www = new HTTP.Request("post", url, postData);

        // Each header value is added as its ToString text.
        foreach (DictionaryEntry kvp in headers)
            www.AddHeader((string)kvp.Key, kvp.Value.ToString());
    }
}

internal class WWWRequestEncoder
{
    public static WWWRequest EncodeRequestWWWPost(Request request)
    {
        string serverAdress = GlobalSetup.LobbyServerAddress;
        if (request != null)
        {
            // Only these exact types switch servers; subclasses stay on the lobby address.
            if (request.GetType() == typeof(GetWealthRequest) || request.GetType() == typeof(InitPayment))
            {
                serverAdress = GlobalSetup.LobbyServerAddressPayments;
            }
        }
        return EncodeRequestToUrl(request, serverAdress);
    }

    public static WWWRequest EncodeRequestWWWPostArray<T>(Request request, List<T> objects)
    {
        string serverAdress = GlobalSetup.LobbyServerAddress;
        if (request != null && request.GetType() == typeof(ReportTransactionsRequest))
        {
            serverAdress = GlobalSetup.LobbyServerAddressPayments;
        }
        return EncodeRequestToUrlArray(request, objects, serverAdress);
    }

    /// <summary>
    /// The body is the JSON of objects, not of request; request supplies only the path and the
    /// extra headers. A null request yields null.
    /// </summary>
    public static WWWRequest EncodeRequestToUrlArray<T>(Request request, List<T> objects, String lobbyServerAddress)
    {
        if (request == null)
            return null;

        String jsonStr = JsonWriter.Serialize(objects);
        var encoding = new UTF8Encoding();

        byte[] postData = encoding.GetBytes(jsonStr.ToCharArray());
        string randomData = GetRandomData();
        string sig = GetSig(jsonStr, randomData);
        Hashtable headers = new Hashtable
                {
                    {"Content-Type","application/json"},
                    {"r",randomData},
                    {"sig",sig}
                };
        // Hashtable.Add throws on a key already present, so an extra header named r, sig or
        // Content-Type fails.
        if (request.additionalHeaders != null)
        {
            foreach (KeyValuePair<string, string> header in request.additionalHeaders)
            {
                headers.Add(header.Key, header.Value);
            }
        }

        WWWRequest wwwRequest = new WWWRequest(lobbyServerAddress + request.url, postData, headers, randomData);
        return wwwRequest;
    }

    /// <summary>
    /// Uses the same signing as the array form, but the body is the JSON of the request itself.
    /// </summary>
    public static WWWRequest EncodeRequestToUrl(Request request, String lobbyServerAddress)
    {
        String jsonStr = JsonWriter.Serialize(request);
        var encoding = new UTF8Encoding();

        byte[] postData = encoding.GetBytes(jsonStr.ToCharArray());
        string randomData = GetRandomData();
        string sig = GetSig(jsonStr, randomData);
        Hashtable headers = new Hashtable
                {
                    {"Content-Type","application/json"},
                    {"r",randomData},
                    {"sig",sig}
                };
        if (request.additionalHeaders != null)
        {
            foreach (KeyValuePair<string, string> header in request.additionalHeaders)
            {
                headers.Add(header.Key, header.Value);
            }
        }

        WWWRequest wwwRequest = new WWWRequest(lobbyServerAddress + request.url, postData, headers, randomData);
        return wwwRequest;
    }

    private static string GetSig(string body, string randomData)
    {
        // The signature is the hex MD5 of a fixed prefix, the body, a fixed separator and the
        // random string, which gives 32 hex characters.
        byte[] bytes = Encryption.Md5("SIGNING_KEY_PLACEHOLDER" + body + "!!-00" + randomData);
        string sig = ByteArrayToHexString(bytes);
        return sig;
    }

    private static string GetRandomData()
    {
        var sb = new StringBuilder();

        // The upper bound is drawn again on each check, so the length varies. Each character code
        // lies in 26 to 64 and becomes two hex digits.
        for (int i = 0; i < UnityEngine.Random.Range(10, 16); i++)
        {
            char ch = Convert.ToChar(UnityEngine.Random.Range(26, 65));
            sb.Append(ch);
        }
        string randomData = ByteArrayToHexString(Encoding.UTF8.GetBytes(sb.ToString()));
        return randomData;
    }

    public static WWWRequest EncodeRequestWWWGet(Request request, string lobbyServerAddress)
    {
        var urlSb = new StringBuilder();

        urlSb.Append(lobbyServerAddress).Append(request.url);
        string randomData = GetRandomData();
        urlSb.Append('?');
        var sigSb = new StringBuilder(64);
        // Pairs go into the URL joined by '&' but into the signed text with no separator, so pairs
        // a=1 and b=2 give the URL part "a=1&b=2" and the signed text "a=1b=2".
        foreach (var header in request.additionalHeaders)
        {
            if (sigSb.Length > 0)
                urlSb.Append('&');
            urlSb.Append(header.Key).Append('=').Append(header.Value);
            sigSb.Append(header.Key).Append('=').Append(header.Value);
        }
        // r and sig follow as ordinary query parameters.
        urlSb.Append("&r=").Append(randomData).Append("&sig=" + GetSig(sigSb.ToString(), randomData));

        return new WWWRequest(urlSb.ToString(), randomData);
    }

    public static T DecodeResponse<T>(WWWRequest data) where T : class
    {
        var decodedResponse = DecodeResponseDirect<T>(data);
        // Only an exact match with T passes; a derived type or any other type gives null.
        if (decodedResponse != null && decodedResponse.GetType() == typeof(T))
            return decodedResponse as T;
        return null;
    }

    public static List<T> DecodeResponseArray<T>(WWWRequest data) where T : class
    {
        var decodedResponse = DecodeResponseDirect<T>(data);
        // A null, non-array or empty reply gives an empty list rather than null.
        if (decodedResponse != null && decodedResponse.GetType().IsArray)
        {
            var temp = decodedResponse as object[];
            if (temp.Length > 0)
                return new List<T>(decodedResponse as T[]);

        }
        return new List<T>();
    }

    private static object DecodeResponseDirect<T>(WWWRequest request) where T : class
    {
        // A bad or missing signature ends decoding before the text is parsed.
        if (!CheckSignature(request))
        {
            throw new Error { error = "Signature is wrong" };
        }

        try
        {
            // An empty reply or a failing read gives null, not an error.
            if (String.IsNullOrEmpty(request.www.ResponseText()))
            {
                return null;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed to get response from server: " + e);
            return null;
        }

        try
        {
            JsonReaderSettings readerSettings = new JsonReaderSettings();
            readerSettings.AllowUnquotedObjectKeys = true;
            // "_t" lets the reply name the type to build, such as Error.
            readerSettings.TypeHintName = "_t";

            var reader = new JsonReader(request.www.ResponseText(), readerSettings);
            object deserializedObject = reader.Deserialize();
            if (deserializedObject is Error)
            {
                // The thrown Error is caught just below, logged as a parse failure and rethrown to
                // the caller.
                throw deserializedObject as Error;
            }

            return deserializedObject;
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to parse: " + request.www.ResponseText() + " exception: " + e);
            throw;
        }
    }

    public static string ByteArrayToHexString(byte[] Bytes)
    {
        // Each byte gives two lowercase digits, high nibble first, so 0xA7 becomes "a7".
        StringBuilder Result = new StringBuilder(Bytes.Length * 2);
        string HexAlphabet = "0123456789abcdef";

        foreach (byte B in Bytes)
        {
            Result.Append(HexAlphabet[(int)(B >> 4)]);
            Result.Append(HexAlphabet[(int)(B & 0xF)]);
        }

        return Result.ToString();
    }

    private static bool CheckSignature(WWWRequest request)
    {
        // With no response object the check passes, and the read in DecodeResponseDirect then
        // decides what is returned.
        if (request.www.response == null)
            return true;

        if (String.IsNullOrEmpty(request.www.GetResponseHeader("SIG")))
        {
            var headers = new StringBuilder(128);
            headers.Append("Headers:");
            foreach (var header in request.www.GetResponseHeaders())
            {
                headers.Append(header).Append(",");
            }

            // A missing SIG header is reported along with the reply's headers, and the check
            // fails.
            StatisticCollector.SignatureWrong(request.outsig, request.www.uri.AbsolutePath, request.www.response.Text, "no_sig", headers.ToString());
            return false;
        }

        var sb = new StringBuilder(64);
        // The expected value is the hex MD5 of a fixed prefix, the reply text, a separator and
        // outsig, so a reply matches only the request that sent that random string.
        sb.Append("s-((").Append(request.www.ResponseText()).Append("$6$").Append(request.outsig);
        byte[] bytes = Encryption.Md5(sb.ToString());
        string sig= ByteArrayToHexString(bytes);

        // The comparison is exact and case-sensitive, and the computed hex is lowercase.
        var result = sig == request.www.GetResponseHeader("SIG");
        if (!result)
        {
            StatisticCollector.SignatureWrong(request.outsig, request.www.uri.AbsoluteUri, request.www.ResponseText(), sig, request.www.GetResponseHeader("SIG"));
        }
        return result;
    }
}
