using System;

namespace RefitInternalGenerated
{
    /// <summary>
    /// Marks the generated API clients so that the linker keeps them.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
