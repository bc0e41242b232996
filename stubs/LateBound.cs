// Stand-in for the CAD system's COM automation objects (not the real product): the common base of
// the stand-in's objects. It resolves late-bound (dynamic) calls the way COM's IDispatch does:
// member names regardless of case, and a method without parameters also readable as a property.
using System;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace SolidWorks.Interop.sldworks
{
    public abstract class LateBound : DynamicObject
    {
        MethodInfo FindMethod(string name, int argCount)
        {
            return base.GetType().GetMethods().FirstOrDefault(m =>
                string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == argCount);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            PropertyInfo property = base.GetType().GetProperties().FirstOrDefault(p =>
                string.Equals(p.Name, binder.Name, StringComparison.OrdinalIgnoreCase) && p.GetIndexParameters().Length == 0);
            if (property != null)
            {
                result = property.GetValue(this, null);
                return true;
            }
            MethodInfo method = FindMethod(binder.Name, 0);
            result = method == null ? null : method.Invoke(this, null);
            return method != null;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            PropertyInfo property = base.GetType().GetProperties().FirstOrDefault(p =>
                string.Equals(p.Name, binder.Name, StringComparison.OrdinalIgnoreCase) && p.CanWrite);
            if (property == null) return false;
            property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            MethodInfo method = FindMethod(binder.Name, args.Length);
            result = method == null ? null : method.Invoke(this, args);
            return method != null;
        }
    }
}
