namespace ZenraTro.Core
{
    /// <summary>
    /// Base of the results that logic commands return.
    /// </summary>
    public class CommandResult
    {
    }
}
