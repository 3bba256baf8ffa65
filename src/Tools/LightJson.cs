/*
 * Declares tween playback enums and JSON serialization contracts. Direction and DisableCondition
 * use -1, 0 and 1, pairing negative values with reverse and positive values with forward.
 * JsonFx.Json defines reader and writer interfaces, providers that look them up by header or
 * extension, a self-serializing interface, an internal token enum and a typed write delegate.
 */
namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle,
		Forward
	}
}
namespace AnimationOrTween
{
	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable,
		DisableAfterForward
	}
}
namespace AnimationOrTween
{
	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay = 1
	}
}
namespace AnimationOrTween
{
	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse
	}
}
namespace JsonFx.Json
{
	public interface IDataReader
	{
		string ContentType
		{
			get;
		}
		object Deserialize(System.IO.TextReader input, System.Type data);
	}
	public interface IDataReaderProvider
	{
		IDataReader Find(string contentTypeHeader);
	}
	public interface IDataWriter
	{
		System.Text.Encoding ContentEncoding
		{
			get;
		}
		string ContentType
		{
			get;
		}
		string FileExtension
		{
			get;
		}
		void Serialize(System.IO.TextWriter output, object data);
	}
	public interface IDataWriterProvider
	{
		IDataWriter DefaultDataWriter
		{
			get;
		}
		IDataWriter Find(string extension);
		/// <summary>
		/// This overload picks a writer from accept and content-type headers instead of from a file
		/// extension.
		/// </summary>
		IDataWriter Find(string acceptHeader, string contentTypeHeader);
	}
	public interface IJsonSerializable
	{
		/// <summary>
		/// Implementing types read and write themselves through the JsonReader and JsonWriter they
		/// are given.
		/// </summary>
		void ReadJson(JsonReader reader);
		void WriteJson(JsonWriter writer);
	}
	/// <summary>
	/// Internal token kinds; End is zero and so the default value.
	/// </summary>
	internal enum JsonToken
	{
		End,
		Undefined,
		Null,
		False,
		True,
		NaN,
		PositiveInfinity,
		NegativeInfinity,
		Number,
		String,
		ArrayStart,
		ArrayEnd,
		ObjectStart,
		ObjectEnd,
		NameDelim,
		ValueDelim,
		UnquotedName
	}
	/// <summary>
	/// Generic delegate that writes one value of type T to a JsonWriter.
	/// </summary>
	public delegate void WriteDelegate<T>(JsonWriter writer, T value);
}
