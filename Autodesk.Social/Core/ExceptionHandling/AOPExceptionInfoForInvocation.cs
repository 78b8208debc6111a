/*
 * Base for collecting the attributes of type T that apply to one intercepted call: Initialize
 * feeds the target type's own attributes to AddAttribute first, then the called method's, so a
 * subclass that overwrites values lets method-level settings win.
 */
using System;
using Castle.DynamicProxy;
using System.Linq;

namespace Autodesk.Social.Core.ExceptionHandling
{
    internal abstract class AOPExceptionInfoForInvocation<T> where  T : AOPExceptionHandlingAttribute
    {
        protected readonly IInvocation _invocation;

        protected AOPExceptionInfoForInvocation(IInvocation invocation)
        {
            this._invocation = invocation;
        }

        internal void Initialize()
        {
            object[] objects = _invocation.TargetType.GetCustomAttributes(typeof(T), false);
            _InitializeFromAttributeList(false, objects);

            objects = _invocation.MethodInvocationTarget.GetCustomAttributes(typeof(T), false);
            if (objects != null && objects.Count() > 0)
            {
                // Runs only when the method carries at least one T, and before any of them is
                // added, giving subclasses a point to adjust what the type level set.
                MethodAttributesAvailable();

                _InitializeFromAttributeList(true, objects);
            }
        }

        private void _InitializeFromAttributeList(bool methodAttribute, object[] attributes)
        {
            if (attributes != null)
            {
                foreach (T attribute in attributes.Cast<T>())
                {
                    AddAttribute(methodAttribute, attribute);
                }
            }
        }

        protected abstract void MethodAttributesAvailable();
        protected abstract void AddAttribute(bool methodAttribute, T attribute);
    }
}
