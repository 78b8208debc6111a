/*
 * Gathers the fault settings from every SoapFaultExceptionHandlingAttribute on an intercepted
 * call's type and method.
 */
using System;
using System.Collections.Generic;
using Castle.DynamicProxy;

namespace Autodesk.Social.Core.ExceptionHandling
{
    internal class SOAPFaultExceptionInfo : AOPExceptionInfoForInvocation<SoapFaultExceptionHandlingAttribute>
    {
        public SOAPFaultExceptionInfo(IInvocation invocation) : base(invocation)
        {
            ExceptionToFaultConversions = new Dictionary<Type, Type>();
            DefaultFault = null;
            ConvertedExceptions = new HashSet<Type>();
        }

        public IDictionary<Type, Type> ExceptionToFaultConversions { get; private set; }
        public Type DefaultFault { get; private set; }
        public HashSet<Type> ConvertedExceptions { get; private set; }

        protected override void MethodAttributesAvailable()
        {
        }

        /// <summary>
        /// Called for type-level attributes before method-level ones, so the last non-null
        /// DefaultFault wins and a later Exception/Fault pair for the same exception type replaces
        /// an earlier one; pairs with either side null are ignored, and ConvertedExceptions always
        /// holds exactly the dictionary's keys.
        /// </summary>
        protected override void AddAttribute(bool methodAttribute, SoapFaultExceptionHandlingAttribute attribute)
        {
            if (attribute.DefaultFault != null)
            {
                DefaultFault = attribute.DefaultFault;
            }

            if (attribute.Exception != null && attribute.Fault != null)
            {
                ExceptionToFaultConversions[attribute.Exception] = attribute.Fault;
                ConvertedExceptions.Add(attribute.Exception);
            }
        }
    }
}
