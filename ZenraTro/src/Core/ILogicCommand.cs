/*
 * Single-method command contract, whose in/out variance allows assignment across related request
 * and result types.
 */
namespace ZenraTro.Core
{
    public interface ILogicCommand<in TIn, out TOut>
    {
        TOut Execute(TIn request);
    }
}
