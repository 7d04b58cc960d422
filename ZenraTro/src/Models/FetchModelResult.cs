/*
 * Command result that also carries one model derived from ModelBase.
 */
using ZenraTro.Core;

namespace ZenraTro.Models
{
    public class FetchModelResult<T>: CommandResult where T : ModelBase
    {
        public T Model { get; set; }
    }
}
