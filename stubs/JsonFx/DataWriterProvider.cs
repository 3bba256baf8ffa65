// Stand-in for JsonFx.Json's DataWriterProvider: picks a writer by file extension or media type, and parses media types for DataReaderProvider.
using System;
using System.Collections.Generic;

namespace JsonFx.Json
{
    public class DataWriterProvider : IDataWriterProvider
    {
        private readonly IDataWriter defaultWriter;
        private readonly Dictionary<string, IDataWriter> writersByExtension = new Dictionary<string, IDataWriter>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IDataWriter> writersByMime = new Dictionary<string, IDataWriter>(StringComparer.OrdinalIgnoreCase);

        public DataWriterProvider(IEnumerable<IDataWriter> writers)
        {
            if (writers == null) return;
            foreach (IDataWriter writer in writers)
            {
                if (defaultWriter == null) defaultWriter = writer;
                if (!string.IsNullOrEmpty(writer.ContentType)) writersByMime[writer.ContentType] = writer;
                if (!string.IsNullOrEmpty(writer.FileExtension)) writersByExtension[NormalizeExtension(writer.FileExtension)] = writer;
            }
        }

        public IDataWriter DefaultDataWriter => defaultWriter;

        public IDataWriter Find(string extension)
        {
            extension = NormalizeExtension(extension);
            return extension != null && writersByExtension.TryGetValue(extension, out IDataWriter writer) ? writer : null;
        }

        public IDataWriter Find(string acceptHeader, string contentTypeHeader)
        {
            foreach (string type in (acceptHeader ?? string.Empty).Split(','))
                if (writersByMime.TryGetValue(ParseMediaType(type), out IDataWriter writer)) return writer;
            return writersByMime.TryGetValue(ParseMediaType(contentTypeHeader), out IDataWriter byContent) ? byContent : null;
        }

        // "application/json; charset=utf-8" -> "application/json"
        public static string ParseMediaType(string type)
        {
            if (string.IsNullOrEmpty(type)) return string.Empty;
            int semicolon = type.IndexOf(';');
            return (semicolon < 0 ? type : type.Substring(0, semicolon)).Trim();
        }

        private static string NormalizeExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension)) return null;
            int dot = extension.LastIndexOf('.');
            return dot < 0 ? extension : extension.Substring(dot + 1);
        }
    }
}
