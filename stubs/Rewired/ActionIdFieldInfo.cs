// Stand-in for Rewired (input plugin): ActionIdFieldInfo, the attribute on the generated action id constants (RewiredConsts).
using System;

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfo : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }
}
