// Stand-in for the Procurios/MiniJSON-style JSON decoder (global class JSON): parses with Newtonsoft.Json into Hashtable, ArrayList, string, double, bool and null.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

public static class JSON
{
    // Answers null when the text is not valid JSON, as the original decoder does.
    public static object JsonDecode(string json)
    {
        if (string.IsNullOrEmpty(json)) return null;
        try
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                if (!Next(reader)) return null;
                object value = ReadValue(reader);
                return Next(reader) ? null : value;
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Comments are skipped here. Newtonsoft reads them, but the Procurios decoder rejects them as
    /// invalid JSON and answers null.
    /// </summary>
    private static bool Next(JsonTextReader reader)
    {
        while (reader.Read())
            if (reader.TokenType != JsonToken.Comment) return true;
        return false;
    }

    private static object ReadValue(JsonTextReader reader)
    {
        switch (reader.TokenType)
        {
            case JsonToken.StartObject:
                var table = new Hashtable();
                while (Next(reader) && reader.TokenType != JsonToken.EndObject)
                {
                    string name = (string)reader.Value;
                    if (!Next(reader)) throw new JsonReaderException("Unexpected end of JSON input");
                    table[name] = ReadValue(reader);
                }
                if (reader.TokenType != JsonToken.EndObject) throw new JsonReaderException("Unexpected end of JSON input");
                return table;
            case JsonToken.StartArray:
                var list = new ArrayList();
                while (Next(reader) && reader.TokenType != JsonToken.EndArray)
                    list.Add(ReadValue(reader));
                if (reader.TokenType != JsonToken.EndArray) throw new JsonReaderException("Unexpected end of JSON input");
                return list;
            case JsonToken.Integer:
            case JsonToken.Float:
                return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
            case JsonToken.String:
            case JsonToken.Boolean:
                return reader.Value;
            case JsonToken.Null:
            case JsonToken.Undefined:
                return null;
            default:
                throw new JsonReaderException("Unexpected JSON token " + reader.TokenType);
        }
    }
}
