/*
 * Declares an empty static Constants class and an empty LocalModels namespace.
 */
namespace ZenraTro.BusinessLogic
{
    public static class Constants
    {
    }
}

namespace ZenraTro.BusinessLogic.LocalModels
{
}
