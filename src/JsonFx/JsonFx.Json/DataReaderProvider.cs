/*
 * Indexes IDataReader instances by content type, ignoring case, and returns the one matching a
 * Content-Type header. Readers with an empty type are skipped, and a later reader with the same
 * type replaces an earlier one. Find returns null when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace JsonFx.Json
{
	/// <summary>
	/// Encapsulates a basic IDataReaderProvider implementation.
	/// </summary>
	public class DataReaderProvider : IDataReaderProvider
	{
		private readonly IDictionary<string, IDataReader> ReadersByMime = new Dictionary<string, IDataReader>(StringComparer.OrdinalIgnoreCase);

		public DataReaderProvider(IEnumerable<IDataReader> readers)
		{
			if (readers != null)
			{
				foreach (IDataReader reader in readers)
				{
					if (!String.IsNullOrEmpty(reader.ContentType))
					{
						this.ReadersByMime[reader.ContentType] = reader;
					}
				}
			}
		}

		public IDataReader Find(string contentTypeHeader)
		{
			// Matching uses only the media type extracted from the header.
			string mime = DataWriterProvider.ParseMediaType(contentTypeHeader);

			if (this.ReadersByMime.ContainsKey(mime))
			{
				return this.ReadersByMime[mime];
			}

			return null;
		}
	}
}
