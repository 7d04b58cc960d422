/*
 * Adds an awaitable ExecuteAsync to the synchronous command contract, and results must derive from
 * CommandResult.
 */
using System.Threading.Tasks;

namespace ZenraTro.Core
{
    public interface IAsyncLogicCommand<TIn, TOut>
        : ILogicCommand<TIn, TOut>
        where TOut : CommandResult
    {
        Task<TOut> ExecuteAsync(TIn request);
    }
}
