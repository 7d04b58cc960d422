/*
 * Command result that also carries a list of models derived from ModelBase.
 */
using System.Collections.Generic;
using ZenraTro.Core;

namespace ZenraTro.Models
{
    public class FetchModelCollectionResult<T> : CommandResult where T : ModelBase
    {
        public IList<T> ModelCollection { get; set; }
    }
}
