using System;
using System.Collections.Generic;

namespace Torrimex.Navsuite.SingletonManagement
{
    /// <summary>
    /// Records the instantiation state last set for each singleton type.
    /// </summary>
    public static class SingletonRegistry
    {
        private static Dictionary<Type, InstantiationState> _States =
            new Dictionary<Type, InstantiationState>();

        public static void SetInstantiationState(Type type, InstantiationState state)
        {
            lock (_States)
            {
                _States[type] = state;
            }
        }
    }
}
