/// <summary>
/// Delegate that receives a response body as a raw byte array.
/// </summary>
public delegate void ResponseDataCallback(byte[] responseData);
