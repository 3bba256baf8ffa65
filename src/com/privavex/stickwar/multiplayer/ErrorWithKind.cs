/// <summary>
/// Pairs an error message with its ErrorKind; both start unset.
/// </summary>
public class ErrorWithKind
{
    public string Message;
    public ErrorKind ErrorKind;

    public ErrorWithKind()
    {

    }
}
