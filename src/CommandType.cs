/// <summary>
/// Kinds of argument list a command takes, with NoArgs as zero.
/// </summary>
public enum CommandType
{
    NoArgs,
    SingleArgOptional,
    SingleArgRequired,
    MultiArgs,
}
